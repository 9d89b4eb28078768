/*
 * Drives a switch icon made of a support sprite, an animated icon and a ring of dots. The
 * component is enabled only while the icon is lit and its mesh is on screen. Then Update pulses
 * the icon's alpha and animates the dots in the blink style chosen by the gameplay table. The dot
 * timers are static and advanced at most once per frame by whichever icon updates first, so all
 * icons blink in sync. Light, Type and Visible replay the clip named after the type, with "_light"
 * added while lit.
 */
using System;
using UnityEngine;

public class SwitchIcon : MonoBehaviour
{
    private const float DecreaseAlphaSpeed = 3f;

    private const float TimeDot = 0.1f;

    public tk2dSprite Support;

    public tk2dAnimatedSprite Icon;

    public Transform DotsRoot;

    public tk2dSprite[] Dots;

    protected BtmBlockSwitch.SwitchIconID type = BtmBlockSwitch.SwitchIconID.Square;

    protected bool lightActive;

    protected bool visible = true;

    protected eDirection direction = eDirection.Unknown;

    private float alphaIconOff;

    private float m_timeACtivated;

    private bool bMeshVisible = true;

    /// <summary>
    /// Support positions indexed by direction value; values past the last entry leave the support
    /// where it is.
    /// </summary>
    private static Vector2[] Offsets = new Vector2[]
    {
        new Vector2(0.168228f, -0.3154274f),
        new Vector2(0.168228f, -0.0328064f),
        new Vector2(0.3110352f, -0.1984634f),
        new Vector2(0.01400757f, -0.1984634f)
    };

    private static int CircleDotsLastFrameUpdated = -1;

    private static int CircleDotsSelectedID = 0;

    private static float CircleDotsTimeUntilNextDot = 0.1f;

    /// <summary>
    /// Shared alpha per dot slot for the Circle style; there are eight slots.
    /// </summary>
    private static float[] CircleDotsAlphaValues = new float[8];

    private static float TimeSyncGlow;

    private static int TimeSyncGlowLastUpdate = -1;

    private void Awake()
    {
        // Starts disabled; _computeEnabled turns it on only when lit and visible.
        base.enabled = false;
        // The authored alpha is kept so it can be restored when the light goes off.
        this.alphaIconOff = this.Icon.color.a;
    }

    protected void OnBecameVisible()
    {
        this.bMeshVisible = true;
        this._computeEnabled();
    }

    protected void OnBecameInvisible()
    {
        this.bMeshVisible = false;
        this._computeEnabled();
    }

    private void Update()
    {
        // Alpha follows sin(t·5) mapped to 0.7–1, a period of about 1.26 s. At t = 0 it is 0.85.
        this.Icon.color = this.Icon.color.a(Mathf.Lerp(0.7f, 1f, Mathf.Sin(this.m_timeACtivated * 5f) * 0.5f + 0.5f));
        this.m_timeACtivated += Time.deltaTime;
        this._updateDots();
    }

    private void _updateDots()
    {
        BtmGameplayTable.eSwitchIconBlinkType switchIconBlinkType = BtmGameplayTable.Current.SwitchIconBlinkType;
        if (switchIconBlinkType != BtmGameplayTable.eSwitchIconBlinkType.Circle)
        {
            if (switchIconBlinkType == BtmGameplayTable.eSwitchIconBlinkType.Glow)
            {
                this._updateDotsGlow();
            }
        }
        else
        {
            this._updateDotsCircle();
        }
    }

    private void _updateDotsCircle()
    {
        // The frameCount guard makes the shared state advance once per frame however many icons
        // call this.
        if (SwitchIcon.CircleDotsLastFrameUpdated != Time.frameCount)
        {
            SwitchIcon.CircleDotsLastFrameUpdated = Time.frameCount;
            // Dots fade at 3 alpha per second, so a dot at full alpha is gone in about 0.33 s, a
            // little over three 0.1 s steps.
            float num = Time.deltaTime * DecreaseAlphaSpeed;
            for (int i = 0; i < SwitchIcon.CircleDotsAlphaValues.Length; i++)
            {
                float num2 = SwitchIcon.CircleDotsAlphaValues[i];
                // The currently selected dot is never faded.
                if (i != SwitchIcon.CircleDotsSelectedID && num2 > 0f)
                {
                    num2 = Mathf.Clamp(num2 - num, 0f, 1f);
                    SwitchIcon.CircleDotsAlphaValues[i] = num2;
                }
            }
            SwitchIcon.CircleDotsTimeUntilNextDot -= Time.deltaTime;
            if (SwitchIcon.CircleDotsTimeUntilNextDot < 0f)
            {
                SwitchIcon.CircleDotsTimeUntilNextDot = TimeDot;
                // Every 0.1 s the lit slot moves on one and wraps, 7 → 0, starting again at full
                // alpha.
                SwitchIcon.CircleDotsSelectedID = (SwitchIcon.CircleDotsSelectedID + 1) % SwitchIcon.CircleDotsAlphaValues.Length;
                SwitchIcon.CircleDotsAlphaValues[SwitchIcon.CircleDotsSelectedID] = 1f;
            }
        }
        int num3 = (int)this.type;
        for (int i = 0; i < this.Dots.Length; i++)
        {
            // Slots are rotated by type: with type 2, slot 0 lights Dots[2]. Dots may hold at most
            // eight sprites, since i also indexes the eight alpha slots.
            int num4 = (i + num3) % this.Dots.Length;
            tk2dSprite tk2dSprite = this.Dots[num4];
            tk2dSprite.color = tk2dSprite.color.a(SwitchIcon.CircleDotsAlphaValues[i]);
        }
    }

