/*
 * A grid block that pulls in the actor standing in the cell it faces, holds it, and fires it out
 * again in a chosen direction. Contact, block-move and grab checks only queue an attraction in
 * m_attractDeferred; LateUpdateManaged then runs the queued grab check, reject and attraction, in
 * that order. The attracted actor reports back through IAttractor.Collect, which loads it via
 * HandleEnter. Input focus rotates the cannon and queues a reject, which _tryReject turns into a
 * push, a hand-over or nothing. Save and Load store the inside actor, the state and the facing so
 * rewind can restore them.
 */
using UnityEngine;

using System;

public class BtmBlockCanon : BtmBlockBase, IAttractor, IBlockMoveHandler
{

    /// <summary>
    /// Compared with ActorBase.ID to tell the player actor from ordinary blocks.
    /// </summary>
    private const int PsychobotID = BtmBlockPalette.PsychobotID;

    //Fields===================================================
    [HideInInspector]
    [SerializeField]
    private eDirection m_startDirection;

    /// <summary>
    /// Serialized type; Start turns AutoOneDir into ManualOneDir before play.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private eCanonType m_canonType;

    [HideInInspector]
    [SerializeField]
    protected float   m_rotationSpeed = 2f;


    /// <summary>
    /// Duration in seconds of the ScaleFrom tween in _shakeTween.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float   m_shakeSpeed = .1f;

    /// <summary>
    /// Scale the shake tween starts from before easing back to unit scale.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected Vector3 m_shakeScale = Vector3.one;

    [SerializeField]
    [HideInInspector]
    protected iTween.EaseType m_shakeEaseType = iTween.EaseType.linear;

    public CircleTrailItem CircleTrailItemPrefab; 

    public GameObject CanonPrefab;

    /// <summary>
    /// Applied as local scale and z rotation of the spawned cannon under VisualBase, so VisualBase
    /// rotations turn the cannon with it.
    /// </summary>
    private static Vector3 CanonPrefabScale     = new Vector3(2f, 2f, 0.01f);
    private static Vector3 CanonPrefabOriantion = new Vector3(0f, 0f, -90f);
    
    //Enums========================================================
    public enum eCanonState
    {
        Unknown,
        Empty,
        Loaded,
        Attracting,
        Rejecting,
    }

    public enum eCanonType
    {
        ManualFourDir = 0,
        ManualOneDir = 1,
        AutoOneDir = 2, // WILL NEVER BE SAVED TO FILE (REFACTORED ON LOAD)
    }

    //Vars=========================================================
    protected ActorBase          m_actorInside;

    /// <summary>
    /// Stays Unknown until Init or Load moves it; Empty and Loaded are the only states that accept
    /// input.
    /// </summary>
    protected eCanonState        m_canonState = eCanonState.Unknown;

    //States
    protected eDirection         m_tryRejectOrientation = eDirection.Unknown;

    /// <summary>
    /// Flags set during the frame and consumed, then cleared, in LateUpdateManaged, so grabs and
    /// rejects run after the frame's input and contacts.
    /// </summary>
    protected bool               m_bCheckManualGrabThisFrame;
    protected bool               m_bTryRejectThisFrame;

    /// <summary>
    /// True while a press on the cannon's own cell has armed aiming; touch moves only rotate the
    /// cannon while this is set.
    /// </summary>
    protected bool               m_bRejectFocus = false;

    //Position
    protected eDirection         m_orientationInput     = eDirection.Unknown;
    /// <summary>
    /// m_orientationTarget is the logical facing and changes at once; m_orientationInput catches up
    /// when the rotation tween completes, so the two differ only while the cannon is visibly
    /// turning.
    /// </summary>
    protected eDirection         m_orientationTarget    = eDirection.Unknown;

    //Gameplay
    protected GameObject           m_prefabInstance = null;
    protected Canon                m_prefabCanon    = null;
    protected Animation            m_prefabAnim     = null;


    //Feedbacks
    private FeedbackManager.LoopInstance m_arrowFeedback;

    /// <summary>
    /// Null until Start runs with a level, so every trail update checks it first.
    /// </summary>
    private CircleTrail            m_circleTrailFeedback;
    
    /// <summary>
    /// Position last recorded through SetAttractionSource, read back by the attracted actor.
    /// </summary>
    private Vector2                m_collectOrigin = Vector2.zero;

    private CanonAnimationPlayer   m_animationPlayer;

    /// <summary>
    /// Actor accepted by _attract and waiting for LateUpdateManaged to run _realAttract on it.
    /// </summary>
    private ActorBase              m_attractDeferred;

    // =======================================================================================================
    // =======================================================================================================
    // =======================================================================================================

    public bool     Loaded               { get { return m_canonState == eCanonState.Loaded; } }
    public bool     Empty                { get { return m_canonState == eCanonState.Empty; } }

    /// <summary>
    /// Grid offset of the cell the cannon faces, from the Neighbour table row for the target
    /// direction: column 0 is x, column 1 is y.
    /// </summary>
    public int      OrientationDirX      { get { return ActorBase.Neighbour[(int)m_orientationTarget, 0]; } }
    public int      OrientationDirY      { get { return ActorBase.Neighbour[(int)m_orientationTarget, 1]; } }
    //-----------------------------------------------------------
    // Implementation of IAttractor

    float IAttractor.GetAnchorX(ActorBase _requester)
    {
        // The attraction anchor is the AttractionPoint transform of the spawned cannon, not the
        // block position, so the actor is pulled to the muzzle.
        return m_prefabCanon.AttractionPoint.positionX();
    }

    float IAttractor.GetAnchorY(ActorBase _requester)
    {
        return m_prefabCanon.AttractionPoint.positionY();
    }

    void IAttractor.SetAttractionSource(float _x, float _y)
    {
        m_collectOrigin.x = _x;
        m_collectOrigin.y = _y;
    }

    float IAttractor.GetAttractionSourceX()
    {
        return m_collectOrigin.x;
    }

    float IAttractor.GetAttractionSourceY()
    {
        return m_collectOrigin.y;
    }

    /// <summary>
    /// Called when the attracted actor arrives; HandleEnter then hides it and switches to Loaded.
    /// When the same actor is already inside, _setActorInside(null) only clears the pending reject
    /// flag.
    /// </summary>
    void IAttractor.Collect(ActorBase _actor, int _dirx, int _diry)
    {
        if (m_actorInside == _actor)
        {
            _setActorInside(null);
        }

        HandleEnter(_actor);
    }

    void IBlockMoveHandler.UpdateHandleBlockMoveArea()
    {
    }

