/*
 * Runs the boss's shrink sequence and its three eyes. GoTo either snaps the scale root straight to
 * a state's size or plays the chock animation. The shrink itself is started by _initiateScale,
 * which LaunchScale or a chock callback reaches, and it moves from one state's size to the next
 * along a curve. The owner must call ExternalUpdate every frame: it advances the scale, fires
 * shrinkDone with stateTo when the scale ends, then updates the eyes. More eyes open as the boss
 * gets smaller, and each open eye's pupil drifts toward the player.
 */
using UnityEngine;
using System;

[Serializable]
public class BigMamaEyeItem
{
    public tk2dSprite   eyeOut          ;
    public tk2dSprite   eyeIn           ;
    public int          eyeOutOpenedSpriteID;
    public int          eyeOutClosedSpriteID;
    public SnoreAnimationPlayer snoreFeedback;

    /// <summary>
    /// While this is false, Update leaves the pupil alone, and the cached transforms below are only
    /// set by Open.
    /// </summary>
    bool        opened =false;
    const float maxEyePos  = 0.06f;
    /// <summary>
    /// Pupil distance grows by this much per second, so it reaches maxEyePos 0.06 after 0.6 s.
    /// </summary>
    const float eyeDistTargetSpeed = 0.1f;
    float       eyeDistTarget;
    /// <summary>
    /// Smoothed direction toward the player; dirVelocity is SmoothDamp's running velocity for it.
    /// </summary>
    Vector3     dirTarget;
    Vector3     dirVelocity;
    Transform   eyInTransform;
    Transform   eyeOutTransform;

    /// <summary>
    /// Caches the transforms Update needs and resets distance and direction, so the pupil starts
    /// centred and slides out again.
    /// </summary>
    public void Open()
    {
        eyeIn   .gameObject.SetActive(true);
        eyInTransform = eyeIn.transform;
        eyeOut  .spriteId   = eyeOutOpenedSpriteID;
        eyeOutTransform     = eyeOut.transform;
        opened = true ;
        eyeDistTarget = 0;
        dirTarget = Vector3.zero;
        dirVelocity = Vector3.zero;
    }

    /// <summary>
    /// Hides the pupil and recentres it, so it shows no old offset when the eye is opened again.
    /// </summary>
    public void Close()
    {
        eyeIn   .gameObject.SetActive(false);
        eyeIn   .transform.localPosition = Vector3.zero;
        eyeOut  .spriteId   = eyeOutClosedSpriteID;
        opened = false;
    }

    public void Update(ActorBase _owner)
    {
        // Nothing happens until Open has run, or while the owner has no Level; the player position
        // is read from Level.Player.
        if (opened && _owner.Level!=null)
        {
            Vector3 playerPos = _owner.Level.Player.position;
            // Z is dropped from both points so the pupil direction stays in the screen plane.
            playerPos.z = 0;
            Vector3 dir = playerPos - eyeOutTransform.position;
            dir.z = 0;
            dir.Normalize();

            // A smooth time of 1.5 s and a max speed of 0.5 per second make the pupil follow
            // slowly. The offset uses last frame's distance. If the player sits exactly on the
            // eye, the direction normalizes to zero and the distance drops back to 0.
            dirTarget = Vector3.SmoothDamp(dirTarget, dir, ref dirVelocity, 1.5f, 0.5f, Time.deltaTime);
            eyInTransform.localPosition = dirTarget * eyeDistTarget;

            // Ramp size
            if (dir.sqrMagnitude > 0)
                eyeDistTarget = Mathf.Clamp(eyeDistTarget + eyeDistTargetSpeed * Time.deltaTime, 0, maxEyePos);
            else
                eyeDistTarget = 0;
        }
    }
}

/// <summary>
/// Big mama animation player.
/// </summary>
public class BigMamaAnimationPlayer : AnimationPlayerBase
{
    /// <summary>
    /// shrinkStart receives the state a scale starts from, while shrinkDone receives stateTo.
    /// </summary>
    public delegate void ShrinkDone(BigManaState _state);
    public delegate void ShrinkStart(BigManaState _state);

    /// <summary>
    /// Size per state: SmallSize uses MinSize 2.24, while TinySize and RegularSlime share
    /// RegularSize 0.75, so a step between those two changes nothing.
    /// </summary>
    const float MaxSize = 5.4f;
    const float MediumSize = 4f;
    const float MinSize = 2.24f;
    const float RegularSize = 0.75f;
    /// <summary>
    /// Multiplier read over time; the time of its last key is the scale's duration, so it needs at
    /// least one key.
    /// </summary>
    [SerializeField, HideInInspector] AnimationCurve scaleCurve;
    /// <summary>
    /// Multiplies deltaTime. At 2, a curve ending at 1 s finishes in 0.5 s; at 0, scaling never
    /// ends.
    /// </summary>
    [SerializeField, HideInInspector] float scaleCurveSpeed;

