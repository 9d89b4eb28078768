/*
 * Asset holding camera shake data: duration, per-axis amount and an on/off flag.
 */
using UnityEngine;

public class CameraEffectOneshot : ScriptableObject
{
    public float timeShake;
    public Vector3 shakeValue;
    public bool useShake = true;
}