    bool IBlockMoveHandler.CanTriggerMaterialChange(BtmBlockBase _block)
    {
        return false;
    }

    /// <summary>
    /// Out directions are always zero. Only player-collectable blocks count, only while Empty, and
    /// only from the single cell the cannon faces.
    /// </summary>
    bool IBlockMoveHandler.CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
    {
        _dirx = 0;
        _diry = 0;

        if (!_block.IsPlayerCollectable())
        {  
            return false;
        }

        // Offsets are differences of global column and line ids; the squared test admits diagonals
        // too, e.g. (1,1), but DirIdFromDirxDiry must then equal the facing, which only a facing
        // neighbour passes.
        if (m_canonState == eCanonState.Empty)
        {
            // Check where we are relative to the block
            int dirx = _block.GlobalCoID - GlobalCoID;
            int diry = _block.GlobalLiID - GlobalLiID;

            // Only if we are just beside
            if (dirx*dirx <= 1.0f && diry*diry <= 1.0f)
            {
                // If dir is the one of the canon direction
                if ((int)m_orientationTarget == ActorBase.DirIdFromDirxDiry(dirx, diry))
                {
                    return true;
                }
            }
        }

        return false;
    }

    void IBlockMoveHandler.HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
    {
        // Psychobot is not allowed here, so only the block checks in _attract apply; the
        // attraction itself waits for LateUpdateManaged.
        _attract(_block, false);
    }

    //Properties==========================================================
    //-----------------------------------------------------------
    // Debug accessors
    [BtmEditorLiveDebugViewData("Inside Actor")]
    public string DBG_InsideActor
    { 
        get
        {
            return m_actorInside == null ? "none" : m_actorInside.name;
        } 
    }

    [BtmEditorLiveDebugViewData("Canon State")]
    public string DBG_CanonState
    {
        get
        {
            return m_canonState.ToString();
        }
    }

    [BtmEditorLiveDebugViewData("Canon Animation")]
    public string DBG_CanonAnim
    {
        get
        {
            // Returns codes 1 to 6 in the order the animation nodes are tested, or falls back to
            // clip details when none of those nodes is playing.
            if (!m_animationPlayer)
                return "no player found";

            if (m_animationPlayer.IsPlaying(m_animationPlayer.nodeIdleEmpty))
                return "1";

            if (m_animationPlayer.IsPlaying(m_animationPlayer.nodeIdleFull))
                return "2";

            if (m_animationPlayer.IsPlaying(m_animationPlayer.nodeLoading))
                return "3";

            if (m_animationPlayer.IsPlaying(m_animationPlayer.nodeUnloaded))
                return "4";

            if (m_animationPlayer.IsPlaying(m_animationPlayer.nodeUnloading))
                return "5";

            if (m_animationPlayer.IsPlaying(m_animationPlayer.nodeUnloadingReturn))
                return "6";
            
            var clip = m_animationPlayer.animation.clip;
            if (!clip)
                return "no clip found " + m_animationPlayer.animation.isPlaying;
            
            if (m_animationPlayer.animation[clip.name].enabled)
                return clip.name + " playing!";

            return clip.name + " not playing :(";
        }
    }

