/*
 * Holds a 2D cubic Bézier curve as four serializable Vector2 control points. getPos returns the
 * point at parameter t and getTangent returns the unnormalized derivative; a t outside 0..1
 * extrapolates past the curve's ends.
 */
using UnityEngine;

//Use these classes for serialization purpose


[System.Serializable]
public class Bezier4{
    [SerializeField]
    public Vector2 p0;
    [SerializeField]
    public Vector2 p1;
    [SerializeField]
    public Vector2 p2;
    [SerializeField]
    public Vector2 p3;

    public Bezier4() {}

    public Bezier4(Vector2 _p0, Vector2 _p1, Vector2 _p2, Vector2 _p3){
        p0 = _p0;
        p1 = _p1;
        p2 = _p2;
        p3 = _p3;
    }

    public Vector2 getPos(float t){
        float it = 1.0f - t;
        return p0 * (it * it * it) + p1 * (3.0f * t * it * it) + p2 * (3.0f * t * t * it) + p3 * (t * t * t);
    }

    public Vector2 getTangent(float t){
        float it = 1.0f - t;
        // At t = 0 this reduces to 3 * (p1 - p0).
        return 3.0f * (p0 * (-it * it) + p1 * (it * (it - 2.0f * t)) + p2 * (t * (2.0f * it - t)) + p3 * (t * t));
    }

}
