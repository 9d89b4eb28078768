/*
 * Draws a sprite at a given position, rotated to a grid direction, with its width pulsing over
 * time between scaleMin and scaleMax.
 */
using UnityEngine;

public class BeamImpact : BaseMonoBehaviour {

    public enum Type
    {
        End,
        Cross
    }

    public tk2dSprite Sprite = null;

    private Matrix4x4 matrix = new Matrix4x4();

    public Type type = Type.End;
    private Vector3 scale = Vector3.one;

    private float scaleSpeed = 50.0f;
    private float scaleMin = 0.9f;
    private float scaleMax = 1.1f;

    private bool useFuckedScale = true;

    public void TweakSpeed(float scaleSpeed, float scaleMin, float scaleMax, bool useFuckedScale)
    {
        this.scaleSpeed = scaleSpeed;
        this.scaleMin = scaleMin;
        this.scaleMax = scaleMax;
        this.useFuckedScale = useFuckedScale;
    }

    public void UpdateDraw(Vector3 _pos, int _dirx, int _diry, float _scaleFactor = 1.0f)
    {
        int dirId = ActorBase.DirIdFromDirxDiry(_dirx, _diry);

        // Without the flag, the sine is remapped to 0..1, so the width sweeps the full range; with
        // it, the raw sine is used and, because Mathf.Lerp clamps, the width sits at scaleMin for
        // the negative half of each period.
        if (useFuckedScale)
            scale.x = Mathf.Lerp(scaleMin, scaleMax, Mathf.Sin(Time.time * scaleSpeed)) * _scaleFactor;
        else
            scale.x = Mathf.Lerp(scaleMin, scaleMax, Mathf.Sin(Time.time * scaleSpeed) * 0.5f + 0.5f) * _scaleFactor;

        scale.y = _scaleFactor;
    		
		matrix = Matrix4x4.TRS(_pos, ActorBase.getRotation(dirId), scale);

        Sprite.DrawAt(matrix);
    }
}