    /// <summary>
    /// State of the scale in progress, set by _scaleFromTo and advanced by _updateScaling.
    /// </summary>
    bool scaling;
    float scaleTime;
    float scaleTimeMax;
    float scaleFrom;
    float scaleTo;

    /// <summary>
    /// The scale root.
    /// </summary>
    public Transform scaleRoot;

    /// <summary>
    /// The node idle.
    /// </summary>
    public AnimationNode nodeIdle;
    /// <summary>
    /// The node chock.
    /// </summary>
    public AnimationNode nodeChock;
    /// <summary>
    /// Big Mama eyes.
    /// </summary>
    public BigMamaEyeItem[] Eyes = new BigMamaEyeItem[3];

    /// <summary>
    /// The on shrink callback.
    /// </summary>
    public ShrinkStart shrinkStart;

    /// <summary>
    /// The on shrink done callback.
    /// </summary>
    public ShrinkDone shrinkDone;

    /// <summary>
    /// The Owner.
    /// </summary>
    public ActorBase Owner;

    /// <summary>
    /// Target of the last GoTo; LaunchScale, OpenEye and shrinkDone all read it.
    /// </summary>
    BigManaState stateTo;
    [BtmEditorLiveTweakData("Scale Curve", null)]
    public AnimationCurve ScaleCurve
    {
        get { return scaleCurve; }
        set { scaleCurve = value; }
    }
    [BtmEditorLiveTweakData("Scale Curve Speed", null)]
    public float ScaleCurveSpeed
    {
        get { return scaleCurveSpeed; }
        set { scaleCurveSpeed = value; }
    }

    #region Scaling
    /// <summary>
    /// Gos to.
    /// </summary>
    public void GoTo(BigManaState _state, bool _bInstant)
    {
        stateTo = _state;
        // The instant path sets the size, cancels any scale, plays idle and sets the eyes at once,
        // and it fires no shrink callbacks. Otherwise the chock animation plays and scaling starts
        // later through _initiateScale.
        if (_bInstant == true)
        {
            scaleRoot.localScale = _getScale(_state).uniform2d();
            scaling = false;
            Play(nodeIdle, true, null, true);
            _updateEyes(_state);
        }
        else
        {
            // A running scale is cut short by snapping the root to the size of the state before
            // _state. For example, GoTo(SmallSize) snaps to 4 (MediumSize); shrinkDone does not
            // fire for the cut scale.
            if (scaling == true)
            {
                scaling = false;
                scaleRoot.localScale = _getScale(_getPreviousState(_state)).uniform2d();
            }
			// also play chock sound
			Manager.feedback.play(FeedbackBank.block.bigMamaShrink, Owner.getScreen(), Owner.position, Owner);
            Play(nodeChock, true); // Trigger animation and wait for event
        }
    }

    /// <summary>
    /// Updates the eyes.
    /// </summary>
    void _updateEyes(BigManaState _forState)
    {
        // Open eyes by state: none at MaxSize, eye 0 at MediumSize, eyes 0 and 1 at SmallSize, and
        // all three otherwise. Eyes must hold three set entries.
        switch (_forState)
        {
            case BigManaState.MaxSize:
                for (int i = 0; i < 3; ++i)
                    Eyes[i].Close();
                break;
            case BigManaState.MediumSize:
                Eyes[0].Open();
                for (int i = 1; i < 3; ++i)
                    Eyes[i].Close();
                break;
            case BigManaState.SmallSize:
                Eyes[0].Open();
                Eyes[1].Open();
                Eyes[2].Close();
                break;
            default:
                for (int i = 0; i < 3; ++i)
                    Eyes[i].Open();
                break;
        }
    }

    /// <summary>
    /// Scales from to.
    /// </summary>
    void _scaleFromTo(float _from, float _to)
    {
        // Restarts from time 0 even if a scale is already running.
        scaleFrom = _from;
        scaleTo = _to;
        scaling = true;
        scaleTime = 0.0f;
        scaleTimeMax = ScaleCurve[ScaleCurve.length - 1].time;
    }

    /// <summary>
    /// The steps run in the order clamp, evaluate, advance, so the last call evaluates exactly at
    /// scaleTimeMax and fires shrinkDone in that same call. Scale is curve(t) times lerp(from, to,
    /// t / max), with the curve read at raw time. For example, from 5.4 to 4 with max 1, at t 0.5
    /// and a curve value of 1, the scale is 4.7.
    /// </summary>
    void _updateScaling()
    {
        if (!scaling)
            return;

        // Ramp time and end scaling if we pass over the delay
        if (scaleTime > scaleTimeMax)
        {
            scaleTime = scaleTimeMax;
            scaling = false;
        }

        // Evaluate scaling
        float weight = scaleTime;
        float k = ScaleCurve.Evaluate(weight);
        Vector3 s = (k * Mathf.Lerp(scaleFrom, scaleTo, scaleTime / scaleTimeMax)).uniform2d();
        scaleRoot.localScale = s;

        // Advance time
        scaleTime += Time.deltaTime * ScaleCurveSpeed;

        // Scaling done?
        if (!scaling && shrinkDone != null)
            shrinkDone(stateTo);
    }