    private void _updateDotsGlow()
    {
        if (SwitchIcon.TimeSyncGlowLastUpdate != Time.frameCount)
        {
            SwitchIcon.TimeSyncGlowLastUpdate = Time.frameCount;
            SwitchIcon.TimeSyncGlow += Time.deltaTime;
        }
        // Each type gets its own phase offset, so icons of different types glow out of step.
        float num = (float)this.type * BtmGameplayTable.Current.SwitchIconGlowOffsetBetweenIDs;
        Vector2 switchIconGlowMinMaxAlpha = BtmGameplayTable.Current.SwitchIconGlowMinMaxAlpha;
        // The sine is mapped to 0–1 and then to the table's min–max alpha.
        float num2 = Mathf.Lerp(switchIconGlowMinMaxAlpha.x, switchIconGlowMinMaxAlpha.y, Mathf.Sin((SwitchIcon.TimeSyncGlow + num) * BtmGameplayTable.Current.SwitchIconGlowSpeed) * 0.5f + 0.5f);
        for (int i = 0; i < this.Dots.Length; i++)
        {
            tk2dSprite tk2dSprite = this.Dots[i];
            tk2dSprite.color = tk2dSprite.color.a(num2);
        }
    }

    public void Light(bool _lightActive)
    {
        if (_lightActive != this.lightActive)
        {
            // The pulse restarts at t = 0 on each change.
            this.m_timeACtivated = 0f;
            this.lightActive = _lightActive;
            this._refreshAnim();
            if (!_lightActive)
            {
                // When turning off, Update stops, so the stored alpha is set here once.
                this.Icon.color = this.Icon.color.a(this.alphaIconOff);
            }
            for (int i = 0; i < this.Dots.Length; i++)
            {
                // Dots exist only while lit.
                this.Dots[i].gameObject.SetActive(_lightActive);
            }
        }
    }

    public void Type(BtmBlockSwitch.SwitchIconID _type, bool _bForce = false)
    {
        // _bForce replays the clip even when the type has not changed.
        if (_bForce || _type != this.type)
        {
            this.type = _type;
            this._refreshAnim();
        }
    }

    public bool InterrogationMark { get; set; }

    public void ForceRefreshAnim()
    {
        this._refreshAnim();
    }

    public void Visible(bool _bVisible)
    {
        if (_bVisible != this.visible)
        {
            this.visible = _bVisible;
            this.Support.gameObject.SetActive(this.visible);
            this._refreshAnim();
        }
    }

    public void Direction(eDirection _direction)
    {
        if (this.direction != _direction)
        {
            this.direction = _direction;
            int num = (int)this.direction;
            // Direction values of 4 or more leave the support position unchanged.
            if (num < SwitchIcon.Offsets.Length)
            {
                this.Offsetize(SwitchIcon.Offsets[num].x, SwitchIcon.Offsets[num].y);
            }
        }
    }

    public void Offsetize(float _x, float _y)
    {
        Vector3 localPosition = this.Support.gameObject.transform.localPosition;
        localPosition.x = _x;
        localPosition.y = _y;
        this.Support.gameObject.transform.localPosition = localPosition;
    }

    public void OffsetizeIcon(float _x, float _y)
    {
        Vector3 localPosition = this.Icon.gameObject.transform.localPosition;
        localPosition.x = _x;
        localPosition.y = _y;
        this.Icon.gameObject.transform.localPosition = localPosition;
    }

    protected void _refreshAnim()
    {
        if (this.InterrogationMark)
        {
            // The interrogation mark overrides the type and plays "?" or "?_light".
            this.Icon.Play("?" + ((!this.lightActive) ? string.Empty : "_light"));
        }
        else
        {
            // The type must have an entry in SwitchIconIDToAnimName, or the lookup throws.
            this.Icon.Play(BtmBlockSwitch.SwitchIconIDToAnimName[this.type] + ((!this.lightActive) ? string.Empty : "_light"));
        }
        this._computeEnabled();
    }

    protected void _computeEnabled()
    {
        base.enabled = (this.lightActive && this.bMeshVisible);
    }

    internal void UpdateIconEditor(bool showInterrogationMark)
    {
        // This runs only when the mark is set and the icon is visible. The flag is swapped just
        // for the replay and then restored, so later refreshes use the stored value.
        if (!this.InterrogationMark || !this.visible)
        {
            return;
        }
        bool interrogationMark = this.InterrogationMark;
        this.InterrogationMark = showInterrogationMark;
        this._refreshAnim();
        this.InterrogationMark = interrogationMark;
    }
}
