using System.Collections.Generic;

namespace System
{
	// Small helpers on arrays and lists.
	public static class ArrayExtensions
	{
		public static bool IsNullOrEmpty< T >( this T[] _array )
		{
			return _array == null || _array.Length == 0;
		}

		public static bool IsNullOrEmpty< T >( this List< T > _list )
		{
			return _list == null || _list.Count == 0;
		}

		// removes the first occurrence of _item; the array is replaced by a shorter one
		public static void remove< T >( ref T[] _array, T _item )
		{
			int index = Array.IndexOf( _array, _item );
			if( index < 0 )
			{
				return;
			}

			T[] result = new T[ _array.Length - 1 ];
			Array.Copy( _array, 0, result, 0, index );
			Array.Copy( _array, index + 1, result, index, _array.Length - index - 1 );
			_array = result;
		}

		// number of items for which _match is true
		public static int count< T >( this T[] _array, Predicate< T > _match )
		{
			int result = 0;
			for( int i = 0; i < _array.Length; i++ )
			{
				if( _match( _array[ i ] ) )
				{
					result++;
				}
			}
			return result;
		}

		public static bool Exists< T >( this T[] _array, Predicate< T > _match )
		{
			return Array.Exists( _array, _match );
		}

		public static int FindIndex< T >( this T[] _array, Predicate< T > _match )
		{
			return Array.FindIndex( _array, _match );
		}

		public static T Find< T >( this T[] _array, Predicate< T > _match )
		{
			return Array.Find( _array, _match );
		}

		public static T[] FindAll< T >( this T[] _array, Predicate< T > _match )
		{
			return Array.FindAll( _array, _match );
		}

		public static TOutput[] ConvertAll< TInput, TOutput >( this TInput[] _array, Converter< TInput, TOutput > _converter )
		{
			return Array.ConvertAll( _array, _converter );
		}

		// a random item of the array
		public static T Element< T >( this T[] _array )
		{
			return _array[ UnityEngine.Random.Range( 0, _array.Length ) ];
		}

		// true when both arrays hold at least _count items and their first _count items are equal
		public static bool isContentEqual< T >( this T[] _a, T[] _b, int _count )
		{
			if( _a == null || _b == null || _a.Length < _count || _b.Length < _count )
			{
				return false;
			}

			EqualityComparer< T > comparer = EqualityComparer< T >.Default;
			for( int i = 0; i < _count; i++ )
			{
				if( !comparer.Equals( _a[ i ], _b[ i ] ) )
				{
					return false;
				}
			}
			return true;
		}
	}
}
