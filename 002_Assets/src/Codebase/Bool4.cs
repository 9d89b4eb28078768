/*
 * Four serializable direction flags readable by index; none is true only when all four are false.
 */
using System;

[Serializable]
public class Bool4
{
	public bool north;
	public bool south;
	public bool east;
	public bool west;

	/// <summary>
	/// Index 0 is north, 1 south, 2 west and 3 east; any other index throws in both get and set.
	/// </summary>
	public bool this[int _index]
	{
		get 
		{
			switch (_index)
			{
				case 0:
					return north;
				case 1:
					return south;
				case 3:
					return east;
				case 2:
					return west;
				default:
					throw new ArgumentOutOfRangeException("_index");
			}
		}
		set 
		{
			switch (_index)
			{
				case 0:
					north = value;
					break;
				case 1:
					south = value;
					break;
				case 3:
					east = value;
					break;
				case 2:
					west = value;
					break;
				default:
					throw new ArgumentOutOfRangeException("_index");
			}
		}
	}

	public bool none
	{
		get
		{
			for (int i = 0; i < 4; ++i)
			{
				if (this[i])
					return false;
			}

			return true;
		}
	}
}
