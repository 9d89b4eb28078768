/*
 * A decoration that turns to one of four compass directions by setting its z rotation, keeping the
 * other Euler angles it had at Awake. The three rotation flags feed only OrientationAllowed;
 * Orientate accepts any direction.
 */
using UnityEngine;
 
public class DecorationItem : BaseMonoBehaviour {

    public bool sRotateAllowed = false;
    public bool eRotateAllowed = false;
    public bool wRotateAllowed = false;

    eDirection orientation;
    public eDirection Orientation { get { return orientation; } }

    Transform tr;
    Vector3 startAngle;

    void Awake() {
        tr = gameObject.transform;
        // Orientate starts from this captured angle each time, so repeated turns do not
        // accumulate.
        startAngle = tr.eulerAngles;
    }

    public bool OrientationAllowed { get { return sRotateAllowed || eRotateAllowed || wRotateAllowed; } }

    public void Orientate(eDirection newOrientation) {
        var angle = startAngle;
        switch (newOrientation) {
            case eDirection.North: angle.z = 0; break;
            case eDirection.East: angle.z = -90; break;
            case eDirection.West: angle.z = 90; break;
            case eDirection.South: angle.z = 180; break;
        }
        tr.eulerAngles = angle;
        orientation = newOrientation;
    }
 
}
