using System;
using UnityEngine;

// Log lines with string.Format arguments, and asserts that log an error when they fail.
public static class DebugExt
{
	public static void Log( string _format, params object[] _args )
	{
		Debug.Log( format( _format, _args ) );
	}

	public static void LogWarning( string _format, params object[] _args )
	{
		Debug.LogWarning( format( _format, _args ) );
	}

	public static void LogError( string _format, params object[] _args )
	{
		Debug.LogError( format( _format, _args ) );
	}

	// the line starts with the time of day, to time steps (loading, ...)
	public static void LogTime( string _format, params object[] _args )
	{
		Debug.Log( DateTime.Now.ToString( "HH:mm:ss.fff" ) + " " + format( _format, _args ) );
	}

	public static void Assert( Func< bool > _condition )
	{
		if( !_condition() )
		{
			Debug.LogError( "assertion failed" );
		}
	}

	public static void AssertError( Func< bool > _condition )
	{
		if( !_condition() )
		{
			Debug.LogError( "assertion failed" );
		}
	}

	public static void AssertError( bool _condition, string _format, params object[] _args )
	{
		if( !_condition )
		{
			Debug.LogError( format( _format, _args ) );
		}
	}

	// a message without arguments is taken as it is (it may hold braces)
	static string format( string _format, object[] _args )
	{
		if( _args == null || _args.Length == 0 )
		{
			return _format;
		}
		return string.Format( _format, _args );
	}
}
