using System;
using UnityEngine;

public static class MathfExt
{
	// eases 0..1 in and out along half a sine wave
	public static float Smooth( this float _t )
	{
		return 0.5f - 0.5f * Mathf.Cos( _t * Mathf.PI );
	}

	public static bool approx( this float _a, float _b, float _epsilon = 0.000001f )
	{
		return Math.Abs( _a - _b ) <= _epsilon;
	}
}