    [BtmEditorLiveTweakData("RotationSpeed")]
    public float RotationSpeed
    {
        get
        {
            return m_rotationSpeed;
        }
        set
        {
            m_rotationSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("ShakeSpeed")]
    public float Speed
    {
        get
        {
            return m_shakeSpeed;
        }
        set
        {
            m_shakeSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("ShakeScale")]
    public Vector3 Scale
    {
        get
        {
            return m_shakeScale;
        }
        set
        {
            m_shakeScale = value;
        }
    }

    [BtmEditorLiveTweakData("ShakeEaseType")]
    public iTween.EaseType EaseType
    {
        get
        {
            return m_shakeEaseType;
        }
        set
        {
            m_shakeEaseType = value;
        }
    }
    
    /// <summary>
    /// Behaves as a button in the live tweak view: setting any value plays the shake, and reading
    /// always gives false.
    /// </summary>
    [BtmEditorLiveTweakData("TestShakeTween")]
    public bool Do
    {
        get
        {
            return false;
        }
        set
        {
            _shakeTween();
        }
    }

    //-----------------------------------------------------------
    // Editor accessors
    [BtmEditorData("StartDirection", typeof(ActorBase.GenericDirectionFilter))]
    public eDirection StartDirection
    {
        get
        {
            return m_startDirection;
        }
        set
        {
            // Any, Unknown and the current direction are ignored, so editor orientation can only
            // store one of the real directions.
            if (value != m_startDirection && value != eDirection.Any && value != eDirection.Unknown)
            {
                m_startDirection = value;
                _onStartDirectionChanged();
            }
        }
    }

    [BtmEditorData("CanonType", typeof(CanonTypeFilter))]
    public eCanonType CanonType 
    {
        get { return m_canonType; }
        set 
        {
            // The comparison treats AutoOneDir as ManualOneDir while the stored value is the raw
            // one; e.g. setting AutoOneDir on a ManualOneDir cannon stores nothing and replays no
            // animation.
            eCanonType canonType = value == eCanonType.AutoOneDir ? eCanonType.ManualOneDir : value;
            if (canonType != m_canonType)
            {
                m_canonType = value;
                _onCanonTypeChanged();
            }
        }
    }

    public class CanonTypeFilter : AttributeFilter
    {
        /// <summary>
        /// Hides AutoOneDir from the editor's type list so it can only be set from code.
        /// </summary>
        public override bool DisplayEnum(object obj, int enumValue)
        {
            if (enumValue == (int)eCanonType.AutoOneDir)
            {
                return false;
            }

            return true;
        }
    }

    //Methods==========================================================
    //-----------------------------------------------------------
    // MonoBehaviour
    protected override void OnEnable ()
    {
        base.OnEnable ();
        // Only a Loaded cannon is resynchronised: its full idle animation is restarted if nothing
        // is playing after re-enabling.
        syncAnimWithState();
    }

    public override void Awake()
    {
        base.Awake();

		// INSTANTIATE CANON
        m_prefabInstance = Instantiate(CanonPrefab) as GameObject;
        m_prefabCanon = m_prefabInstance.GetComponent<Canon>();

        m_animationPlayer = m_prefabCanon.AnimationPlayer;

        m_prefabInstance.hideFlags = HideFlags.DontSave;

        Transform prefabTransform = m_prefabInstance.transform;

        prefabTransform.parent        = VisualBase;
        prefabTransform.localScale    = CanonPrefabScale;
        prefabTransform.localEulerAngles    = CanonPrefabOriantion;

        PsychobotAnimationBridge animationBridge = m_prefabInstance.GetComponentInChildren<PsychobotAnimationBridge>();
        
        // The bridge is pointed at this block, and automatic play is turned off so the state
        // machine alone drives the animation.
        animationBridge.m_actor = this;

        animationBridge.animation.playAutomatically = false;
        m_prefabAnim                    = animationBridge.animation;
    }

    public override void Start()
    {
        base.Start ();
		
		// Going through the setter converts AutoOneDir to ManualOneDir: the comparison sees
		// ManualOneDir differ from AutoOneDir and stores ManualOneDir.
		if(CanonType == eCanonType.AutoOneDir)
		{
			CanonType = eCanonType.ManualOneDir;
		}        
		
        _onStartDirectionChanged();
        _onCanonTypeChanged();

        // _onStartDirectionChanged set the target instantly without a completion callback, so
        // input is synced here by hand to mark the rotation as finished.
        m_orientationInput  = m_orientationTarget;
        m_orientationTarget = m_startDirection;

        m_animationPlayer.Play(m_animationPlayer.nodeUnloaded, true, null, true, AnimationPlayerBase.AnimSense.Default);
        
        // Looks for an actor already in the facing cell; _attract refuses in edit mode or when the
        // cannon is not Empty.
        _manualAttractCheck();
        
        // Edit mode only registers for editor updates of the trail, while play mode registers the
        // block-move hook and the managed late update that drives every cannon action.
        if (m_level != null)
        {            
            if (m_level.IsInEditMode())
            {
                // In edit mode, we only update the circle trail feedback
                m_level.RegisterEditorUpdate(this);
            }
            else
            {
                // In game mode, we manage the actual canon logics
                m_level.BlockManager.AddBlockMoveHandler(this);
                m_level.BlockManager.AddToLateUpdateManaged (this);
            }
            
            // Circle trail setup, show empty feedback
            m_circleTrailFeedback        = new CircleTrail(this, CircleTrailItemPrefab);
            _updateCircleTrailParams();
            _updateCircleTrailFeedback();            
        }
    }

    /// <summary>
    /// Only the Loaded state has an animation to restore; other states leave the animation player
    /// as it is.
    /// </summary>
    private void syncAnimWithState()
    {
        switch (m_canonState)
        {
            case eCanonState.Loaded:
                if (!m_animationPlayer.animation.isPlaying)
                {
                    m_animationPlayer.Play(m_animationPlayer.nodeIdleFull, false, null, false, AnimationPlayerBase.AnimSense.Default);
                }
                break;
        }
    }

    private void _updateCircleTrailParams()
    {
        // All trail tuning values come from the current gameplay table, so the trail reads the
        // table only when this is called from Start.
        if (m_circleTrailFeedback != null)
        {
            m_circleTrailFeedback.SetParams( BtmGameplayTable.Current.CanonNumTrailItemPerCell,
                                             BtmGameplayTable.Current.CanonShiftSpeed,
                                             BtmGameplayTable.Current.CanonMinMaxScale,
                                             BtmGameplayTable.Current.CanonMinMaxScaleOffset,
                                             BtmGameplayTable.Current.CanonMinMaxScaleOffsetSpeeds,
                                             BtmGameplayTable.Current.CanonFadeCurve);
        }
    }

    override public void EditorUpdate()
    {
        if (m_circleTrailFeedback == null)
            return;

        // During edition, if the target change, update our target orientation so we reset the canon state in edit mode.
        m_orientationInput = m_orientationTarget;
        _updateCircleTrailFeedback();

        // Update circle trail
        m_circleTrailFeedback.Update();
    }

    public override void LateUpdateManaged()
    {
        base.LateUpdateManaged();

        // In full auto, loaded canon automaticaly reject the block
        if (m_canonState == eCanonState.Loaded && CanonType == eCanonType.AutoOneDir)
        {
            _orientateAndTryReject(m_startDirection);
        }
        
        // While we handle attracting, keep desired direction to avoid new directives while moving
        if (m_canonState == BtmBlockCanon.eCanonState.Attracting && m_actorInside != null && m_actorInside.ID != PsychobotID)
        {
            BtmBlockBase blockInside = (BtmBlockBase)m_actorInside;

            if (blockInside.State != BtmBlockBase.eBlockState.BS_MouthAttracting)
            {
                int canonAttractDir = (int)m_orientationTarget;
                blockInside.x = x + ActorBase.Neighbour[canonAttractDir, 0];
                blockInside.y = y + ActorBase.Neighbour[canonAttractDir, 1];
                blockInside.DirectAttrack(this);
            }
        }
        
        // Evaluate delayed actions
        if (m_bCheckManualGrabThisFrame)
        {
            m_bCheckManualGrabThisFrame = false;
            _manualAttractCheck();
        }

        // Rejects run before the deferred attraction, so an actor queued in the same frame meets
        // the state the reject leaves.
        if (m_bTryRejectThisFrame)
        {
            m_bTryRejectThisFrame = false;
            _tryReject();
        }

        if (m_attractDeferred != null)
        {
            _realAttract(m_attractDeferred);
            m_attractDeferred = null;
        }

        if (m_circleTrailFeedback != null)
        {
            m_circleTrailFeedback.Update();
        }
    }

    /// <summary>
    /// The second half of attraction: DirectAttrack must accept the cannon before the state becomes
    /// Attracting. A block is moved onto the facing cell at once; the player is not.
    /// </summary>
    protected void _realAttract(ActorBase _actor)
    {
        var actorBlock = _actor as BtmBlockBase;
        if (actorBlock != null)
        {
            if (actorBlock.DirectAttrack(this))
            {
                int canonAttractDir = (int)m_orientationTarget;
                actorBlock.x = x + ActorBase.Neighbour[canonAttractDir, 0];
                actorBlock.y = y + ActorBase.Neighbour[canonAttractDir, 1];
                
                _goToState(eCanonState.Attracting);
                _setActorInside(_actor);
            }
        }
        else
        {
            Psychobot player = _actor as Psychobot;
            if (player != null)
            {
                if (player.DirectAttrack(this))
                {
                    _goToState(eCanonState.Attracting);
                    _setActorInside(_actor);
                }
            }
        }

        ((IAttractor)this).SetAttractionSource(_actor.x, _actor.y);
    }

    /// <summary>
    /// Validates and queues only; the actual pull happens in LateUpdateManaged. _bAllowPsychobot
    /// lets the player be taken even when IsCanonCollectable is false, but the player's move
    /// handler must still accept.
    /// </summary>
    protected void _attract(ActorBase _actor, bool _bAllowPsychobot)
    {
        if (m_level.IsInEditMode ())
        {
            return;
        }

        if (m_canonState != eCanonState.Empty)
        {
            return;
        }

        // Already deferred
        if (m_attractDeferred == _actor)
        {
            return;
        }

        // Handle psychobot?
        if (_actor.ID == PsychobotID)
        {
            Psychobot player = (Psychobot)_actor;
            if (!_bAllowPsychobot && !player.IsCanonCollectable())
            {
                // A refused candidate also clears any other actor already queued, while the
                // collectable-material check below returns without touching the queue.
                m_attractDeferred = null;
                return;
            }

            if (!player.MoveHandler.CanBeAttractedBy(this))
            { 
                m_attractDeferred = null;
                return;
            }
        }
        else
        {
            BtmBlockBase block = _actor as BtmBlockBase;
            if (block && !block.CanBeAttractedBy(this))
            {
                m_attractDeferred = null;
                return;
            }
        }

        // Check material is collectable by player (and so canon)
        if (_actor.ID != PsychobotID && !_actor.IsPlayerCollectable())
            return;

        m_attractDeferred = _actor;
    }

    protected override bool ConsideredAsStaticOverride()
    {
        return true;
    }

    //------------------------------------------------------------------------
    // Editor callbacks
    public override bool IsEditorOrientable()
    {
        return true;
    }

    public override void OnEditorOrientate(int _dirx, int _diry)
    {
        // The editor drag vector becomes a direction id; the StartDirection setter drops Any,
        // Unknown and unchanged values.
        StartDirection = (eDirection)DirIdFromDirxDiry(_dirx, _diry);
    }
    
    //------------------------------------------------------------------------
    // Contact behaviors
    public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        base.OnContact(_actorContact, _dirx, _diry);
        
        // Ordinary contact does not force the player; OnCustomContact passes true instead.
        _onContact(_actorContact, _dirx, _diry, false);
    }

    public override void OnContactEnd(ActorBase _actorContactEnd)
    {
        // Update feedback to match empty canon state
        base.OnContactEnd(_actorContactEnd);
        
        _updateCircleTrailFeedback();
    }

    public override void OnCustomContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        // Here, we treat as a grab too
        base.OnCustomContact(_actorContact, _dirx, _diry);
        
        _onContact(_actorContact, _dirx, _diry, true);
    }

