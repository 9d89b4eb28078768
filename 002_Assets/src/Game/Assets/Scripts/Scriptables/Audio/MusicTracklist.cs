/*
 * Asset listing music tracks with a play mode. The cursor item holds the last chosen index and
 * stays -1 until the first pick.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TracklistItem
{
	public AudioNodesBase	track;
	public int				repeat = 0;
	protected int			repeatCount;	//For serialization debug pupose
}

public class MusicTracklist : ScriptableObject
{
	public enum PlayMode
	{
		Sequential,
		RandomNoImmediateRepeat,
		SequentialLinkedToLevel,
		SequentialLinkedToLevelKey
	}
	public PlayMode	playMode;
	public List<TracklistItem> items;

	protected int item = -1;

	/// <summary>
	/// Returns the current track, starting from index 0 if nothing was picked yet.
	/// </summary>
	public AudioNodesBase GetLastAudioLoop()
	{
		if(item < 0)
		{
			item = 0;	
		}
		return GetAudioLoop(item);
	}
	
	/// <summary>
	/// Stores the index wrapped by modulo: for example, 5 with 3 items gives 2. An empty list makes
	/// the modulo throw DivideByZeroException.
	/// </summary>
	public AudioNodesBase GetAudioLoop(int _index)
	{
		item = _index;
		item = item % items.Count;

		if (item < items.Count)
		{
			return items[item].track;
		}
		return null;
	}

	/// <summary>
	/// The first call picks index 0, or a random index in RandomNoImmediateRepeat. Later calls step
	/// forward with wrap-around (2 becomes 0 with 3 items) or pick through RandomExt. Both
	/// level-linked modes step like Sequential here.
	/// </summary>
	public AudioNodesBase GetNextAudioLoop()
	{
		if(item < 0)
		{
			if(playMode == PlayMode.RandomNoImmediateRepeat)
			{
				item = Random.Range(0, items.Count);
			}
			else
			{
				item = 0;
			}
		}
		else
		{
			if(playMode == PlayMode.RandomNoImmediateRepeat)
			{
				item = RandomExt.RandomNoImmediateRepeat(item, 0, items.Count);
			}
			else
			{
				item = (item + 1) % items.Count;
			}
		}

		if (item < items.Count)
		{
			return items[item].track;
		}
		return null;
	}

	/// <summary>
	/// Both ids start at -1 and are only stored here.
	/// </summary>
	private int userDataChapterId = -1;
	public int UserDataChapterId
	{
		get { return userDataChapterId;  }
		set { userDataChapterId = value; }
	}


	private int userDataLevelId = -1;
	public int UserDataLevelId
	{
		get { return userDataLevelId;  }
		set { userDataLevelId = value; }
	}
}
