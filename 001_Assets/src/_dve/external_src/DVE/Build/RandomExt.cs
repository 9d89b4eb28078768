using UnityEngine;

public static class RandomExt
{
	// a random int in [_min, _max[ that differs from _last when the range allows it
	public static int RandomNoImmediateRepeat( int _last, int _min, int _max )
	{
		if( _max - _min <= 1 || _last < _min || _last >= _max )
		{
			return Random.Range( _min, _max );
		}

		int value = Random.Range( _min, _max - 1 );
		if( value >= _last )
		{
			value++;
		}
		return value;
	}
}