    protected void _onContact(ActorBase _actorContact, int _dirx, int _diry, bool _bAllowPsychobot)
    {
        // Only an Empty cannon reacts. Contacts from a side it is not facing do not attract but
        // still refresh the trail, since the facing cell may have changed.
        if (m_canonState == eCanonState.Empty)
        {
            // Check where we are relative to the block
            int dirx = _actorContact.GlobalCoID - GlobalCoID;
            int diry = _actorContact.GlobalLiID - GlobalLiID;

            int actorDir = ActorBase.DirIdFromDirxDiry(dirx, diry);
            
            // If dir is the one of the canon direction
            if ((int)m_orientationTarget == actorDir)
            {
                _attract(_actorContact, _bAllowPsychobot);
            }
            
            _updateCircleTrailFeedback();   
        }
    }

    //---------------------------------------------------------------------
    // Input focus callbacks
    public override bool NeedInputFocus()
    {
        return true;
    }

    public override void OnInputFocusBegin ()
    {
        // Input here is on the body controller
        int li, co;
        // Converts the input world position to the grid cell under it.
        BtmGridUtil.GetCellID (Manager.input.InputWorldPositionX, Manager.input.InputWorldPositionY, out li, out co);

        // First Tap on the central button removes focus
        if (Manager.input.InputDown == true &&
            li == GlobalLiID &&
            co == GlobalCoID)
        {
            _setRejectFocus (true);
        }
        // Else, if was in reject focus, asif the ouput was previously hold
        else
        {
            _setRejectFocus (false);
        }

        // Four-direction cannons pause classic movement so direction actions aim the cannon
        // instead of moving the player.
        if (m_canonType == eCanonType.ManualFourDir)
        {
            Manager.input.classicPaused = true;
        }
    }

    public override void OnInputFocusEnd ()
    {
        _setRejectFocus (false);
        // Called without the focus flag, this restores the one-direction centre animation from the
        // current state.
        _updateCentralButton (GlobalLiID, GlobalCoID);
        
        if (m_canonType == eCanonType.ManualFourDir)
        {
            Manager.input.classicPaused = false;
        }
    }

    private bool _canReactToInput()
    {
        // Only interact with input when Empty or Loaded
        switch (m_canonState)
        {
            case eCanonState.Empty:
            case eCanonState.Loaded:
                return true;

            default:
                return false;
        }
    }

