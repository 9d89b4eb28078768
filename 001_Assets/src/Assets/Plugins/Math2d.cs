/*
 * Static 2D geometry helpers for line and segment intersection, for converting between direction
 * vectors and radian angles, for angle constants and for angle wrapping. Both intersection tests
 * return false for parallel input and write the ref point only when they return true.
 * GetShortestAngleDelta relies on WrapAngle for both its inputs and its result.
 */
using UnityEngine;

public static class Math2d
{
    public static bool LineLineIntersection(Vector2 l1p1,Vector2 l1p2,Vector2 l2p1,Vector2 l2p2,ref Vector2 intersectionPoint)
    {
        // Cross product of the two direction vectors; it is zero when the lines are parallel or
        // collinear, or when either line has coincident endpoints.
        var denom = (l2p2.y - l2p1.y) * (l1p2.x - l1p1.x) -(l2p2.x - l2p1.x) * (l1p2.y - l1p1.y);
        if (denom == 0.0)//parallel lines
        {
            return false; // lines do not intersect
        }
        var num = (l2p2.x - l2p1.x) * (l1p1.y - l2p1.y) - (l2p2.y - l2p1.y) * (l1p1.x - l2p1.x);
        // q is the position along the first line in units of its length and is not clamped, so the
        // point may lie beyond either pair of endpoints.
        var q = num / denom;

        intersectionPoint.x = l1p1.x + q * (l1p2.x - l1p1.x);
        intersectionPoint.y = l1p1.y + q * (l1p2.y - l1p1.y);
        return true;
    }

    public static bool SegmentSegmentIntersection(Vector2 l1p1,Vector2 l1p2,Vector2 l2p1,Vector2 l2p2,
        ref Vector2 intersectionPoint)
    {
        var denom = (l2p2.y - l2p1.y) * (l1p2.x - l1p1.x) -(l2p2.x - l2p1.x) * (l1p2.y - l1p1.y);
        if (denom == 0.0)//parallel lines
        {
            return false; // lines do not intersect
        }

        var num1 = (l2p2.x - l2p1.x) * (l1p1.y - l2p1.y) - (l2p2.y - l2p1.y) * (l1p1.x - l2p1.x);
        var num2 = (l1p2.x - l1p1.x) * (l1p1.y - l2p1.y) - (l1p2.y - l1p1.y) * (l1p1.x - l2p1.x);
        var ua = num1 / denom;
        var ub = num2 / denom;

        // The bounds are inclusive, so segments that only touch at an endpoint count as
        // intersecting.
        if (ua >= 0.0 && ua <= 1.0 && ub >= 0.0 && ub <= 1.0)
        {
            // intersection
            intersectionPoint.x = l1p1.x + ua * (l1p2.x - l1p1.x);
            intersectionPoint.y = l1p1.y + ua * (l1p2.y - l1p1.y);
            return true;
        }

        return false;
    }


    public static float GetAngle(Vector2 _normalizedDir){
        return Mathf.Atan2(_normalizedDir.y, _normalizedDir.x);
    }

    public static Vector2 GetVector(float _angle){
        return Vector2.right.rotate(_angle);
    }

    public const double d_Pi = 3.14159265358979323846;
    public const float Pi = (float)d_Pi;
    public const double d_TwoPi = 2.0 * d_Pi;
    public const float TwoPi = (float)d_TwoPi;
    public const float PiBy4 = Pi/4.0f;
    public const float PiBy3 = Pi/3.0f;
    public const float PiBy2 = Pi/2.0f;
    public const float Pi2By3 = 2.0f*Pi/3.0f;
    public const float Pi3By4 = 3.0f*Pi/4.0f;
    public const float Pi5By4 = 5.0f*Pi/4.0f;
    public const float Pi7By4 = 7.0f*Pi/4.0f;
    public const double d_Sqrt2 = 1.41421356237309504880;
    public const float Sqrt2 = (float)d_Sqrt2;
    //set an angle between -Pi and Pi
    public static float WrapAngle(float _angle){
        // IEEERemainder gives a value in [-Pi, Pi], so 3Pi/2 becomes -Pi/2; the checks below move
        // the -Pi edge to Pi.
        _angle = (float)System.Math.IEEERemainder(_angle, d_TwoPi);
        if(_angle <= -Pi){
            _angle += TwoPi;
            return _angle;
        }
        if(_angle > Pi){
            _angle -= TwoPi;
            return _angle;
        }
        return _angle;
    }

    public static float WrapAngle2Pi(float _angle){
        _angle = (float)System.Math.IEEERemainder(_angle, d_TwoPi);
        // Negative remainders are shifted up, so -Pi/2 becomes 3Pi/2 and results fall in [0, 2Pi).
        if(_angle < 0){
            _angle += TwoPi;
            return _angle;
        }
        return _angle;
    }

    public static float GetShortestAngleDelta(float _from, float _to){
        _to = WrapAngle(_to);
        _from = WrapAngle(_from);
        // Going from 3 to -3 radians gives a raw difference of -6, which wraps to about 0.283, the
        // short way across Pi.
        return WrapAngle(_to - _from);
    }
}
