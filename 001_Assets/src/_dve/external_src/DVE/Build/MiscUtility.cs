using System;

public static class MiscUtility
{
	// sorts objects by name, in place, and returns the array
	public static T[] SortByName< T >( T[] _objects ) where T : UnityEngine.Object
	{
		Array.Sort( _objects, ( a, b ) => string.CompareOrdinal( a.name, b.name ) );
		return _objects;
	}
}
