using System;

public static class MiscUtility
{
	// sorts objects by name, in place, and returns the array
	public static T[] SortByName< T >( T[] _objects ) where T : UnityEngine.Object
	{
		Array.Sort( _objects, ( a, b ) => string.CompareOrdinal( a.name, b.name ) );
		return _objects;
	}

	// the same 32 bits read as the other type
	public static int reinterpretToInt( float _value )
	{
		return BitConverter.SingleToInt32Bits( _value );
	}

	public static float reinterpretToFloat( int _value )
	{
		return BitConverter.Int32BitsToSingle( _value );
	}
}
