/*
 * Evaluates a one-dimensional cubic Bézier from four serializable float control values: getPos
 * gives the value at parameter t, and getTangent gives its derivative with respect to t.
 */
using UnityEngine;

//Use these classes for serialization purpose
[System.Serializable]
public class Bezier41{
    [SerializeField]
    public float p0;
    [SerializeField]
    public float p1;
    [SerializeField]
    public float p2;
    [SerializeField]
    public float p3;

    public Bezier41() {}

    public Bezier41(float _p0, float _p1, float _p2, float _p3){
        p0 = _p0;
        p1 = _p1;
        p2 = _p2;
        p3 = _p3;
    }

    public float getPos(float t){
        float it = 1.0f - t;
        // At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
        return p0 * (it * it * it) + p1 * (3.0f * t * it * it) + p2 * (3.0f * t * t * it) + p3 * (t * t * t);
    }

    public float getTangent(float t){
        float it = 1.0f - t;
        return 3.0f * (p0 * (-it * it) + p1 * (it * (it - 2.0f * t)) + p2 * (t * (2.0f * it - t)) + p3 * (t * t));
    }

}
