/*
 * Abstract base for moving actors whose behavior is a state machine over eMoveState. _goToState
 * runs _onLeaveState on the old state, then _onEnterState on the new one, which resets the state
 * timer and scale and picks a per-state update delegate; the _onStateChange hook fires last. Each
 * late tick advances m_helperTimeState by BtmTime.frozenDeltaTime and calls the current delegate,
 * so subclasses act by overriding delegates such as _walkDelegate. Facing is the sign of
 * m_factorDirectionMoves.x, mirrored into the scale sx by _checkOrientationScale. Characters
 * register with the level screen under their cell and can be pulled into an attractor through
 * DirectAttrack.
 */
using UnityEngine;

public abstract class Character : ActorBase {

    public delegate void UpdateMoveStateDelegate(float _dt);
	public enum eMoveState {
        Idle,
        Walking,
        Jumping,
        ShakeFalling,
        Falling,
        FallingReception,
        Pivoting,
        Transported,
        Attracting,
        Attracted
    }

    #region attributes

    public tk2dAnimatedSprite m_AnimSprite = null;
    public GameObject m_animatedModelPrefab = null;

    /// <summary>
    /// Hidden in the inspector but serialized; edited through StartLeft.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected bool m_bStartLeft = false;
    protected BtmLevelScreen m_lastRegisteredScreen;

    protected Vector2		  m_velocity = Vector2.zero;
    protected Vector2		  m_velocityMove = Vector2.zero;
    protected eMoveState	  m_moveState = eMoveState.Idle;
    protected float			  m_helperTimeState = 0;
    /// <summary>
    /// Per-axis move factor: (0,1) in most states and (1,1) when walking or after ChangeWalkingDir.
    /// </summary>
    protected Vector2 		  m_factorMoves = Vector2.up;
    /// <summary>
    /// Only x is used; its sign is the facing direction.
    /// </summary>
    protected Vector2		  m_factorDirectionMoves = Vector2.right;

    protected GameObject                m_animatedModelInstance = null;
    protected Animation                 m_animation = null;
    protected UpdateMoveStateDelegate   m_updateMoveDelegate = null;


    #endregion attributes


    #region Accessors
    [BtmEditorLiveDebugViewData("Move State")]
    public eMoveState DebugMoveState{ get { return m_moveState; } }
    public eMoveState MoveState{ get { return m_moveState; } }

    [BtmEditorData("StartLeft", "The slime will go to the left when starting")]
    public bool StartLeft {
        get {
            return m_bStartLeft;
        }
        set {
            // Acts only on a real change, then updates direction and mirrored scale.
            if(m_bStartLeft != value) {
                m_bStartLeft = value;
                _onStartleftChanged();
            }
        }
    }

    public void forceFacingRight(bool _bRight) {
        m_factorDirectionMoves.x = _bRight ? 1.0f : -1.0f;
        _checkOrientationScale();
    }
    public bool facingRight {
        get {
            return (m_factorDirectionMoves.x > 0);
        }
        set {
            // Flips only when the sign disagrees; with x at 0, true forces right while false
            // changes nothing.
            if((value && (m_factorDirectionMoves.x < 0)) || ((value == false) && (m_factorDirectionMoves.x > 0))) {
                forceFacingRight(value);
            }
        }
    }
    #endregion accessors

    protected void _onStartleftChanged() {

        if(StartLeft) {
            m_factorDirectionMoves.x = -1.0f;
        }
        else {
            m_factorDirectionMoves.x = 1.0f;
        }
        _checkOrientationScale();
    }

    protected virtual void _onStateChange(eMoveState _previousState, eMoveState _nextState) {
    }

    public void GoToState(eMoveState _state) {
        _goToState(_state);
    }

    protected void _goToState(eMoveState _state) {

        // Requesting the current state does nothing, so its timer is not reset. m_moveState is
        // assigned after _onEnterState, so enter code still sees the old state, while
        // _onStateChange sees the new one.
        if(m_moveState != _state) {
            eMoveState previousState = m_moveState;
            _onLeaveState(previousState);
            _onEnterState(_state);
            m_moveState = _state;

            _onStateChange(previousState, _state);
        }
    }