    public override void OnInputFocusUpdate()
    {
        // Do not interact while in between state
        if (!_canReactToInput())
        {
            return;
        }

        // Classic controls on a four direction canon: orientate with the move actions, reject on release
        if (Manager.input.controlScheme == ControlScheme.Classic && m_canonType == eCanonType.ManualFourDir)
        {
            if (Manager.input.InputDown)
            {
                if (Manager.action.isMoveLeft)
                {
                    m_tryRejectOrientation = eDirection.West;
                }
                else if (Manager.action.isMoveRight)
                {
                    m_tryRejectOrientation = eDirection.East;
                }
                else if (Manager.action.isMoveDown)
                {
                    m_tryRejectOrientation = eDirection.South;
                }
                else if (Manager.action.isMoveUp)
                {
                    m_tryRejectOrientation = eDirection.North;
                }
                else
                {
                    m_tryRejectOrientation = eDirection.Unknown;
                }

                orientWhileFocused(m_tryRejectOrientation);
            }
            else
            {
                // On release, the last direction chosen while held is fired, if any, and focus is
                // released.
                if (m_tryRejectOrientation != eDirection.Unknown)
                {
                    m_bTryRejectThisFrame = true;
                }

                if (m_level.IsInputFocus(this))
                {
                    m_level.ReleaseInputFocus(this, true);
                }
            }

            return;
        }

        int li, co;
        BtmGridUtil.GetCellID (Manager.input.InputWorldPositionX, Manager.input.InputWorldPositionY, out li, out co);

        // Update central button depending on input position
        _updateCentralButton(li, co, true);

        // If input is pressed on the body, and not at the central point, cancel focus to have a nice turn
        if (!m_bRejectFocus && Manager.input.InputJustDown && li == GlobalLiID && co == GlobalCoID)
        {
            _setRejectFocus(true);
        }

        // Calculate identify valid input direction from touch relative to the block
        int diffx = co - GlobalCoID;
        // Positive diffy maps to North, so line ids increase northwards in this grid.
        int diffy = li - GlobalLiID;
        
        // On input up, try to trigger a reject
        if (Manager.input.InputUp)
        {
            // Releasing on central button, try reject by direction of final orientation only
            if (li == GlobalLiID && co == GlobalCoID)
            {
                // On four-direction cannons a release on the centre fires nothing; the others fire
                // along their current facing.
                if (CanonType != eCanonType.ManualFourDir)
                {
                    m_bTryRejectThisFrame = true;
                    m_tryRejectOrientation = m_orientationTarget;
                }
            }
            // Not on center button : check if reject target is valid
            else
            {
                eDirection rejectDir;
                
                // The dominant axis picks the direction and ties go vertical: diffx 2, diffy -1
                // gives East; diffx 1, diffy 1 gives North.
                if (Mathf.Abs(diffx) > Mathf.Abs(diffy))
                {
                    rejectDir = diffx > 0 ? eDirection.East : eDirection.West;
                }
                else
                {
                    rejectDir = diffy > 0 ? eDirection.North : eDirection.South;
                }

                // Reject if this direction is valid
                if (m_level.Main.TempRejectArrows.IsBaseArrowActivated((int)rejectDir) && 
                    m_level.Main.TempRejectArrows.IsTrailVisible((int)rejectDir))
                {
                    m_bTryRejectThisFrame = true;
                    m_tryRejectOrientation = rejectDir;
                }
            }

            // Remove reject focus to leave the block control
            if (m_level.IsInputFocus(this))
            {
                m_level.ReleaseInputFocus(this, true);
            }
        }
        // On input down, orientate the canon if in reject focus
        else if (m_bRejectFocus)
        {
            eDirection dir = eDirection.Unknown;

            // In 1d canon, use start direction when center is tapped
            if (m_canonType == eCanonType.ManualOneDir)
            {
                dir = m_startDirection;
            }

            // In 4d canon, or if trail is tapped in 1d canon, use relative input position
            if (diffx != 0 || diffy != 0)
            {
                if (Mathf.Abs(diffx) > Mathf.Abs(diffy))
                {
                    dir = diffx > 0 ? eDirection.East : eDirection.West;
                }
                else
                {
                    dir = diffy > 0 ? eDirection.North : eDirection.South;
                }
            }
            
            // Whatever the canon type, orientate the canon.
            orientWhileFocused(dir);
        }
    }

    /// <summary>
    /// Turns the cannon without firing and highlights the arrow and trail of the requested
    /// direction.
    /// </summary>
    private void orientWhileFocused(eDirection _dir)
    {
        _setOrientation(_dir, false, false);
        _updateArrowAlpha((int)_dir);
    }

    // Initialization routine. This initialization is done only on first game play, not after a restart!
	public override void Init()
	{
		base.Init();
		_goToState(eCanonState.Empty);
	}

    /// <summary>
    /// Actors never enter through movement; loading goes only through HandleEnter, from Collect or
    /// from another cannon's reject.
    /// </summary>
    public override bool IsActorCanEnter(ActorBase _actor, int _dirMove)
    {
        return false;
    }

    public override eDirection EnterDirection()
    {
        return eDirection.Unknown;
    }

    /// <summary>
    /// Refused only when already Loaded; otherwise the actor is stored, hidden and the cannon
    /// becomes Loaded, so Empty and Attracting both accept.
    /// </summary>
    public override bool HandleEnter(ActorBase _actor)
    {
        if (m_canonState != eCanonState.Loaded)
        {
            _setActorInside(_actor);

            _handleEnter(_actor, false);

            _goToState(eCanonState.Loaded);

            return true;
        }

        return false;
    }

    /// <summary>
    /// The actor stays in the level but is hidden and under the handler's control; forcing the
    /// attracted state is used when Load restores an actor inside.
    /// </summary>
    private void _handleEnter(ActorBase _actor, bool _forceAttractedState)
    {
        if (_actor != null)
        {
            IActorHandler handler = _actor.GetIActorHandler();

            // Hide actor and prepare for teleport
            handler.OnHandlingBegin();
            handler.OnHandlingHide();

            if (_forceAttractedState)
            {
                handler.OnForceCanonAttracted();
            }
        }
    }

    /// <summary>
    /// Looks at the cell the cannon faces on its own layer first, and only if it is free looks for
    /// the player there, who is then allowed regardless of IsCanonCollectable.
    /// </summary>
    protected void _manualAttractCheck()
    {
        // Check for canon empty
        if (m_canonState == eCanonState.Empty)
        {
            // Attract if someone is in front of me
            int targety = GlobalLiID + ActorBase.Neighbour[(int)m_orientationTarget, 1];
            int targetx = GlobalCoID + ActorBase.Neighbour[(int)m_orientationTarget, 0];

            // Get block candidate
            ActorBase candidate = m_level.GetActorAt(m_layer, targety, targetx);

            // Schedule attract for next actor frame
            if (candidate != null)
            {
                _attract(candidate, false);
            }
            // Get Player candidate
            else
            {
                Psychobot player = m_level.GetPlayerAt(targety, targetx);
                if (player != null)
                {
                    _attract(player, true);
                }
            }
        }
    }
    
    /// <summary>
    /// Applied instantly and without the one-direction check mattering, since the target is the
    /// start direction itself.
    /// </summary>
    protected void _onStartDirectionChanged()
    {
        _setOrientation(m_startDirection, false, true);
    }

    protected void _onCanonTypeChanged()
    {
        // Only the four-direction centre animation reflects whether the cannon is empty.
        bool isEmpty = m_canonState == eCanonState.Empty;

        switch (m_canonType)
        {
            case eCanonType.AutoOneDir: m_prefabCanon.PlayCenterAnim(Canon.eMode.Auto); break;
            case eCanonType.ManualFourDir: m_prefabCanon.PlayCenterAnim(Canon.eMode.Multi, isEmpty); break;
			case eCanonType.ManualOneDir:   m_prefabCanon.PlayCenterAnim(Canon.eMode.Manu);   break;
        }
    }

