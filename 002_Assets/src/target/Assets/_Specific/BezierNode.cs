/*
 * Serializable 2D node that holds a position and a tangent vector.
 */
using System;
using UnityEngine;

[Serializable]
public class BezierNode2
{
	public Vector2 pos;
	public Vector2 tan;

	public BezierNode2() {}

	public BezierNode2(Vector2 _pos, Vector2 _tan)
	{
		pos = _pos;
		tan = _tan;
	}
}