    protected void _onEnterState(eMoveState _state) {

        m_helperTimeState = 0;
        // The scale reset shows an unmirrored sprite until _checkOrientationScale runs again,
        // which only Walking does here.
        sx = sy = 1;

        switch(_state) {

            case eMoveState.Attracting: {
                    m_updateMoveDelegate = _attractingDelegate;
                }break;

            case eMoveState.Transported: {
                    m_factorMoves = Vector2.up;

                    m_updateMoveDelegate = _transportedDelegate;
                }break;

            case eMoveState.Idle: {
                    m_factorMoves = Vector2.up;

                    m_updateMoveDelegate = _idleDelegate;
                }break;

            case eMoveState.ShakeFalling: {
                    m_factorMoves = Vector2.up;
                    m_updateMoveDelegate = _shakeFallDelegate;
                }break;
            case eMoveState.FallingReception: {
                    m_factorMoves = Vector2.up;
                    m_updateMoveDelegate = _fallReceptionDelegate;

                }break;
            case eMoveState.Falling: {
                    m_factorMoves = Vector2.up;
                    m_updateMoveDelegate = _fallDelegate;

                }break;

            case eMoveState.Pivoting: {
                    m_factorMoves = Vector2.up;

                    if(m_AnimSprite != null) {
                        m_AnimSprite.transform.eulerAngles = Vector3.zero;
                    }
                    else {
                        gameObject.transform.eulerAngles = Vector3.zero;
                    }

                    // Pivoting flips direction on entry without updating sx.
                    m_factorDirectionMoves.x *= -1;

                    m_updateMoveDelegate = _pivotingDelegate;

                }break;
            case eMoveState.Walking: {
                    m_factorMoves = Vector2.one;
                    _checkOrientationScale();

                    m_updateMoveDelegate = _walkDelegate;

                }break;
            // Jumping and Attracted end up here with no update delegate.
            default: {
                    m_updateMoveDelegate = null;
                }break;
        }

    }

    public void ChangeWalkingDir(int _dir) {
        // Zero is ignored; any positive value faces right and any negative value faces left.
        if(_dir != 0) {
            m_factorMoves = Vector2.one;
            m_factorDirectionMoves.x = _dir > 0 ? 1 : -1;
            _checkOrientationScale();
        }
    }

    protected void _onLeaveState(eMoveState _state) {

        // The delegate is cleared first, so a state with no case here still stops updating.
        m_updateMoveDelegate = null;
        switch(_state) {

            case eMoveState.Attracting: {
                    BtmMain.Instance.RejectCanonShieldManager.StopAttractionShield(this, false);
                }break;

            case eMoveState.Pivoting: {

                    if(m_AnimSprite != null) {
                        m_AnimSprite.transform.eulerAngles = Vector3.zero;
                    }
                    else {
                        gameObject.transform.eulerAngles = Vector3.zero;
                    }

                }break;
        }
    }

    protected virtual void _checkOrientationScale() {
        // sx = 1 with direction -1 becomes -1; a matching sign is left as is.
        if((sx * m_factorDirectionMoves.x) < 0) {
            sx = -sx;
        }
    }

    protected void _checkRegister() {
    }

    protected void _checkFall() {
        // Any nonzero vertical move velocity starts ShakeFalling.
        if(m_velocityMove.y != 0) {
            _goToState(eMoveState.ShakeFalling);
        }
    }

    protected void _checkReception() {
       if(m_velocityMove.y == 0) {
            _goToState(eMoveState.FallingReception);
       }
    }

    protected virtual void _checkReceptionWalk() {
        if(m_velocityMove.y == 0) {
            _goToState(eMoveState.Walking);
        }
    }

    protected float _computeVelocity(float Elasped, float Velocity, float Acceleration, float Drag, float Max) {
        // Acceleration takes precedence over drag; drag moves toward zero without crossing it, so
        // v = 0.3 with drag 0.5 gives 0.
        if (Acceleration != 0) {
            Velocity  += Acceleration * Elasped;
        } else if (Drag != 0) {
            float drag = Drag * Elasped;
            if (Velocity - drag > 0) {
                Velocity -= drag;
            } else if (Velocity + drag < 0) {
                Velocity += drag;
            } else {
                Velocity = 0;
            }
        }
        // A Max of exactly 10000 skips clamping; otherwise v = 12 with Max 8 becomes 8.
        if ((Velocity != 0) && (Max != 10000)) {
            if (Velocity > Max) {
                Velocity = Max;
            } else if (Velocity < -Max) {
                Velocity = -Max;
            }
        }
        return Velocity;
    }

    protected override void _register() {
        if(m_bAllowRegister && m_bRegistered == false) {
            // Takes the row (y) first. The flag is set even when no screen is found, so a later
            // unregister just clears it.
            m_lastRegisteredScreen = m_level.GetScreenAtSafe(GlobalCellIDy, GlobalCellIDx);

            if(m_lastRegisteredScreen != null) {
                m_lastRegisteredScreen.RegisterActorAA(this);
            }
            m_bRegistered = true;
        }
    }

    protected override void _unregister() {
        if(m_bAllowRegister && m_bRegistered) {
            if(m_lastRegisteredScreen != null) {
                m_lastRegisteredScreen.UnregisterActorAA(this);
                m_lastRegisteredScreen = null;
            }
            m_bRegistered = false;
        }
    }