    /// <summary>
    /// Launchs the scale.
    /// </summary>
    public void LaunchScale() { _initiateScale(_getPreviousState(stateTo)); }

    /// <summary>
    /// Opens the eye.
    /// </summary>
    public void OpenEye()
    {
        // Only MediumSize, SmallSize and TinySize have a hit sound; the eyes are then set for
        // stateTo in every case.
        switch(stateTo)
        {
            case BigManaState.MediumSize:
				Manager.feedback.play(FeedbackBank.block.bigMamaHit1, Owner.getScreen(), Owner.position, Owner);
				break;
            case BigManaState.SmallSize:
				Manager.feedback.play(FeedbackBank.block.bigMamaHit2, Owner.getScreen(), Owner.position, Owner);
				break;
            case BigManaState.TinySize:
				Manager.feedback.play(FeedbackBank.block.bigMamaHit3, Owner.getScreen(), Owner.position, Owner);
				break;
        }

        _updateEyes(stateTo);            
    }
    #endregion

    #region Animation Events
    /// <summary>
    /// Each callback scales from the named state to the next one. The Regular callback goes from
    /// RegularSlime to TinySize, both 0.75, so the size stays the same.
    /// </summary>
    void onChockAnimBigDone()      { _initiateScale(BigManaState.MaxSize); }
    void onChockAnimMediumDone()   { _initiateScale(BigManaState.MediumSize); }
    void onChockAnimSmallDone()    { _initiateScale(BigManaState.SmallSize); }
    void onChockAnimTinyDone()     { _initiateScale(BigManaState.TinySize); }
    void onChockAnimRegularDone()  { _initiateScale(BigManaState.RegularSlime); }

    /// <summary>
    /// LaunchScale passes the state before stateTo, so for MediumSize it scales from 5.4 to 4. For
    /// MaxSize it also scales from 5.4 to 4, because MaxSize is its own previous state.
    /// </summary>
    void _initiateScale(BigManaState _startState)
    {
        if (shrinkStart != null)
            shrinkStart(_startState);

        _scaleFromTo(_getScale(_startState), _getScale(_getNextState(_startState)));
        // Idle resumes while the scale plays out through ExternalUpdate.
        Play(nodeIdle);
    }
    #endregion

    #region Utils
    protected OnAnimDone _getChockCallback(BigManaState _state)
    {
        // Any state not listed gets a null callback.
        switch (_state) {
            case BigManaState.MaxSize:          return onChockAnimBigDone;
            case BigManaState.MediumSize:       return onChockAnimMediumDone;
            case BigManaState.SmallSize:        return onChockAnimSmallDone;
            case BigManaState.TinySize:         return onChockAnimTinyDone;
            case BigManaState.RegularSlime:     return onChockAnimRegularDone;
            default:                            return null;
        }
    }

    protected BigManaState _getPreviousState(BigManaState _state)
    {
        // MaxSize is its own predecessor; RegularSlime and unknown values give TinySize.
        switch (_state){
            case BigManaState.MaxSize:      return BigManaState.MaxSize;
            case BigManaState.MediumSize:   return BigManaState.MaxSize;
            case BigManaState.SmallSize:    return BigManaState.MediumSize;
            case BigManaState.TinySize:     return BigManaState.SmallSize;
            case BigManaState.RegularSlime: return BigManaState.TinySize;
            default:                        return BigManaState.TinySize;
        }
    }

    protected BigManaState _getNextState(BigManaState _state)
    {
        // RegularSlime and unknown values step back to TinySize.
        switch (_state){
            case BigManaState.MaxSize:      return BigManaState.MediumSize;
            case BigManaState.MediumSize:   return BigManaState.SmallSize;
            case BigManaState.SmallSize:    return BigManaState.TinySize;
            case BigManaState.TinySize:     return BigManaState.RegularSlime;
            case BigManaState.RegularSlime: return BigManaState.TinySize;
            default:                        return BigManaState.TinySize;
        }
    }

    protected float _getScale(BigManaState _state)
    {
        switch (_state){
            case BigManaState.MaxSize:      return MaxSize;
            case BigManaState.MediumSize:   return MediumSize;
            case BigManaState.SmallSize:    return MinSize;
            case BigManaState.TinySize:     return RegularSize;
            case BigManaState.RegularSlime: return RegularSize;
            default:                        return RegularSize;
        }
    }
    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Nothing else advances scaling or the eyes, so the owner must call this every frame; scaling
    /// runs before the eyes.
    /// </summary>
    public void ExternalUpdate()
    {
        // Complete scaling
        _updateScaling();

        // Update eyes
        for (int i = 0; i < 3; ++i)
            Eyes[i].Update(Owner);
    }
    #endregion
}
