/*
 * Drives a three-sprite indicator from one progress value t in 0..1 by splitting t into thirds, so
 * S1, S2 and S3 each fade in and grow to full scale in turn. Visible toggles the GameObject only
 * when the value actually changes.
 */
using UnityEngine;

public class FireDecorator : MonoBehaviour
{
    private const float _1over3 = 0.33333334f;

    private const float _2over3 = 0.6666667f;

    public Transform Tr;

    public float S1startScale;

    protected bool m_bVisible = true;

    public float RotSpeed = 100.0f;

    public Vector2 ScaleAmplitude = Vector2.one;

    public float S2startScale = 0.33333334f;

    public float S3startScale = 0.6666667f;

    public float S2startAlpha = 0.1f;

    public float S3startAlpha = 0.3f;

    public Transform T1;

    public Transform T2;

    public Transform T3;

    public tk2dSprite S1;

    public tk2dSprite S2;

    public tk2dSprite S3;

    public float duration1 = 15.0f;

    public bool Visible
    {
        get
        {
            return this.m_bVisible;
        }
        set
        {
            if (this.m_bVisible != value)
            {
                base.gameObject.SetActive(value);
                this.m_bVisible = value;
            }
        }
    }

    public void UpdateCursor(float t)
    {
        // Each sprite gets its own 0..1 ramp over one third of t. At t 0.5, t1 is 1, t2 is about
        // 0.5 and t3 is 0.
        float t1 = Mathf.Clamp(t * 3f, 0f, 1f);
        float t2 = Mathf.Clamp((t - _1over3) * 3f, 0f, 1f);
        float t3 = Mathf.Clamp((t - _2over3) * 3f, 0f, 1f);
        Color color = this.S1.color;
        color.a = t1;
        this.S1.color = color;
        color = this.S2.color;
        // The factor is 0 while t2 ≤ 0, so S2 stays invisible before its third begins. It then
        // starts at S2startAlpha rather than fading from zero.
        color.a = Mathf.Lerp(this.S2startAlpha, 1f, t2) * ((!((double)t2 <= 0.0)) ? 1f : 0f);
        this.S2.color = color;
        color = this.S3.color;
        color.a = Mathf.Lerp(this.S3startAlpha, 1f, t3) * ((!((double)t3 <= 0.0)) ? 1f : 0f);
        this.S3.color = color;
        Vector3 scale = this.S1.scale;
        // Scale lerps from the start scale to 1, and y copies x so the sprite stays square.
        scale.x = Mathf.Lerp(this.S1startScale, 1f, t1);
        scale.y = scale.x;
        this.S1.scale = scale;
        scale = this.S2.scale;
        scale.x = Mathf.Lerp(this.S2startScale, 1f, t2);
        scale.y = scale.x;
        this.S2.scale = scale;
        scale = this.S3.scale;
        scale.x = Mathf.Lerp(this.S3startScale, 1f, t3);
        scale.y = scale.x;
        this.S3.scale = scale;
    }
}