    /// <summary>
    /// Replaces any running shield with an attraction shield toward the attractor and always
    /// reports success.
    /// </summary>
    public override bool DirectAttrack(ActorBase _attractor) {
        BtmMain.Instance.RejectCanonShieldManager.StopShield(this);

        m_actorHelper = _attractor;
        BtmMain.Instance.RejectCanonShieldManager.StartAttractionShield(0.1f, this, m_actorHelper);
        _goToState(eMoveState.Attracting);
        return true;
    }

    private ActorBase m_actorHelper = null;

    protected virtual void _attractingDelegate(float _dt) {
        float blockTime = BtmGameplayTable.Current.BlockTimeAttrackMouth;
        // remaining counts down from blockTime, so t falls from 1 to 0: with blockTime 0.5 and 0.2
        // s elapsed, t = 0.6.
        float remaining = blockTime - m_helperTimeState;
        if(remaining < 0) {
            remaining = 0;
        }

        // An explicit cast throws InvalidCastException if the helper does not implement
        // IAttractor.
        IAttractor attractor = (IAttractor)m_actorHelper;
        float t = Mathf.Clamp(remaining / blockTime, 0.0f, 1.0f);

        float diffAttractorX = attractor.GetAnchorX(this) - x;
        float diffAttractorY = attractor.GetAnchorY(this) - y;
        //position
        if(m_level.Main.GameplayTable.UseMouthAttractionCurves) {
            // In curve mode the position is set outright between the attraction source and the
            // anchor, with the curve sampled at 1 - t.
            float positionFactor = BtmGameplayTable.Current.MouthAttractionSpeedCurve.Evaluate(1 - t);

            x = Mathf.Lerp(attractor.GetAttractionSourceX(), attractor.GetAnchorX(this), positionFactor);
            y = Mathf.Lerp(attractor.GetAttractionSourceY(), attractor.GetAnchorY(this), positionFactor);
        } else {
            // Without curves, each tick covers a fraction 1 - t of the remaining gap, so the pull
            // grows as time runs out.
            x += diffAttractorX * (1 - t);
            y += diffAttractorY * (1 - t);
        }

        //scale
        float scaleFactor;
        if(m_level.Main.GameplayTable.UseMouthAttractionCurves) {
            scaleFactor = BtmGameplayTable.Current.MouthAttractionScaleCurve.Evaluate(1 - t);
        } else {
            // Scale falls linearly from 1 to 0.2 as t drops.
            scaleFactor = Mathf.Lerp(0.2f, 1f, t);
        }

        BtmMain.Instance.RejectCanonShieldManager.UpdateAttractionShield(this, scaleFactor, diffAttractorX, diffAttractorY);

        if(remaining <= 0) {
            // Leaving Attracting stops the attraction shield before Collect runs.
            _goToState(eMoveState.Attracted);
            attractor.Collect(this, 0, 0);
        }
    }

    protected virtual void _transportedDelegate(float _dt) {
    }

    protected virtual void _idleDelegate(float _dt) {
    }

    protected virtual void _walkDelegate(float _dt) {
    }

    protected virtual void _jumpDelegate(float _dt) {
    }

    protected virtual void _fallDelegate(float _dt) {
    }

    protected virtual void _shakeFallDelegate(float _dt) {
    }

    protected virtual void _fallReceptionDelegate(float _dt) {

        // Reception passes straight to Walking on its first tick.
        _goToState(eMoveState.Walking);
    }

    protected virtual void _pivotingDelegate(float _dt) {
    }

    protected virtual void _onAnimatedModelInstanciated() {

    }

    public override void Awake() {
        base.Awake();
        _instanciateAnimatedModel();
    }

    public override void Start() {
        base.Start();
        // Characters stay inert without a level or while editing.
        if(m_level == null || m_level.IsInEditMode()) {
            enabled = false;
        }
    }

    protected override bool needTacLateUpdate() {
        return true;
    }

    protected override void TacLateUpdate() {
        _updateDependingState();
    }

    protected void _instanciateAnimatedModel() {
        // Instantiates at most once and parents the model under VisualBase at zero local position.
        if(m_animatedModelInstance == null && m_animatedModelPrefab != null) {

            m_animatedModelInstance = GameObject.Instantiate(m_animatedModelPrefab) as GameObject;
            m_animatedModelInstance.transform.parent = VisualBase;
            m_animatedModelInstance.transform.localPosition = Vector3.zero;

            m_animation = m_animatedModelInstance.GetComponentInChildren<Animation>();
            _onAnimatedModelInstanciated();
        }
    }

    protected void _updateDependingState() {
        float dt = BtmTime.frozenDeltaTime;

        // A zero delta (frozen time) advances neither the state timer nor the delegate.
        if(dt > 0) {
            m_helperTimeState += dt;

            if(m_updateMoveDelegate != null) {
                m_updateMoveDelegate(dt);
            }
        }
    }
}