    /// <summary>
    /// Only one-direction cannons have a centre button: with live focus input it shows pressed
    /// while the input is over the cannon's cell, otherwise it returns to the state-based
    /// animation.
    /// </summary>
    protected void _updateCentralButton(int _li, int _co, bool _bHasFocusInput = false)
    {
        if (m_canonType == eCanonType.ManualOneDir)
        {
            if (!_bHasFocusInput)
            {
                _onCanonTypeChanged();
            }
            else
            {
                m_prefabCanon.PlayCenterAnim(Canon.eMode.Manu, _li == GlobalLiID && _co == GlobalCoID);
            }
        }
    }

    protected void _setRejectFocus(bool _bValue)
    {
        // Acts only on a change, so repeated calls with the same value replay no feedback.
        if (m_bRejectFocus != _bValue)
        {
            m_bRejectFocus = _bValue;
        
            // If toggled on, show feedback
            if (m_bRejectFocus)
            {
                Manager.feedback.play (FeedbackBank.block.canonFocusOn, getScreen(), position, this);

                // Base arrows are shown and every trail hidden first; visibility then trims arrows
                // to the allowed directions, and passing Any to _updateArrowAlpha refreshes them
                // without choosing a direction.
                m_level.Main.TempRejectArrows.ShowBaseArrows(this, 0, 1.2f, false, false);
                m_level.Main.TempRejectArrows.Hide (true, true);
                _updateArrowVisibility();
            
                _updateArrowAlpha((int)eDirection.Any);
            }
            // Disable feedbacks
            else
            {
                _updateArrowVisibility();
                m_level.Main.TempRejectArrows.Hide (true, true);
            }
        }
    }

    /// <summary>
    /// When already facing the direction the reject is queued at once; otherwise the rotation is
    /// started and _onOrientationDoneReject queues it on completion.
    /// </summary>
    protected void _orientateAndTryReject(eDirection _dir)
    {
        // If already correctly oriented, do not rotate
        if (_dir == m_orientationTarget)
        {
            m_bTryRejectThisFrame = true;
            m_tryRejectOrientation = _dir;
        }
        // Else, wait for rotation complete
        else
        {
            _setOrientation (_dir, true, false);
        }
    }

    protected void _onOrientationDoneReject()
    {
        _onOrientationDone();

        m_bTryRejectThisFrame = true;
        m_tryRejectOrientation = m_orientationTarget;
    }

    /// <summary>
    /// Called by iTween by name when a rotation ends; renaming it breaks the string in
    /// _setOrientation.
    /// </summary>
    protected void _onOrientationDone()
    {
        m_orientationInput = m_orientationTarget;

        _updateCircleTrailFeedback();

        // Check manual player grab now that there is no more rotation required
        m_bCheckManualGrabThisFrame = true;
    }

    protected void _updateCircleTrailFeedback()
    {
        if (m_circleTrailFeedback == null)
            return;

        // If circle trail feedback is already visible in the desired direction, do not change it
        bool bDoRefresh = (m_orientationInput != m_orientationTarget);

        // Set a circle trail that points at an empty cell in the desired novigation direction
        if (m_level != null && 
            !bDoRefresh &&
            m_canonState == eCanonState.Empty)
        {
            int dirId = (int)m_orientationInput;
            int diry = ActorBase.Neighbour[dirId, 1];
            int dirx = ActorBase.Neighbour[dirId, 0];

            // The trail is shown only toward a free physics-layer cell; it points from the cannon
            // by the facing's line and column offsets.
            ActorBase collider = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID + diry, GlobalCoID + dirx);

            if (collider != null)
            {
                // Hide!
                m_circleTrailFeedback.Hide(false);
            }
            else
            {
                m_circleTrailFeedback.Show();
                m_circleTrailFeedback.SetTarget(this, diry, dirx);
                m_circleTrailFeedback.FirstCircleAlwaysOverOwner = true;
            }
        }
        // Else, update hide
        else
        {
            m_circleTrailFeedback.Hide(false);
        }
    }

    protected void _tryReject()
    {
		// Auto cannons only fire along their start direction; any other queued direction is
		// dropped.
		if(m_canonType == eCanonType.AutoOneDir)
		{
			if (m_startDirection != m_tryRejectOrientation)
			{
				return;
			}
		}

        // Access data to get neighbour info
        int rejectDirId = (int)m_tryRejectOrientation;
        
        // Get the blocking actor candidate
        int targety = ActorBase.Neighbour[rejectDirId, 1] + GlobalLiID;
        int targetx = ActorBase.Neighbour[rejectDirId, 0] + GlobalCoID;
        
        // The target cell is checked on the cannon's layer first, then for the player.
        ActorBase candidate = m_level.GetActorAt(m_layer, targety, targetx);
        
        // Get Player candidate
        if (candidate == null)
        {
            candidate = m_level.GetPlayerAt(targety, targetx);
        }
        
        // An empty cell or an actor that does not retain projectiles lets the load fly out: a
        // cloud there is destroyed first, then the actor is placed in the cell and pushed.
        if (candidate == null || !candidate.RetainCanonProjectile ())
        {
            // If cloud, destroy
            if (candidate != null && candidate.Material == eMaterial.Cloud)
            {
                candidate.SlideDestroy (this);
            }

            // Try block directly to target location
            _reject(rejectDirId, targety, targetx, true, true);
        }
        else if (candidate != null)
        {
            // If the canon does not allow entering there, abort
            if (!candidate.IsActorCanEnter(m_actorInside, rejectDirId))
                return;

            _reject(rejectDirId, targety, targetx, false, false);
            candidate.HandleEnter(m_actorInside);
        }
    }

    /// <summary>
    /// With _bHandleExit, the inside actor is teleported to the target cell, shown, released and
    /// optionally pushed; without it only the state changes, leaving the actor with the caller.
    /// </summary>
    protected void _reject(int _dir, int _li, int _co, bool _bImpulse, bool _bHandleExit)
    {
        // Extract handler to process end process
        if (_bHandleExit && m_actorInside != null)
        {
            // Marks a rewind keyframe before the actor leaves so the loaded frame can be restored.
            BtmRewind.instance.MarkLastFrameAsKeyFrame();

            ActorBase inside = m_actorInside;

            // Hide actor
            m_actorInside = null;

            // Teleport at next cell (assume it's free!!!)
            float posx, posy;
            BtmGridUtil.SnapToGrid(_li, _co, out posx, out posy);

            IActorHandler handler = inside.GetIActorHandler();

            // Force allow register and position
            bool bRegisterAllowed = inside.IsAllowRegister();
            // Registration is disabled while the handler moves the actor onto the target cell,
            // then restored to its previous value.
            inside.AllowRegister(false);

            // Do not handle end here, but ask canon to force register new position
            handler.OnHandlingMove(posx, posy);
            
            handler.OnHandlingShow();
            handler.OnHandlingEnd(ActorBase.Neighbour[_dir, 0], ActorBase.Neighbour[_dir, 1]);
			
          /*Only fire onCanonReject events if an auto canon is not firing the block - in that case
          LastCanonRejectActor should not be stuffed with the block */
		  if (m_canonType != eCanonType.AutoOneDir)
          {
            m_level.BlockManager.LastCanonRejectActor = inside;
          }

            // Go to state empty
            _goToState(eCanonState.Empty);

            inside.AllowRegister (bRegisterAllowed);

            // Impulse
            if (_bImpulse)
            {
                // Push strength of 5 along the reject direction.
                handler.OnHandlingImpulse((eDirection)_dir, 5f);
            }
            inside.AllowRegister (bRegisterAllowed);
        }
        else
        {
            _goToState(eCanonState.Empty);
        }
    }
    
    /// <summary>
    /// A null actor does not clear m_actorInside; it only cancels a pending reject, so callers that
    /// must empty the cannon assign the field themselves.
    /// </summary>
    protected void _setActorInside(ActorBase _actor)
    {
        if (_actor == this)
        {
            Debug.LogError ("self inside!");
        }

        if (_actor != null)
        {
            m_actorInside = _actor;
        }
        else
        {
            m_bTryRejectThisFrame = false;
        }
    }

    /// <summary>
    /// Only the given direction can be active; every other arrow and trail is turned off. The trail
    /// shows only when Loaded and the facing cell is free, enterable or not retaining, the cases
    /// where a shot can land.
    /// </summary>
    protected void _updateArrowAlpha(int _dir)
    {
        for (int i = 0; i < 4; ++i)
        {
            if (i == _dir)
            {
                if (m_level.Main.TempRejectArrows.IsBaseArrowVisible(i))
                {
                    m_level.Main.TempRejectArrows.ActivateBaseArrow(i, true);
                    ActorBase candidate = m_level.GetActorAt(m_layer, GlobalLiID + ActorBase.Neighbour[i, 1], GlobalCoID + ActorBase.Neighbour[i, 0]);

                    // If cloud, try to keep searching a bit
                    if (candidate == null || candidate.Material == eMaterial.Cloud)
                    {
						candidate = m_level.GetPlayerAt(GlobalLiID + ActorBase.Neighbour[i, 1], GlobalCoID + ActorBase.Neighbour[i, 0]);
                    }
					bool dirInvalid = candidate == null || candidate.IsActorCanEnter(null, i) || !candidate.RetainCanonProjectile();
                    m_level.Main.TempRejectArrows.ShowTrail(i, m_canonState == eCanonState.Loaded && dirInvalid, true, false);
                }
                else
                {
                    m_level.Main.TempRejectArrows.ActivateBaseArrow(i, false);
                    m_level.Main.TempRejectArrows.ShowTrail(i, false, true, false);
                }

            }
            else
            {
                m_level.Main.TempRejectArrows.ActivateBaseArrow(i, false);
                m_level.Main.TempRejectArrows.ShowTrail(i, false, true, false);
            }
        }

        // Keeps the looping direction feedback in step with whether any trail is now shown.
        _updateArrowTrailFeedback();
    }

    protected void _updateArrowTrailFeedback()
    {
        if (m_level.Main.TempRejectArrows.IsAnyTrailVisible())
        {
            // Started once while any trail is visible and stopped when none is, so it never
            // stacks.
            if (m_arrowFeedback == null)
            {
                // Force attenuation to prevent feedback to leave canon when gettng too far.
                m_arrowFeedback = Manager.feedback.play (FeedbackBank.block.canonDirectionActivated, getScreen(), position, this);
            }
        }
        else if (m_arrowFeedback != null)
        {
            Manager.feedback.stop(ref m_arrowFeedback);
        }
    }

    protected bool _oneDirection()
    {
        return (m_canonType == eCanonType.ManualOneDir || m_canonType == eCanonType.AutoOneDir);
    }

    /// <summary>
    /// Unless forced, one-direction cannons refuse any direction but the start one. Unknown and the
    /// current target are ignored. The target changes before the visual turns; the animated path
    /// calls _onOrientationDone or _onOrientationDoneReject by name when done, while the instant
    /// path leaves the caller to sync m_orientationInput.
    /// </summary>
    protected void _setOrientation(eDirection _dir, bool _bLaunchRejectAfter, bool _bInstant, bool _bForce = false)
    {
        // Onedirection constraints, cannot update direction anything other than start direction
        if (!_bForce && _oneDirection() && _dir != m_startDirection)
        {
            return;
        }

        // Update data
        if (_dir != eDirection.Unknown && m_orientationTarget != _dir)
        {
            m_orientationTarget = _dir;
        
            // Convert to euler angles
            bool bSuccess = true;
            float euler = 0f;

            switch (m_orientationTarget)
            {
                // Local z angles in degrees: East 0, North 90, West 180, South -90.
                case eDirection.North: euler = 90f; break;
                case eDirection.South: euler = -90f; break;
                case eDirection.East:  euler = 0f; break;
                case eDirection.West:  euler = 180f; break;
                default: bSuccess = false; break;
            }

            if (bSuccess)
            {
                // Change orientation
                if (_bInstant)
                {
                    Vector3 neweuler = VisualBase.gameObject.transform.localEulerAngles;
                    neweuler.z = euler;
                    VisualBase.gameObject.transform.localEulerAngles = neweuler;
                }
                else
                {
                    Vector3 currentEuler = VisualBase.localEulerAngles;
                    if (currentEuler.z != euler)
                    {
                        Manager.feedback.play (FeedbackBank.block.canonRotate, getScreen(), position, this);

                        // Scale is reset so a shake in progress does not stay mid-way while the
                        // 0.2 second bounce rotation runs.
                        VisualBase.localScale = Vector3.one;
                        iTween.RotateTo(VisualBase.gameObject, iTween.Hash("z", euler, "islocal", true, "time", .2f, "easetype", iTween.EaseType.easeOutBounce, "oncomplete", _bLaunchRejectAfter ? "_onOrientationDoneReject" : "_onOrientationDone", "oncompletetarget",this.gameObject));
                    }
                }

                _updateCircleTrailFeedback();
            }
        }
    }

    protected void _updateArrowVisibility()
    {
		if(m_canonType == eCanonType.AutoOneDir)
		{
			return;
		}

        // Arrows are only managed while this cannon holds input focus with aiming armed.
        bool bIsFocus = m_level != null && m_level.IsInputFocus(this) && m_bRejectFocus;

        if (!bIsFocus)
        {
            return;
        }
        
        int oneDirAllowedDirection = -1;
        
        if (m_canonType == eCanonType.ManualOneDir)
        {
            oneDirAllowedDirection = (int)m_startDirection;
        }
        
        // One-direction cannons keep only the start-direction arrow; the others are hidden and
        // deactivated.
        for (int i = 0; i < (int)eDirection.Any; ++i)
        {
            // Base arrows : all visible in manual, or only the one that matches start direction in one direction canon type
            if (oneDirAllowedDirection < 0 || oneDirAllowedDirection == i)
            {
                m_level.Main.TempRejectArrows.ShowBaseArrow(i, true);   
            }
            else
            {
                m_level.Main.TempRejectArrows.ShowBaseArrow(i, false);
                m_level.Main.TempRejectArrows.ActivateBaseArrow(i, false);
            }
        }
    }

    /// <summary>
    /// Same-state requests do nothing. The new state is stored before the leave and enter handlers
    /// run, so both see it.
    /// </summary>
    protected void _goToState(eCanonState _state)
    {
        if (_state != m_canonState)
        {
            eCanonState lastState = m_canonState;
            m_canonState = _state;

            _onLeaveState(lastState);
            
            _onEnterState(_state);
        }
    }

    /// <summary>
    /// Runs the enter handler even for the current state and skips the leave handler; used by Load.
    /// </summary>
    protected void _goToStateForced(eCanonState _state)
    {
        m_canonState = _state;
        _onEnterState(_state);
    }

    protected void _onLeaveState(eCanonState _state)
    {
        switch (_state)
        {
            // Leaving Loaded plays the unloading clip, then queues the return clip after it.
            case eCanonState.Loaded:
                _shakeTween();
                m_animationPlayer.Play(m_animationPlayer.nodeUnloading, true, null, true, AnimationPlayerBase.AnimSense.Default);
                m_animationPlayer.PlayQueued(m_animationPlayer.nodeUnloadingReturn);
                break;
        }
    }

    protected void _onEnterState(eCanonState _state)
    {
        switch (_state)
        {
            case eCanonState.Empty:
			{
                // An empty cannon gives up input focus and resets its arrows, so the player leaves
                // aiming once it has fired.
                if(m_level != null)
                {
                    if(m_level.InputFocusAllowed(this))
                    {
                        // Make sure we kill the input focus
                        m_level.ReleaseInputFocus (this, true);

                        _updateArrowAlpha((int)eDirection.Any);
                    }
                }

                _setActorInside (null);
				
                if (CanonType == eCanonType.ManualOneDir)
                {
                    _onCanonTypeChanged();
                }
                break;
            }

            case eCanonState.Rejecting:

                _setActorInside (null);
                break;

            // Entering Loaded plays the loading clip with the full idle queued after it, and
            // one-direction cannons refresh the centre button for the loaded state.
            case eCanonState.Loaded:
            {
                _shakeTween();
                m_animationPlayer.Play (m_animationPlayer.nodeLoading, false, null, false, AnimationPlayerBase.AnimSense.Default);
                m_animationPlayer.PlayQueued (m_animationPlayer.nodeIdleFull);

                if (CanonType == eCanonType.ManualOneDir)
                {
                    _onCanonTypeChanged();
                }
                break;
            }

            case eCanonState.Attracting:
                Manager.feedback.play (FeedbackBank.block.canonStartAttract, getScreen (), position, this);
                break;
        }

        // Every state change refreshes arrows and the trail, which shows only while Empty.
        if (m_level != null)
        {
            _updateArrowVisibility();
            _updateCircleTrailFeedback();
        }
    }

    protected void _shakeTween()
    {
        // Scale is reset to one before ScaleFrom so each shake eases back to unit scale instead of
        // to a scale left mid-tween.
        VisualBase.localScale = Vector3.one;
        iTween.ScaleFrom(VisualBase.gameObject, iTween.Hash("scale", m_shakeScale, "easetype", m_shakeEaseType, "time", m_shakeSpeed));
    }

    public override bool useArchive
    {
        get
        {
            // Static cannons never change, so they have no rewind frames.
            return (!AlwaysStatic);
        }
    }

    public override Type archiveType
    {
        get
        {
            return typeof(FrameArchive);
        }
    }

    public override int sizeOf
    {
        get
        {
            return FrameArchive.sizeOf;
        }
    }

    /// <summary>
    /// One rewind frame holds the inside actor, the state and the facing.
    /// </summary>
    public override object Save()
    {
        return new FrameArchive
        {
            m_actorInside       = m_actorInside,
            m_canonState        = m_canonState,
            m_orientationTarget = m_orientationTarget
        };
    }

    public override void Load(object _frame)
    {
        FrameArchive archive = (FrameArchive)_frame;

		// Forced and instant, so even a one-direction cannon snaps to the stored facing with no
		// tween callback.
		_setOrientation(archive.m_orientationTarget, false, true, true);

        ActorBase prevActorInside = m_actorInside;

        // Restore data
        m_actorInside       = archive.m_actorInside;
        // Also assigned directly, since _setOrientation ignores Unknown and that value must still
        // be restored.
        m_orientationTarget = archive.m_orientationTarget;
        
        // Forced so the state's enter effects replay even when the state did not change.
        _goToStateForced(archive.m_canonState);
        
        // Ensure state reset
        if (m_canonState == eCanonState.Empty)
        {
            m_animationPlayer.Play(m_animationPlayer.nodeUnloaded, false, null, false, AnimationPlayerBase.AnimSense.Default);
        }

        // Marks the rotation as finished so the trail refresh below is not treated as pending.
        m_orientationInput    = m_orientationTarget;

        _updateCircleTrailFeedback();

        // An actor that reappears inside after rewinding is hidden again and put back in the
        // attracted state; an actor that disappears is left to its own rewind.
        if (prevActorInside == null && m_actorInside != null)
        {
            _handleEnter(m_actorInside, true);
        }
    }

    public class FrameArchive
    {
        public ActorBase    m_actorInside;
        public eCanonState  m_canonState;
        public eDirection   m_orientationTarget;

        public static int sizeOf
        {
            get
            {
                // Matches the archive fields: one reference, then the two enum values counted as
                // int size each.
                return IntPtr.Size + sizeof(int) + sizeof(int);
            }
        }
    }
}
