/*
 * Runs one player character's movement and inventory actions as a state machine over
 * MovesHandlerState. Each Update reads the pointer cell, calls the handler for the current state,
 * then animates the path tiles. Touch drawing builds a path from pooled move tiles, using a
 * straight walk plus a grid path finder. Releasing the touch turns that path into a queue of
 * iTween moves, which report back through named callbacks on the owner's GameObject. BreakMove,
 * OnHandlingImpulse, DirectAttrack, Teleport and animation events push the machine into cannon,
 * electrocution or reject states; _goToState runs leave and enter hooks that start and stop
 * feedback loops, freeze time and toggle the grab handler. LevelLoaded must run before Update can
 * use the path lists, tile pool and path finder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////////
public class BtmMovesHandler : BtmInputListener
{
    /// <summary>
    /// Actor IDs compared against ActorBase.ID. Path steps onto a door or fence cell become regular
    /// move tiles instead of enter tiles. A slime in a path break replaces the element that
    /// BreakMove reacts to.
    /// </summary>
    private const int FenceID = 44;
    private const int DoorItemID = 13;
    private const int SlimeID = 17;
    private const int SlimeMamaID = 61;
    /// <summary>
    /// Serves two roles: the hold time before a classic aim direction falls back to Center, and the
    /// smallest shield scale reached at the end of a cannon attraction.
    /// </summary>
    private const float classicCancelDelay = 0.2f;

    /// <summary>
    /// Shared by every handler instance and loaded from the decoration palette the first time any
    /// pool is filled.
    /// </summary>
    private static GameObject ModelMoveTile;
    /// <summary>
    /// Hidden tiles waiting to be used. Tiles move between this pool and m_movePath.
    /// _getMoveTileAtGlobal hands out the tile at index 0 without removing it; only
    /// _addMoveTileToMovePath takes it out of the pool.
    /// </summary>
    private List<BtmMoveTile> m_tileMovePool;
    /// <summary>
    /// Straight move segments. The head is the segment being tweened and is removed only when its
    /// tween completes.
    /// </summary>
    private readonly Queue<TweenInfo> m_tweenInfos = new Queue<TweenInfo>(10);
    private int m_tileGridWidth;
    private int m_tileGridHeight;

    /// <summary>
    /// Ordered tiles from the first step after the owner's cell to the destination; the last entry
    /// is drawn as the silhouette.
    /// </summary>
    private List<BtmMoveTile> m_movePath;
    /// <summary>
    /// Most recent nonzero horizontal step of the path, or the owner's facing as ±1 when no such
    /// step exists. Passed to each tile so that vertical steps keep a horizontal orientation.
    /// </summary>
    private int m_lastDxNotNeg;
    /// <summary>
    /// Tiles already walked over during the current move, the origin cell first. BreakMove reads
    /// its last two entries to step the owner back.
    /// </summary>
    private List<BtmMoveTile> m_consumedMovePath;
    private readonly Psychobot m_owner;
    private readonly BtmGrabHandler m_grabHandler;
    /// <summary>
    /// Start point of the current cannon flight segment; _canonReject lerps from here to
    /// m_canonTargetPos.
    /// </summary>
    private Vector2 m_lastOwnerPos;

    private Transform m_root;

    public BtmMovesHandler(Psychobot _owner)
    {
        m_owner = _owner;

        _build();

        m_grabHandler = new BtmGrabHandler(_owner, Root);

        BtmInputManager.onControlSchemeChange += onControlSchemeChanged;
    }

    public BtmGrabHandler GrabHandler { get { return m_grabHandler; } }

    private BtmCellID m_ownerGlobalCellID { get { return m_owner.GlobalCellID; } }
    private PsychobotAnimationPlayer anim { get { return m_owner.AnimationPlayer; } }
    private PsychobotAnimationBridge animationBridge { get { return m_owner.animationBridge; } }

    /// <summary>
    /// m_oldState is the state just left and is read by the transition rules and enter hooks.
    /// m_timeInState restarts at zero on every transition.
    /// </summary>
    MovesHandlerState m_state;
    MovesHandlerState m_oldState;
    float m_timeInState = 0f;

    bool m_snoozeLaunched;
    iTween m_moveTween = null;

    /// <summary>
    /// m_position is the pointer in world space and m_cellID is its cell. m_lastCellID holds the
    /// cell from the previous _computeIDs call, so a change between frames can be detected.
    /// m_helperID is a scratch target cell beside the owner.
    /// </summary>
    Vector2 m_position;
    BtmCellID m_lastCellID;
    BtmCellID m_cellID;
    BtmCellID m_helperID;
    IAttractor m_attractor;
    /// <summary>
    /// One countdown reused by several states: attraction time in CanonAttract, flight time per
    /// cell in CanonReject, and a reset to MoveConsumeTime when a path is consumed.
    /// </summary>
    float m_helperTimeLeft;
    BtmGridPathFinder m_pathFinder;
    /// <summary>
    /// Unit grid direction of the current cannon flight, with the cell and position one step ahead
    /// of the owner along it.
    /// </summary>
    Point2 m_canonDir;
    BtmCellID m_canonTargetLiCo;
    Vector2 m_canonTargetPos;
    /// <summary>
    /// Number of Electrocuting entries since the last Waiting entry; at two or more,
    /// PostElectrocuting reports the player as stuck.
    /// </summary>
    int m_electrocutingCounter;
    FeedbackManager.LoopInstance canonAudioLoop;
    /// <summary>
    /// Actor picked for the next inventory reject, or null to pop whatever the inventory gives.
    /// </summary>
    ActorBase m_specificActorOrNilToReject;
    /// <summary>
    /// Offset between the owner's transform and its logical position, refreshed each update;
    /// BreakMove uses its sign to tell which way the owner is moving.
    /// </summary>
    Vector3 m_moveDelta;
    FeedbackManager.LoopInstance m_arrowFeedback;
    FeedbackManager.LoopInstance m_snoozeHandle;
    FeedbackManager.LoopInstance consumePathAudioLoop;
    AudioManager.AudioNodesHandler consumePathAudioNode;
    FeedbackManager.LoopInstance suckBlockFeedbackH;
    FeedbackManager.LoopInstance prepareMoveFeedbackH;
    /// <summary>
    /// Total and travelled path length in world units, plus the last sampled transform position.
    /// These drive the move counter and the pitch of the move sound while a path is consumed.
    /// </summary>
    float pathLen;
    float pathLenConsumed;
    Vector3 pathLastOwnerPos;
    /// <summary>
    /// Aim direction and its countdown for the classic control scheme, used while collecting or
    /// rejecting.
    /// </summary>
    ClassicDir classicDir;
    float classicTimer;
    /// <summary>
    /// Path tile count and state from the previous highlight pass, compared each frame to detect a
    /// new path or a state change.
    /// </summary>
    int lastMoveTileCount;
    MovesHandlerState lastMoveHandlerState;
    /// <summary>
    /// Wave parameters for the drawing highlight. The scale front advances and wraps over the tile
    /// count; the alpha front grows from 0 toward 1.
    /// </summary>
    float propagationScaleDistance;
    float propagationAlphaTime;

    private static BtmMain Main { get { return BtmMain.Instance; } }
    private static BtmCamera MainCamera { get { return BtmMain.Instance.MainCamera; } }
    private static Psychobot MainPlayer { get { return BtmMain.Instance.MainPlayer; } }
    private static BtmGameplayTable GameplayTable { get { return BtmMain.Instance.GameplayTable; } }
    private static RejectArrows RejectArrows { get { return BtmMain.Instance.TempRejectArrows; } }
    private static BtmLevel Level { get { return BtmMain.Instance.Level; } }

    /// <summary>
    /// Reset at the start of each Update and set whenever a grid message is propagated, so it is
    /// true only in frames where the owner reported a grid cell.
    /// </summary>
    public bool GridAlignedThisFrame { get; private set; }

    public Transform Root { get { return m_root; } }
    /// <summary>
    /// Z depth given to every pooled move tile.
    /// </summary>
    public float LayerDepth { get { return -40f; } }
    public MovesHandlerState State { get { return m_state; } }

    /// <summary>
    /// Same set of states as IsCanonStateRelated, but tested against the state that was last left
    /// rather than the current one.
    /// </summary>
    public bool WasCanonStateRelated
    {
        get
        {
            switch (m_oldState)
            {
                case MovesHandlerState.eMHS_CenteringCamera:
                case MovesHandlerState.eMHS_CanonReject:
                case MovesHandlerState.eMHS_CanonAttract:
                case MovesHandlerState.eMHS_CanonVoidReject:
                    return true;
            }
            return false;
        }
    }

    public bool IsCanonStateRelated
    {
        get
        {
            switch (State)
            {
                case MovesHandlerState.eMHS_CenteringCamera:
                case MovesHandlerState.eMHS_CanonReject:
                case MovesHandlerState.eMHS_CanonAttract:
                case MovesHandlerState.eMHS_CanonVoidReject:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Removes the control scheme subscription added in the constructor.
    /// </summary>
    ~BtmMovesHandler()
    {
        BtmInputManager.onControlSchemeChange -= onControlSchemeChanged;
    }

    /// <summary>
    /// Hooks animation events, including the reject event raised by the spit animation that
    /// WaitingAnimReject plays.
    /// </summary>
    public void Start()
    {
        animationBridge.onAnimationEvent += OnAnimationEvent;
    }

    /// <summary>
    /// Finishes a reject once the spit animation reaches its reject frame. m_helperID still holds
    /// the cell beside the owner set by _initiateRejecting. A blocker there is slid away only if
    /// its material allows it; otherwise the reject is cancelled and the inventory is told it is
    /// done. The item then leaves in the facing direction, horizontally only, and the handler
    /// returns to Waiting whether or not it succeeded.
    /// </summary>
    private void OnAnimationEvent(PsychobotAnimationEvent _event)
    {
        if (_event == PsychobotAnimationEvent.PsychobotAnimationEventReject)
        {
            ActorBase actor = _getPhysBlocAt(m_helperID.y, m_helperID.x);
            if (actor != null)
            {
                if (canRejectDirecltyNextToOwner(actor))
                {
                    actor.SlideDestroy(m_owner);
                }
                else
                {
                    _sayNo();
                    _goToState(MovesHandlerState.eMHS_Waiting);
                    m_owner.Inventory.RejectDone();
                    return;
                }
            }

            int dirX = m_owner.facingRight ? 1 : -1;
            if (_rejectFromInventory(dirX, 0, m_specificActorOrNilToReject))
            {
                m_owner.Inventory.RejectDone();
            }
            else
            {
                _sayNo();
            }

            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    /// <summary>
    /// Public entry to the state machine; it goes through the same transition rules and hooks as
    /// internal calls.
    /// </summary>
    public void GoToState(MovesHandlerState _state)
    {
        _goToState(_state);
    }

    /// <summary>
    /// One straight tween segment: the target position and how long it takes to reach it.
    /// </summary>
    public struct TweenInfo
    {
        public TweenInfo(float duration, Vector2 to)
        {
            this.duration = duration;
            this.to = to;
        }

        public float duration;
        public Vector2 to;
    }

    public void Show()
    {
        if (m_grabHandler != null)
        {
            m_grabHandler.Enabled = true;
        }

        anim.Play(anim.nodeIdle);
    }

    /// <summary>
    /// Hiding drops any drawn path back into the pool and disables grabbing; Show turns grabbing
    /// back on and plays idle.
    /// </summary>
    public void Hide()
    {
        _clearPath();

        if (m_grabHandler != null)
        {
            m_grabHandler.Enabled = false;
        }
    }

    /// <summary>
    /// Interrupts a move. Returns false when ignored: while electrocuting, during cannon attract or
    /// reject, or when the source is a door the owner is moving away from. A zero direction means
    /// the break came from path consumption. The owner is put back on the last consumed tile and
    /// the actor reacts. A nonzero direction with an actor pulls the owner one unit back from the
    /// actor, if that cell's physics layer is empty. Without an actor, the owner is put back on the
    /// second-to-last consumed tile. Beam and fire elements lead to Electrocuting; anything else
    /// leads to Waiting.
    /// </summary>
    public bool BreakMove(int _fromDirx, int _fromDiry, ActorBase _fromActorOrNil, eElement _element, bool _doShake = true, bool _doAnimation = true)
    {
        if (m_state == MovesHandlerState.eMHS_Electrocuting)
        {
            return false;
        }

        if (m_state == MovesHandlerState.eMHS_CanonAttract || m_state == MovesHandlerState.eMHS_CanonReject)
        {
            return false;
        }

        // An actor no longer attached to a level is treated as no actor at all.
        if (_fromActorOrNil != null && _fromActorOrNil.Level == null)
        {
            _fromActorOrNil = null;
        }

        // deltax and deltay point from the door to the owner. If m_moveDelta has the same sign on
        // a moving axis, the break is ignored. Example: owner at column 5, door at column 4 gives
        // deltax = 1; with m_moveDelta.x positive the product is positive and nothing happens.
        if (_fromActorOrNil != null && _fromActorOrNil.ID == DoorItemID)
        {
            int deltax = m_owner.GlobalCoID - _fromActorOrNil.GlobalCoID;
            int deltay = m_owner.GlobalLiID - _fromActorOrNil.GlobalLiID;

            if ((m_moveDelta.x != 0f) && (m_moveDelta.x * deltax > 0f) || (m_moveDelta.y != 0f) && (m_moveDelta.y * deltay > 0f))
            {
                return false;
            }
        }

        // Both directions zero marks an actor break. Otherwise, when an actor is given, the
        // directions are turned into magnitudes before being used as offset multipliers.
        bool bActorBreak = (_fromDirx == 0 && _fromDiry == 0);
        if (!bActorBreak && _fromActorOrNil != null)
        {
            // since it is used as offset with signal
            if (_fromDirx < 0)
            {
                _fromDirx *= -1;
            }

            if (_fromDiry < 0)
            {
                _fromDiry *= -1;
            }

            // Sign of the owner's motion on each axis, or 0 when it is not moving on that axis;
            // squaring avoids a separate zero test.
            float dirX = m_owner.MoveDx * m_owner.MoveDx > 0f ? Mathf.Sign(m_owner.MoveDx) : 0f;
            float dirY = m_owner.MoveDy * m_owner.MoveDy > 0f ? Mathf.Sign(m_owner.MoveDy) : 0f;

            // A vertical break offsets x and a horizontal break offsets y, each against the motion
            // on that axis. Example: fromDirx 0, fromDiry -1 (now 1), moving right: posx = actor.x
            // - 1 and posy stays the owner's y.
            float posx = _fromDiry != 0 ? _fromActorOrNil.x - dirX * _fromDiry * 1f : m_owner.x;
            float posy = _fromDirx != 0 ? _fromActorOrNil.y - dirY * _fromDirx * 1f : m_owner.y;

            int li, co;
            BtmGridUtil.GetCellID(posx, posy, out li, out co);
            ActorBase helper = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, li, co);
            if (helper == null)
            {
                m_owner.x = posx;
                m_owner.y = posy;
            }
        }
        else
        {
            // Without an actor, stepping back needs at least two consumed tiles; the origin cell
            // alone gives nowhere to go back to.
            if (!bActorBreak && m_consumedMovePath.Count > 1)
            {
                BtmMoveTile tileHelper = m_consumedMovePath[m_consumedMovePath.Count - 2];
                m_owner.x = tileHelper.x;
                m_owner.y = tileHelper.y;
            }
            else if (bActorBreak && m_consumedMovePath.Count > 0)
            {
                BtmMoveTile tileHelper = m_consumedMovePath[m_consumedMovePath.Count - 1];
                m_owner.x = tileHelper.x;
                m_owner.y = tileHelper.y;
                if (_fromActorOrNil != null)
                {
                    _fromActorOrNil.BreakMoveReaction(m_owner, tileHelper.TileDirOutX, tileHelper.TileDirOutY);
                }
            }
        }

        if (_fromActorOrNil != null)
        {
            // A slime's own element overrides the element passed in, so an electric slime can
            // electrocute.
            if (_fromActorOrNil.ID == SlimeID || _fromActorOrNil.ID == SlimeMamaID)
            {
                Slime l_slime = (Slime)_fromActorOrNil;
                _element = l_slime.SlimeElement;
            }
        }

        // Beam and fire contacts play the electrocution animation, with idle queued behind it. The
        // Electrocuting state leaves once that animation stops playing.
        if (_element == eElement.LaserBeam || _element == eElement.HighVoltageBeam || _element == eElement.Fire)
        {
            anim.Play(anim.nodeElec);
            anim.PlayQueued(anim.nodeIdle);

            if (_element == eElement.HighVoltageBeam)
            {
                Manager.feedback.play(FeedbackBank.psy.electrified, m_owner.getScreen(), m_owner.position, m_owner);
            }
            else if (_element == eElement.LaserBeam)
            {
                Manager.feedback.play(FeedbackBank.psy.laserTouch, m_owner.getScreen(), m_owner.position, m_owner);
            }
            else if (_element == eElement.Fire)
            {
                Manager.feedback.play(FeedbackBank.psy.laserTouch, m_owner.getScreen(), m_owner.position, m_owner);
            }

            Level.NotifyPsychobotShockObservers(m_owner);

            // Entering Electrocuting clears the path, disables grabbing and increments
            // m_electrocutingCounter.
            _goToState(MovesHandlerState.eMHS_Electrocuting);
            if (_doShake)
            {
                Manager.feedback.play(FeedbackBank.psy.breakPathByBeam, m_owner.getScreen(), m_owner.position, m_owner);
            }
        }
        else
        {
            // Soft break: the current animation node stops and Waiting takes over. The
            // question-mark reaction and door or slime sounds play only when _doAnimation is set.
            anim.StopLastUberNode();
            _goToState(MovesHandlerState.eMHS_Waiting);
            if (_doAnimation)
            {
                _sayInterrogation();
                if (_fromActorOrNil != null)
                {
                    if (_fromActorOrNil.ID == SlimeID || _fromActorOrNil.ID == SlimeMamaID)
                    {
                        Manager.feedback.play(FeedbackBank.psy.breakPathSlime, m_owner.getScreen(), m_owner.position, m_owner);
                    }
                    else if (_fromActorOrNil.ID == DoorItemID)
                    {
                        Manager.feedback.play(FeedbackBank.psy.breakPathDoor, m_owner.getScreen(), m_owner.position, m_owner);
                    }
                }
            }

            if (_doShake)
            {
                Manager.feedback.play(FeedbackBank.psy.breakPathSoftShake, m_owner.getScreen(), m_owner.position, m_owner);
            }
        }

        return true;
    }

    /// <summary>
    /// Debug helper for the main player only: recentres the camera on the screen holding the owner
    /// and reports the owner's cell as freshly reached.
    /// </summary>
    public void OnDebugRepositionnate()
    {
        if (MainPlayer == m_owner)
        {
            BtmLevelScreen curScreen = Level.GetScreenAtSafe(m_owner.x, m_owner.y);
            if (curScreen != null)
            {
                MainCamera.CenterOnScreen(curScreen);
            }

            propagateCustomMessage();
        }
    }

    /// <summary>
    /// Reports a grid cell to the physics layer, using the given actor's cell or the owner's cell
    /// when no actor is given.
    /// </summary>
    private void propagateCustomMessage(ActorBase _actor = null)
    {
        if (_actor != null)
        {
            propagateCustomMessage(_actor.GlobalLiID, _actor.GlobalCoID);
        }
        else
        {
            propagateCustomMessage(m_owner.GlobalLiID, m_owner.GlobalCoID);
        }
    }

    /// <summary>
    /// Besides propagating the message, marks this frame as grid aligned and tells the level the
    /// player reached this cell.
    /// </summary>
    private void propagateCustomMessage(int _li, int _co)
    {
        m_owner.PropagateCustomMessage(BtmLayer.eBtmLayerType.BLT_Physics, _li, _co);

        GridAlignedThisFrame = true;
        Level.NotifyPlayerGridAlign(m_owner, _li, _co);
    }

    public bool Idle()
    {
        return (m_state == MovesHandlerState.eMHS_Waiting);
    }

    public void OnEditModeChanged()
    {
    }

    /// <summary>
    /// Per-frame entry. Work stops while rewind is undoing and while the owner is unregistered. A
    /// Waiting owner outside the current screen only checks debug clicks. Pointer cells are
    /// computed before the state update because drawing, debug and aiming all read m_cellID and
    /// m_lastCellID. The highlight pass runs last so it sees any path changed this frame.
    /// </summary>
    public void Update()
    {
        if (BtmRewind.instance.isUndoingUntilLastKeyframe)
        {
            // Avoid animation to die and produce error
            return;
        }

        if (!m_owner.Registered)
        {
            return;
        }

        GridAlignedThisFrame = false;

        // Counts down the cooldown that Teleport sets, one frame per update.
        if (m_teleportCoolDownFrame > 0)
        {
            m_teleportCoolDownFrame--;
        }

        if (State == MovesHandlerState.eMHS_Waiting && !Level.CurrentScreen.Contains(m_owner.x, m_owner.y))
        {
            _checkDebugClick();
            return;
        }

        _computeIDs();

        _updateDependingState();

        _updatePathHilight();
    }

    /// <summary>
    /// Only two transitions are refused. WaitingAnimReject may only go to Waiting. Waiting may not
    /// go back to Rejecting until PsyRejectCooldownTime has passed, when the state before Waiting
    /// was reject related. Example: after a reject finishes, a new reject request inside the
    /// cooldown is dropped and the state stays Waiting.
    /// </summary>
    private bool _transitionExists(MovesHandlerState _fromState, MovesHandlerState _toState)
    {
        switch (_fromState)
        {
            case MovesHandlerState.eMHS_WaitingAnimReject:
                if (_toState != MovesHandlerState.eMHS_Waiting)
                {
                    return false;
                }
                break;
            case MovesHandlerState.eMHS_Waiting:
                if (_toState == MovesHandlerState.eMHS_Rejecting && isRejectRelatedState(m_oldState) && 
                        m_timeInState < GameplayTable.PsyRejectCooldownTime)
                {
                    return false;
                }
                break;
        }

        return true;
    }

    private bool isRejectRelatedState(MovesHandlerState _state)
    {
        switch (_state)
        {
            case MovesHandlerState.eMHS_Rejecting:
            case MovesHandlerState.eMHS_WaitingAnimReject:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same-state requests are ignored. The order is: record the old state, set the new one, run
    /// leave, then enter, then the just-changed hook. Because m_state is already updated, an enter
    /// hook may call _goToState again, as Rejecting does with an empty inventory. The outer
    /// just-changed hook still runs afterwards with the original pair.
    /// </summary>
    private void _goToState(MovesHandlerState _state)
    {
        if (m_state != _state)
        {
            if (!_transitionExists(m_state, _state))
            {
                return;
            }

            m_oldState = m_state;
            m_state = _state;

            _onLeaveState(m_oldState);
            _onEnterState(m_oldState, _state);
            _onStateJustChanged(m_oldState, _state);
        }
    }

    /// <summary>
    /// When a moving state ends in Waiting, the owner is registered as grid aligned in the same
    /// frame.
    /// </summary>
    private void _onStateJustChanged(MovesHandlerState _previousState, MovesHandlerState _nextState)
    {
        if (_nextState == MovesHandlerState.eMHS_Waiting && _isMovingState(_previousState))
        {
            Level.AddActorGridAlignedThisFrame(m_owner, 0, 0);
        }
    }

    /// <summary>
    /// Moving states keep updating even when input listening or input focus is not granted.
    /// </summary>
    private bool _isMovingState(MovesHandlerState _state)
    {
        switch (_state)
        {
            case MovesHandlerState.eMHS_ConsumePath:
            case MovesHandlerState.eMHS_CanonReject:
            case MovesHandlerState.eMHS_CanonAttract:
            case MovesHandlerState.eMHS_CanonVoidReject:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Cleanup for the state being left; the time counter restarts here and again on entry.
    /// </summary>
    private void _onLeaveState(MovesHandlerState _state)
    {
        m_timeInState = 0f;

        switch (_state)
        {
            case MovesHandlerState.eMHS_WaitingInVoid:
                Main.PlayerManager.RemoveToStuckPlayer(m_owner);
                break;
            case MovesHandlerState.eMHS_DrawingFromPlayer:
                if (prepareMoveFeedbackH != null)
                {
                    Manager.feedback.stop(ref prepareMoveFeedbackH);
                }
                break;
            case MovesHandlerState.eMHS_WaitingForEntrance:
                m_owner.SetVisibleScale();
                break;
            case MovesHandlerState.eMHS_CanonAttract:
                BtmMain.Instance.RejectCanonShieldManager.StopAttractionShield(m_owner, false);
                break;
            case MovesHandlerState.eMHS_CollectingClassic:
                RejectArrows.Hide(true, true);
                _updateArrowTrailFeedback(true);
                _onLeaveCollecting();
                break;
            case MovesHandlerState.eMHS_Rejecting:
                RejectArrows.Hide(true, true);
                _updateArrowTrailFeedback(true);
                _onLeaveRejecting();
                break;
            case MovesHandlerState.eMHS_CanonReject:
                // The block one cell ahead along the flight direction receives a shield impulse.
                // The owner is reported grid aligned and the flight sound loop stops.
                BtmBlockBase block = (BtmBlockBase)(Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_owner.GlobalLiID + m_canonDir.y, m_owner.GlobalCoID + m_canonDir.x));
                if (block != null)
                {
                    m_owner.Shield.Impulse(block);
                }
                Level.AddActorGridAlignedThisFrame(m_owner, 0, 0);
                Manager.feedback.play(FeedbackBank.psy.choked, m_owner.getScreen(), m_owner.position, m_owner);
                if (canonAudioLoop != null)
                {
                    Manager.feedback.stop(ref canonAudioLoop);
                }
                break;
            case MovesHandlerState.eMHS_ConsumePath:
                leaveConsumePath();
                break;
            case MovesHandlerState.eMHS_Collecting:
                if (suckBlockFeedbackH != null)
                {
                    Manager.feedback.stop(ref suckBlockFeedbackH);
                }
                m_grabHandler.ReinitState();
                break;
        }
    }

    /// <summary>
    /// Stops any snooze first. The cannon shield starts when entering CanonReject and stops when
    /// leaving it; switching to or from CanonVoidReject keeps the running shield. West is mapped to
    /// East, so both horizontal flights start the shield with the same direction.
    /// </summary>
    private void _onEnterState(MovesHandlerState _oldState, MovesHandlerState _state)
    {
        _stopSnooze();

        m_timeInState = 0f;

        if (_state == MovesHandlerState.eMHS_CanonReject)
        {
            if (_oldState != MovesHandlerState.eMHS_CanonVoidReject)
            {
                eDirection dir = (eDirection)(ActorBase.DirIdFromDirxDiry(m_canonDir.x, m_canonDir.y));

                if (dir == eDirection.West || dir == eDirection.East)
                {
                    dir = eDirection.East;
                }

                Main.RejectCanonShieldManager.StartCanonShield(m_owner, dir);
            }
        }
        else if (_oldState == MovesHandlerState.eMHS_CanonReject)
        {
            if (_state != MovesHandlerState.eMHS_CanonVoidReject)
            {
                Main.RejectCanonShieldManager.StopShield(m_owner);
            }
        }

        switch (_state)
        {
            case MovesHandlerState.eMHS_WaitingInVoid:
                Main.PlayerManager.AddToStuckPlayer(m_owner);
                break;
            case MovesHandlerState.eMHS_WaitingAnimReject:
                m_owner.Inventory.PrepareReject();
                anim.Play(anim.nodeSpit, true);
                break;
            case MovesHandlerState.eMHS_WaitingForEntrance:
                m_owner.SetHiddenScale();
                break;
            case MovesHandlerState.eMHS_Entrance:
                _triggerEntrance();
                break;
            // Classic collecting needs a highlighted actor. Without one, the handler says no with
            // the empty-blow sound and falls straight back to Waiting inside this hook.
            case MovesHandlerState.eMHS_CollectingClassic:
                {
                    if (m_grabHandler.HasHilightedActor())
                    {
                        _onEnterCollecting();

                        RejectArrows.ShowBaseArrows(m_owner, RejectArrows.Direction.Left | RejectArrows.Direction.Right, 1f, true, true);
                    }
                    else
                    {
                        _sayNo(FeedbackBank.psy.blowEmpty);
                        _goToState(MovesHandlerState.eMHS_Waiting);
                    }
                }
                break;
            // Rejecting needs an item in the inventory; otherwise the handler says no and returns
            // to Waiting immediately.
            case MovesHandlerState.eMHS_Rejecting:
                {
                    if (m_owner.Inventory.HasItem())
                    {
                        _onEnterRejecting();

                        RejectArrows.ShowBaseArrows(m_owner, RejectArrows.Direction.Left | RejectArrows.Direction.Right, 1f, true, false);
                    }
                    else
                    {
                        _sayNo(FeedbackBank.psy.blowEmpty);
                        _goToState(MovesHandlerState.eMHS_Waiting);
                    }
                }
                break;
            // Registers the owner and starts the attraction countdown; _canonAttract pulls the
            // owner toward the attractor's anchor until it runs out.
            case MovesHandlerState.eMHS_CanonAttract:
                {
                    m_owner.Register();

                    m_helperTimeLeft = GameplayTable.BlockTimeAttrackMouth;

                    Main.RejectCanonShieldManager.StartAttractionShield(0.1f, m_owner, (ActorBase)m_attractor);
                }
                break;
            case MovesHandlerState.eMHS_CanonAttracted:
                m_owner.Unregister();
                break;
            case MovesHandlerState.eMHS_Waiting:
                m_electrocutingCounter = 0;
                _onWaitingEnterState();
                break;
            case MovesHandlerState.eMHS_Electrocuting:
                _onWaitingEnterState();
                m_grabHandler.Enabled = false;
                m_electrocutingCounter++;
                break;
            // Two or more electrocutions in a row mark the player as stuck. The PostElectrocuting
            // update clears the counter and the stuck mark on its next run.
            case MovesHandlerState.eMHS_PostElectrocuting:
                if (m_electrocutingCounter >= 2)
                {
                    Main.PlayerManager.AddToStuckPlayer(m_owner);
                }

                break;
            // If the first cell of the flight has no room, the flight is cancelled: back to
            // Waiting and a contact begin message from the owner's cell. Otherwise the owner is
            // registered so it can collide while flying.
            case MovesHandlerState.eMHS_CanonReject:
                {
                    if (!_checkCanonRoom())
                    {
                        _goToState(MovesHandlerState.eMHS_Waiting);
                        m_owner.PropagateContactBeginMessage(BtmLayer.eBtmLayerType.BLT_Physics);
                    }
                    else
                    {
                        m_owner.Register();
                    }
                }
                break;
            // Freezes game time while the path is drawn and computes the path once right away,
            // without waiting for the pointer to change cell.
            case MovesHandlerState.eMHS_DrawingFromPlayer:
                {
                    BtmTime.TimeFrozen = true;
                    _checkDrawingFromPlayer(true);
                    if (prepareMoveFeedbackH == null)
                    {
                        prepareMoveFeedbackH = Manager.feedback.play(FeedbackBank.psy.prepareMoveLoop, m_owner.getScreen(), m_owner.position, m_owner);
                    }
                }
                break;
            case MovesHandlerState.eMHS_ConsumePath:
                enterConsumePath();
                break;
            // A grab counts as a move and marks a rewind keyframe, with the facing patched into
            // that frame.
            case MovesHandlerState.eMHS_Collecting:
                {
                    markLastFrameAsKeyFrame(true);
                    Level.IncreaseMoveCount(1);

                    if (suckBlockFeedbackH == null)
                    {
                        suckBlockFeedbackH = Manager.feedback.play(FeedbackBank.psy.suckBlock, m_owner.getScreen(), m_owner.position, m_owner);
                    }
                }
                break;
            case MovesHandlerState.eMHS_PortalExitGrab:
                anim.StopLastUberNode();
                anim.Play(anim.nodePortalExit);
                break;
        }
    }

    /// <summary>
    /// With _bPatchFrame, the owner's current facing is written into the last recorded frame before
    /// it becomes a keyframe.
    /// </summary>
    private void markLastFrameAsKeyFrame(bool _bPatchFrame = false)
    {
        if (_bPatchFrame)
        {
            m_owner.PatchLastFrameFacing();
        }

        BtmRewind.instance.MarkLastFrameAsKeyFrame();
    }

    /// <summary>
    /// States in which the owner does not leave its cell; returning to Waiting from one of them
    /// does not re-propagate the owner's cell.
    /// </summary>
    private bool isImmobileState(MovesHandlerState _state)
    {
        switch (_state)
        {
            case MovesHandlerState.eMHS_Waiting:
            case MovesHandlerState.eMHS_WaitingEnterHandleEnd:
            case MovesHandlerState.eMHS_DrawingFromPlayer:
            case MovesHandlerState.eMHS_Rejecting:
            case MovesHandlerState.eMHS_Collecting:
            case MovesHandlerState.eMHS_CollectingClassic:
            case MovesHandlerState.eMHS_WaitingAnimReject:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Shared entry work for Waiting and Electrocuting. It clears the path, unfreezes time,
    /// re-enables grabbing, plays idle and syncs the transform. It reports the cell only after a
    /// state that may have moved the owner, then checks for an enterable block under the owner.
    /// </summary>
    private void _onWaitingEnterState()
    {
        _clearPath();
        BtmTime.TimeFrozen = false;

        m_grabHandler.Enabled = true;
        anim.Play(anim.nodeIdle);
        m_owner.ForceSyncTransform();

        if (!isImmobileState(m_oldState))
        {
            propagateCustomMessage();
        }

        _checkObjectOverlapping();
    }

    /// <summary>
    /// Applies only right after ConsumePath. A path that ends on a block the owner can enter from
    /// any direction (-1) triggers that block's enter handling.
    /// </summary>
    private void _checkObjectOverlapping()
    {
        if (m_oldState != MovesHandlerState.eMHS_ConsumePath)
        {
            return;
        }

        BtmBlockBase block = (BtmBlockBase)(Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_owner.GlobalLiID, m_owner.GlobalCoID));
        if (block && block.IsActorCanEnter(m_owner, -1))
        {
            _handleEnter(block);
        }
    }

    /// <summary>
    /// Compresses the path into straight segments. A segment ends at each tile where the step
    /// direction changes, and each segment's duration grows with the number of cells it covers.
    /// Example: owner at (0,0), path (1,0),(2,0),(2,1). Steps 0→1 keep the direction, so sameDirCpt
    /// = 1. The turn at (2,0) queues _moveDuration(1), then the final tile (2,1) is queued with
    /// _moveDuration(0). An empty path goes straight back to Waiting.
    /// </summary>
    private void _initiateTweenMovesInfo()
    {
        if (m_movePath.Count > 0)
        {
            int sameDirCpt = 0;
            float baseCellTime = m_owner.MoveConsumeTime;

            float delay = 0f;
            float lastDuration = 0f;

            if (m_movePath.Count > 1)
            {
                // The first reference step runs from the owner's cell to the first tile, so a turn
                // right at the first tile is detected.
                int oldStepDeltaCoId = m_movePath[0].GlobalCoID - m_owner.GlobalCoID;
                int oldStepDeltaLiId = m_movePath[0].GlobalLiID - m_owner.GlobalLiID;

                for (int i = 0; i < m_movePath.Count - 1; ++i)
                {
                    int stepDeltaCoId = m_movePath[i + 1].GlobalCoID - m_movePath[i].GlobalCoID;
                    int stepDeltaLiId = m_movePath[i + 1].GlobalLiID - m_movePath[i].GlobalLiID;

                    if ((stepDeltaCoId != oldStepDeltaCoId) || (stepDeltaLiId != oldStepDeltaLiId))
                    {
                        oldStepDeltaCoId = stepDeltaCoId;
                        oldStepDeltaLiId = stepDeltaLiId;

                        delay += lastDuration;

                        lastDuration = _moveDuration(sameDirCpt, baseCellTime);
                        _addTweenMoveTo(lastDuration, delay, m_movePath[i].x, m_movePath[i].y);

                        sameDirCpt = 0;
                    }
                    else
                    {
                        ++sameDirCpt;
                    }
                }
            }

            if (m_movePath.Count >= 1)
            {
                delay += lastDuration;
                lastDuration = _moveDuration(sameDirCpt, baseCellTime);
                _addTweenMoveTo(lastDuration, delay, m_movePath[m_movePath.Count - 1].x, m_movePath[m_movePath.Count - 1].y);
            }
        }
        else
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    /// <summary>
    /// Only the target and duration are kept; segments are played back to back as each one
    /// completes.
    /// </summary>
    private void _addTweenMoveTo(float duration, float delay, float x, float y)
    {
        m_tweenInfos.Enqueue(new TweenInfo(duration, new Vector2(x, y)));
    }

    public void PauseCurrentMove()
    {
        _enableTweenMove(false);
    }

    public void UnPauseCurrentMove()
    {
        _enableTweenMove(true);
    }

    /// <summary>
    /// Pauses or resumes by toggling the active tween component, if one is running.
    /// </summary>
    private void _enableTweenMove(bool _bEnable)
    {
        if (m_moveTween != null)
        {
            m_moveTween.enabled = _bEnable;
        }
    }

    /// <summary>
    /// Peeks rather than dequeues, so the segment stays at the head until OnTweenSingleMoveDone
    /// removes it. The tween calls OnTweenMoveStart and OnTweenSingleMoveDone by name on the
    /// owner's GameObject. With the queue empty, the whole move is finished.
    /// </summary>
    private void _launchTweenMove()
    {
        if (m_tweenInfos.Count > 0)
        {
            var fromTo = m_tweenInfos.Peek();
            GameObject go = m_owner.gameObject;
            Hashtable args = new Hashtable();
            args.Add("time", fromTo.duration);
            args.Add("easetype", iTween.EaseType.easeInOutSine);
            args.Add("x", fromTo.to.x);
            args.Add("y", fromTo.to.y);
            args.Add("oncompletetarget", m_owner.gameObject);
            args.Add("oncomplete", "OnTweenSingleMoveDone");

            args.Add("onstart", "OnTweenMoveStart");
            iTween.MoveTo(go, args);

            // Kept so _clearPath can destroy the running tween and Pause/UnPause can reach it.
            m_moveTween = iTween.LastTweenLaunched;
        }
        else
        {
            OnTweenMovesDone();
        }
    }

    /// <summary>
    /// A segment lasts (cellCpt + 1) * timeToConsumeCell, scaled by decel. decel lerps from
    /// MoveCellDecelFactor at 0 extra cells to 1 at the threshold, and a threshold of 0 or less
    /// disables it. Example: threshold 4, factor 0.5, cellCpt 2 gives ratio 0.5 and decel 0.75, so
    /// 3 * t * 0.75 = 2.25t.
    /// </summary>
    private float _moveDuration(int cellCpt, float timeToConsumeCell)
    {
        float decel = 1f;
        if (m_owner.MoveCellDecelThreshold > 0 && cellCpt <= m_owner.MoveCellDecelThreshold)
        {
            float ratio = 1f * cellCpt / m_owner.MoveCellDecelThreshold;
            decel = Mathf.Lerp(m_owner.MoveCellDecelFactor, 1, ratio);
        }

        return (cellCpt + 1) * timeToConsumeCell * decel;
    }

    public void OnTweenMoveStart()
    {
        playAnimMoveStart();
    }

    /// <summary>
    /// Picks the walk animation from how the first tile was entered: horizontal entry plays the
    /// side move, otherwise up or down by the sign of the vertical entry.
    /// </summary>
    private void playAnimMoveStart()
    {
        if (m_movePath.Count > 0)
        {
            if (m_movePath[0].TileDirInX != 0)
            {
                anim.Play(anim.nodeMove);
            }
            else
            {
                anim.Play(m_movePath[0].TileDirInY > 0 ? anim.nodeMoveUp : anim.nodeMoveDown);
            }
        }
        else
        {
            anim.Play(anim.nodeMove);
        }
    }

    /// <summary>
    /// Drops the segment that just finished and starts the next one, or ends the move when none
    /// remain.
    /// </summary>
    public void OnTweenSingleMoveDone()
    {
        DebugExt.AssertError(m_tweenInfos.Count > 0, "No more tween positions");

        m_tweenInfos.Dequeue();
        _launchTweenMove();
    }

    /// <summary>
    /// Ends the move. If the final tile enters a block, that block's handling takes over; otherwise
    /// the handler returns to Waiting.
    /// </summary>
    public void OnTweenMovesDone()
    {        
        playAnimMoveStop();

        m_moveTween = null;
        m_tweenInfos.Clear();

        if (m_movePath.Count > 0)
        {
            BtmMoveTile lastTile = m_movePath[m_movePath.Count - 1];
            if (!_handleEnteringState(lastTile))
            {
                _goToState(MovesHandlerState.eMHS_Waiting);
            }
        }
        else
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    /// <summary>
    /// Stops the walk animation that matches how the last consumed tile was entered, letting it
    /// play out.
    /// </summary>
    private void playAnimMoveStop()
    {
        if (m_consumedMovePath.Count > 0)
       {
            BtmMoveTile l_lastConsumedTile = m_consumedMovePath[m_consumedMovePath.Count - 1];

            if (l_lastConsumedTile.TileDirInX != 0)
            {
                anim.Stop(anim.nodeMove, StopMode.PlayOut);
            }
            else
            {
                anim.Stop(l_lastConsumedTile.TileDirInY > 0 ? anim.nodeMoveUp : anim.nodeMoveDown, StopMode.PlayOut);
            }
        }
        else
        {
            anim.Stop(anim.nodeMove, StopMode.PlayOut);
        }
    }

    private void _build()
    {
        m_root = new GameObject("move_handler").transform;
    }

    /// <summary>
    /// Creates the pool lazily with room for a full padded screen. With _bAddOnlyIfEmpty, nothing
    /// is added when the pool already holds more than _num tiles. Example: _getMoveTileAtGlobal
    /// passes 1, so a pool of 0 or 1 tiles grows by one and a pool of 2 or more is left alone. New
    /// tiles are hidden, parented to m_root and placed at LayerDepth.
    /// </summary>
    private void _addMoveTileToPool(int _num, bool _bAddOnlyIfEmpty)
    {
        if (m_tileMovePool == null)
        {
            m_tileMovePool = new List<BtmMoveTile>(m_tileGridHeight * m_tileGridWidth);
        }

        if (ModelMoveTile == null)
        {
            ModelMoveTile = GameplayTable.m_decorationPalette.GetItem(5);
        }

        if (_bAddOnlyIfEmpty && m_tileMovePool.Count > _num)
        {
            return;
        }

        for (int i = 0; i < _num; ++i)
        {
            BtmMoveTile tile = ((GameObject)GameObject.Instantiate(ModelMoveTile)).GetComponent<BtmMoveTile>();
            tile.transform.parent = m_root;
            tile.Visible = false;
            tile.z = LayerDepth;

            m_tileMovePool.Add(tile);
        }
    }

    /// <summary>
    /// Must run before the handler is updated. Grid sizes get one extra cell on each side of the
    /// screen. The lists and path finder are created once and resized on later loads. m_state is
    /// set directly to Empty so no leave hook runs, and outside edit mode the handler then enters
    /// Waiting through the normal hooks.
    /// </summary>
    public void LevelLoaded()
    {
        m_tileGridWidth = Level.FullScreenW + 2;
        m_tileGridHeight = Level.FullScreenH + 2;

        _addMoveTileToPool(5, false);

        if (m_movePath == null)
        {
            m_movePath = new List<BtmMoveTile>(m_tileGridHeight * m_tileGridWidth);
        }

        if (m_consumedMovePath == null)
        {
            m_consumedMovePath = new List<BtmMoveTile>(m_tileGridHeight * m_tileGridWidth);
        }

        if (m_pathFinder == null)
        {
            m_pathFinder = new BtmGridPathFinder(Level.FullScreenH, Level.FullScreenW);
        }
        else
        {
            m_pathFinder.Resize(Level.FullScreenH, Level.FullScreenW);
        }

        m_state = MovesHandlerState.eMHS_Empty;

        if (Level.Mode != BtmLevel.LevelMode.Edit)
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
            anim.StopAll();
            anim.Play(anim.nodeIdle, true);
        }
    }

    /// <summary>
    /// Only Cloud and BigMama blocks may sit directly in front of the owner during a reject. Every
    /// other material, listed or not, reaches the shared false.
    /// </summary>
    private bool canRejectDirecltyNextToOwner(ActorBase blockInFront)
    {
        switch (blockInFront.Material)
        {
            case eMaterial.Cloud:
            case eMaterial.BigMama:
                return true;

            case eMaterial.Cannon:
            case eMaterial.Door:
            case eMaterial.Elevator:
                return false;

            case eMaterial.None:
            case eMaterial.Basic:
            case eMaterial.Magnet:
            case eMaterial.GravityWall:
            case eMaterial.Void:
            case eMaterial.Slider:
            case eMaterial.Mirror:
            case eMaterial.Volt:
            case eMaterial.Memory:
            case eMaterial.Water:
            case eMaterial.Key:
            case eMaterial.Pipe:
            case eMaterial.Gate:
            case eMaterial.Slime:
            case eMaterial.HighVoltage:
            case eMaterial.Ice:
            case eMaterial.Crate:
            case eMaterial.LaserBeam:
            case eMaterial.Fire:
            case eMaterial.CollectorChest:
            case eMaterial.CollectorChestSlot:
            case eMaterial.Snowball:
            case eMaterial.Spikes:
            case eMaterial.SlowMotionColumn:
            case eMaterial.SlowMotionSensor:
            case eMaterial.SwitchBlock:
            case eMaterial.Boss:
            case eMaterial.Altar:
            case eMaterial.Mailbox:
            case eMaterial.PortalExit:
            case eMaterial.TeleportBlock:
            case eMaterial.TeleportSwitchBlock:
            case eMaterial.VoidSlime:
            case eMaterial.VoidWater:
            case eMaterial.Physical:
            case eMaterial.Platform:
            case eMaterial.WatchDoor:
            case eMaterial.AntiSlime:
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Sets up a reject toward the cell beside the owner. It fails with an exclamation when the
    /// inventory is empty or that cell holds a block other than Cloud or BigMama. In edit mode,
    /// holding LeftShift and LeftControl drops the item straight onto an empty pointer cell and
    /// makes it a standing, registered block. Otherwise the handler waits for the spit animation,
    /// whose reject event calls OnAnimationEvent.
    /// </summary>
    private bool _initiateRejecting(int _dirx, int _diry, ActorBase _specificActorOrNil)
    {
        m_specificActorOrNilToReject = _specificActorOrNil;

        m_helperID = m_ownerGlobalCellID;
        m_helperID.x += _dirx;
        m_helperID.y += _diry;

        ActorBase actor = _getPhysBlocAt(m_helperID.y, m_helperID.x);
        if (!m_owner.Inventory.HasItem() || (actor != null && !canRejectDirecltyNextToOwner(actor)))
        {
            _sayNo(FeedbackBank.psy.exclamation);
            _goToState(MovesHandlerState.eMHS_Waiting);
            return false;
        }

        if (Level != null && Level.IsInEditMode() && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl))
        {
            BtmBlockBase other = (BtmBlockBase)(Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_cellID.y, m_cellID.x));
            if (other != null)
            {
                return false;
            }

            float posx, posy;
            BtmGridUtil.SnapToGrid(m_cellID.y, m_cellID.x, out posx, out posy);
            BtmBlockBase block = m_owner.Inventory.PopItem(posx, posy, true, true) as BtmBlockBase;
            if (block != null)
            {
                block.GoToState(BtmBlockBase.eBlockState.BS_Unkown);
                block.GoToState(BtmBlockBase.eBlockState.BS_Standing);
                block.Register();
                block.Visible = true;
            }
            return true;
        }

        _goToState(MovesHandlerState.eMHS_WaitingAnimReject);

        return true;
    }

    /// <summary>
    /// Pops an item at the snapped cell beside the owner, either the chosen actor or any item. A
    /// popped block is launched from the owner's eye position in the given direction. Returns false
    /// when the inventory gives nothing.
    /// </summary>
    private bool _rejectFromInventory(int _dirx, int _diry, ActorBase _specificActorOrNil)
    {
        m_helperID = m_ownerGlobalCellID;
        m_helperID.x += _dirx;
        m_helperID.y += _diry;

        float posx, posy;
        BtmGridUtil.SnapToGrid(ref m_helperID, out posx, out posy);
        ActorBase actor = _specificActorOrNil != null ? m_owner.Inventory.PopItem(posx, posy, true, _specificActorOrNil) : m_owner.Inventory.PopItem(posx, posy, true, true);
        if (actor != null)
        {
            BtmBlockBase block = actor as BtmBlockBase;
            if (block != null)
            {
                block.Reject(m_owner.EyeX, m_owner.EyeY, _dirx, _diry, false);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the handler to having no path. It empties the tween queue, destroys the running
    /// tween, and hides every path tile and puts it back in the pool. Consumed tiles are only
    /// forgotten, since _removePathMoveTile pooled them when they were walked over.
    /// </summary>
    private void _clearPath()
    {
        m_tweenInfos.Clear();

        if (m_moveTween != null)
        {
            GameObject.Destroy(m_moveTween);
            m_moveTween = null;
        }

        if (m_movePath.Count > 0)
        {
            foreach (BtmMoveTile tile in m_movePath)
            {
                tile.Visible = false;
                m_tileMovePool.Add(tile);
            }

            m_movePath.Clear();
        }

        if (m_consumedMovePath.Count > 0)
        {
            m_consumedMovePath.Clear();
        }
    }

    /// <summary>
    /// m_moveDelta is the transform's local position minus the logical position.
    /// </summary>
    private void _updateSyncTransform()
    {
        m_moveDelta = m_owner.transform.localPosition - m_owner.position;
    }

    /// <summary>
    /// Advances the time in state and refreshes m_moveDelta, then runs the current state.
    /// Non-moving states are skipped unless the input manager listens to this handler and the level
    /// grants this owner input focus; moving states carry on regardless.
    /// </summary>
    private void _updateDependingState()
    {
        m_timeInState += Time.deltaTime;

        _updateSyncTransform();

        bool isMoving = _isMovingState(m_state);

        if (!isMoving && !Manager.input.CanListen(this))
        {
            return;
        }

        if (!isMoving)
        {
            if (Level == null || !Level.InputFocusAllowed(m_owner))
            {
                return;
            }
        }

        switch (m_state)
        {
            case MovesHandlerState.eMHS_CanonAttract:
                _canonAttract();
                break;
            case MovesHandlerState.eMHS_Collecting:
                if (m_grabHandler.GrabUpdate())
                {
                    _goToState(MovesHandlerState.eMHS_Waiting);
                }
                break;
            case MovesHandlerState.eMHS_Electrocuting:
                if (!anim.IsPlaying(anim.nodeElec))
                {
                    _goToState(MovesHandlerState.eMHS_PostElectrocuting);
                }
                _checkDebugClick();
                break;
            case MovesHandlerState.eMHS_PostElectrocuting:
                {
                    m_electrocutingCounter = 0;
                    Main.PlayerManager.RemoveToStuckPlayer(m_owner);
                    _goToState(MovesHandlerState.eMHS_Waiting);
                }
                break;
            case MovesHandlerState.eMHS_CenteringCamera:
                _checkCameraTransitionning();
                break;
            case MovesHandlerState.eMHS_Waiting:
                {
                    _checkPlayerInput();
                    m_grabHandler.TryShow();
                    // m_timeInState restarts on every transition, so the snooze starts only after
                    // PsychobotSnoozeTime spent in Waiting without leaving it.
                    if (BtmGameplayTable.Current.PsychobotUseSnooze && m_timeInState > BtmGameplayTable.Current.PsychobotSnoozeTime)
                    {
                        _launchSnooze();
                    }
                }
                break;
            case MovesHandlerState.eMHS_CollectingClassic:
                _updateCollecting();
                break;
            case MovesHandlerState.eMHS_Rejecting:
                _updateRejecting();
                break;
            case MovesHandlerState.eMHS_DrawingFromPlayer:
                _checkDrawingFromPlayer(false);
                break;
            case MovesHandlerState.eMHS_ConsumePath:
                _consumePath();
                break;
            case MovesHandlerState.eMHS_CanonReject:
                _canonReject();
                break;
            case MovesHandlerState.eMHS_CanonVoidReject:
                _canonReject();
                break;
            case MovesHandlerState.eMHS_CanonAttracted:
                break;
            case MovesHandlerState.eMHS_WaitingForEntrance:
                if (m_timeInState > 1f) // Wait a liiitle more to let the camera shake and the element explode!
                {
                    _goToState(MovesHandlerState.eMHS_Entrance);
                }
                break;
        }
    }

    bool InitiateInventoryRejecting(int _dirx, int _diry, ActorBase _actor)
    {
        bool res = _initiateRejecting(_dirx, _diry, _actor);
        if (res)
        {
            // force the new movement to interpolate well from current facing
            markLastFrameAsKeyFrame(true);
        }
        return res;
    }

    /// <summary>
    /// Keeps the arrow-direction loop running exactly while some reject trail is visible; forcing
    /// stops it regardless.
    /// </summary>
    protected void _updateArrowTrailFeedback(bool _bForceStop = false)
    {
        if (!_bForceStop && Level.Main.TempRejectArrows.IsAnyTrailVisible())
        {
            if (m_arrowFeedback == null)
            {
                m_arrowFeedback = Manager.feedback.play(FeedbackBank.psy.rejectDirection, m_owner.getScreen(), m_owner.position, m_owner);
            }
        }
        else
        {
            if (m_arrowFeedback != null)
            {
                Manager.feedback.stop(ref m_arrowFeedback);
            }
        }
    }

    /// <summary>
    /// Plays the snooze animation and loop once; m_snoozeLaunched blocks repeats until _stopSnooze,
    /// which every state entry calls.
    /// </summary>
    private void _launchSnooze()
    {
        if (!m_snoozeLaunched)
        {
            anim.Play(anim.nodeSnooze);
            m_snoozeLaunched = true;
            if (m_snoozeHandle == null)
            {
                m_snoozeHandle = Manager.feedback.play(FeedbackBank.psy.snooze, m_owner.getScreen(), m_owner.position, m_owner);
            }
        }
    }

    private void _stopSnooze()
    {
        if (m_snoozeLaunched)
        {
            m_snoozeLaunched = false;
            if (m_snoozeHandle != null)
            {
                Manager.feedback.stop(ref m_snoozeHandle);
            }
        }
    }

    private void _checkCameraTransitionning()
    {
        if (MainCamera.Idle())
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    /// <summary>
    /// Runs on frozen time. ratio = time left / total time goes from 1 to 0, and each frame the
    /// owner covers (1 - ratio) of the remaining gap to the anchor. Example: ratio 0.75 moves the
    /// owner a quarter of the way. The shield scale shrinks from 1 toward classicCancelDelay and
    /// takes the sign of sx. At zero the owner goes to CanonAttracted, which unregisters it, before
    /// the attractor collects it.
    /// </summary>
    private void _canonAttract()
    {
        m_helperTimeLeft -= BtmTime.frozenDeltaTime;

        if (m_helperTimeLeft < 0f)
        {
            m_helperTimeLeft = 0f;
        }

        float attractionRatio = m_helperTimeLeft / GameplayTable.BlockTimeAttrackMouth;

        float anchorX = m_attractor.GetAnchorX(m_owner) - m_owner.x;
        float anchorY = m_attractor.GetAnchorY(m_owner) - m_owner.y;

        m_owner.x += anchorX * (1f - attractionRatio);
        m_owner.y += anchorY * (1f - attractionRatio);

        float sdirx = Mathf.Sign(m_owner.sx);
        float tShield = Mathf.Lerp(classicCancelDelay, 1f, attractionRatio);
        Level.Main.RejectCanonShieldManager.UpdateAttractionShield(m_owner, tShield * sdirx, tShield, anchorX, anchorY);

        if (m_helperTimeLeft <= 0f)
        {
            _goToState(MovesHandlerState.eMHS_CanonAttracted);

            m_attractor.Collect(m_owner, 0, 0);
        }
    }

    /// <summary>
    /// Waits while the camera moves. Slimes met on the way are crushed. Crossing into another
    /// screen recentres the camera and blocks input. An enterable actor on the target cell takes
    /// the owner in. Otherwise the owner lerps from m_lastOwnerPos toward the target.
    /// </summary>
    private void _canonReject()
    {
        if (!MainCamera.Idle())
        {
            return;
        }

        ActorBase actorBreackingPath = _checkBreakPath(true);
        if (actorBreackingPath)
        {
            if (actorBreackingPath.ID == SlimeID || actorBreackingPath.ID == SlimeMamaID)
            {
                Slime l_slime = (Slime)actorBreackingPath;
                l_slime.TriggerExternalCrush(m_owner);
            }
        }

        BtmLevelScreen newScreen = Level.GetScreenAtSafe(m_owner.x, m_owner.y);
        if (newScreen != null && newScreen != Level.CurrentScreen)
        {
            float x, y;
            newScreen.GetCenterPos(out x, out y);
            Level.DeclareInputBlocker(m_owner);
            MainCamera.CenterOnItemWithScreenTickness(m_owner.CamFollow, Level, x, y, m_owner.CamFollowSpeed);
        }

        m_helperTimeLeft -= Time.deltaTime;

        ActorBase actor = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_canonTargetLiCo.Y, m_canonTargetLiCo.X);
        if (actor != null && actor.EnterDirection() != eDirection.Unknown)
        {
            _handleEnter(actor);
        }
        else
        {
            // Mathf.Lerp clamps t to 0..1, so the owner holds at the start while more than half of
            // MoveConsumeTime remains, then slides in. Example: MoveConsumeTime 0.2 and 0.05 left
            // gives t = 0.5, halfway. Once the timer is negative, _checkCanonRoom restarts it and
            // aims one cell further, so the flight continues cell by cell.
            float lerpt = m_helperTimeLeft;
            if (lerpt < 0f)
            {
                lerpt = 0f;
            }
            lerpt /= (m_owner.MoveConsumeTime * 0.5f);
            m_owner.x = Mathf.Lerp(m_canonTargetPos.x, m_lastOwnerPos.x, lerpt);
            m_owner.y = Mathf.Lerp(m_canonTargetPos.y, m_lastOwnerPos.y, lerpt);

            if (m_helperTimeLeft < 0f)
            {
                _checkCanonRoom();
            }
        }
    }

    /// <summary>
    /// Aims the flight one cell beyond the current position, restarts its timer and records the
    /// start point. With bCheckVoidEntranceExit, it compares the target cell with the cell before
    /// it. A void-enterable block appearing plays the enter-void feedback and sound, and one
    /// disappearing plays the exit feedback. An enterable block takes the owner in. A block that
    /// retains or destroys the projectile ends the flight, in WaitingInVoid when the owner's own
    /// cell is occupied, else in Waiting, and returns false.
    /// </summary>
    bool _checkCanonRoom(bool bCheckVoidEntranceExit = true)
    {
        _initCanonVars();

        m_lastOwnerPos.x = m_owner.x;
        m_lastOwnerPos.y = m_owner.y;

        BtmBlockBase blockatposition = (BtmBlockBase)(Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_canonTargetLiCo.Y, m_canonTargetLiCo.X));

        if (bCheckVoidEntranceExit)
        {
            BtmBlockBase blockpre = (BtmBlockBase)(Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_canonTargetLiCo.Y - m_canonDir.y, m_canonTargetLiCo.X - m_canonDir.x));
            if (blockatposition != null && blockpre == null)
            {
                if (ActorBase.IsMaterialVoidEnterable(blockatposition.Material))
                {
                    m_owner.PlayRejectInVoidFeedbacks(blockatposition, m_canonDir.x, m_canonDir.y, true);
                    _playCanonRejectAudioLoop(blockatposition.Material);
                }
            }
            else if (blockatposition == null && blockpre != null)
            {
                if (ActorBase.IsMaterialVoidEnterable(blockpre.Material))
                {
                    m_owner.PlayRejectInVoidFeedbacks(blockpre, m_canonDir.x, m_canonDir.y, false);
                    _playCanonRejectAudioLoop(eMaterial.None);
                }
            }
        }

        if (blockatposition != null)
        {
            int roomCanonDirId = ActorBase.DirIdFromDirxDiry(m_canonDir.x, m_canonDir.y);

            if (blockatposition.EnterDirection() != eDirection.Unknown && blockatposition.IsActorCanEnter(m_owner, roomCanonDirId))
            {
                _handleEnter(blockatposition);
            }
            else if (blockatposition.RetainCanonProjectile() || blockatposition.DestroyCanonProjectile())
            {
                m_owner.ForceSyncTransform();
                _goToState(Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_owner.GlobalLiID, m_owner.GlobalCoID) != null ? MovesHandlerState.eMHS_WaitingInVoid : MovesHandlerState.eMHS_Waiting);

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Snaps the owner to its grid cell when the flight stops here.
    /// </summary>
    public void CheckCanonRoom()
    {
        if (!_checkCanonRoom())
        {
            _snapToGrid();
        }
    }

    void _snapToGrid()
    {
        float snapPosX, snapPosY;
        BtmGridUtil.SnapToGrid(m_owner.GlobalLiID, m_owner.GlobalCoID, out snapPosX, out snapPosY);
        m_owner.x = snapPosX;
        m_owner.y = snapPosY;
        m_owner.ForceSyncTransform();
    }

    /// <summary>
    /// Picks the flight sound from the material being crossed; slime and water voids have their own
    /// loops and everything else uses the air loop. Any running loop is stopped before the new one
    /// starts.
    /// </summary>
    protected void _playCanonRejectAudioLoop(eMaterial _material)
    {
        FeedbackLoop l_outwardLoop;

        switch (_material)
        {
            case eMaterial.VoidSlime:
                l_outwardLoop = FeedbackBank.psy.flySlime;
                break;
            case eMaterial.VoidWater:
                l_outwardLoop = FeedbackBank.psy.flyWater;
                break;
            default:
                l_outwardLoop = FeedbackBank.psy.flyAir;
                break;
        }

        if (l_outwardLoop != null)
        {
            if (canonAudioLoop != null)
            {
                Manager.feedback.stop(ref canonAudioLoop);
            }
            canonAudioLoop = Manager.feedback.play(l_outwardLoop, m_owner.getScreen(), m_owner.position);
            canonAudioLoop.ScreenTransferableDelegate = _screenTransferable;
        }
    }

    /// <summary>
    /// The loop follows the owner into another screen only when that screen holds the point one
    /// unit ahead along the flight direction.
    /// </summary>
    protected bool _screenTransferable(BtmLevelScreen _screenFrom, BtmLevelScreen _screenTo)
    {
        if (_screenTo.Contains(m_owner.x + m_canonDir.x, m_owner.y + m_canonDir.y))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets up path consumption. It marks a keyframe, measures the path for pitch, starts the move
    /// sound and keeps its node when that node needs external pitch updates. It then disables
    /// grabbing and freezes time. The origin cell is put first in m_consumedMovePath so BreakMove
    /// can step back to it. Tweens are built and the first one launched.
    /// </summary>
    private void enterConsumePath()
    {
        markLastFrameAsKeyFrame();

        pathLen = _computePathLen();
        pathLenConsumed = 0f;
        pathLastOwnerPos = m_owner.transform.position;

        if (consumePathAudioLoop == null)
        {
            consumePathAudioLoop = Manager.feedback.play(FeedbackBank.psy.move, m_owner.getScreen(), m_owner.position);
        }

        if (consumePathAudioLoop != null && consumePathAudioLoop.audio != null)
        {
            consumePathAudioNode = consumePathAudioLoop.audio.needExternalTermination ? consumePathAudioLoop.audio : null;
        }
        else
        {
            consumePathAudioNode = null;
        }

        m_grabHandler.Enabled = false;

        BtmTime.TimeFrozen = true;
        m_lastOwnerPos.x = m_owner.x;
        m_lastOwnerPos.y = m_owner.y;

        m_helperTimeLeft = m_owner.MoveConsumeTime;

        BtmMoveTile tile = _getMoveTileAtGlobal(m_ownerGlobalCellID.y, m_ownerGlobalCellID.x);
        if (tile != null)
        {
            m_consumedMovePath.Add(tile);
        }

        _initiateTweenMovesInfo();

        if (m_tweenInfos.Count > 0)
        {
            _launchTweenMove();
        }
    }

    /// <summary>
    /// Starts at 1 for the origin cell and adds the planar distance between consecutive tiles.
    /// Example: three tiles in a line one unit apart give 1 + 2 = 3.
    /// </summary>
    float _computePathLen()
    {
        float len = 1f; // 1f to account for the start orgin cell!

        if (m_movePath != null && m_movePath.Count > 0)
        {
            for (int i = 1; i < m_movePath.Count; i++)
            {
                Vector3 delta = m_movePath[i].position - m_movePath[i - 1].position;
                delta.z = 0;
                len += delta.magnitude;
            }
        }

        return len;
    }

    /// <summary>
    /// Stops the move sound, drops the path and unfreezes time; called when ConsumePath is left.
    /// </summary>
    void leaveConsumePath()
    {
        if (consumePathAudioLoop != null)
        {
            consumePathAudioNode = null;
            Manager.feedback.stop(ref consumePathAudioLoop);
        }

        _clearPath();

        BtmTime.TimeFrozen = false;
    }

    void _consumePath()
    {
        _consumePath_touch();

        _updateAudioNodesMovePitch();
    }

    /// <summary>
    /// Adds the distance the transform moved since last frame. Each time the travelled length, plus
    /// 0.05, passes a whole number, one move is counted and the owner's cell is reported. Example:
    /// 0.93 to 1.02 gives int(0.98) = 0 and int(1.07) = 1, so one move is counted. The pitch curve
    /// follows travelled / total length.
    /// </summary>
    void _updateAudioNodesMovePitch()
    {
        Vector3 ownerTransformPostion = m_owner.transform.position;

        Vector3 delta = ownerTransformPostion - pathLastOwnerPos;
        pathLastOwnerPos = ownerTransformPostion;
        delta.z = 0;

        float prev = pathLenConsumed;
        pathLenConsumed += delta.magnitude;

        int nPrev = (int)(prev + 0.05f);
        int nCurr = (int)(pathLenConsumed + 0.05f);

        if (nPrev != nCurr)
        {
            Level.IncreaseMoveCount(1);

            int x0, y0;
            BtmGridUtil.GetCellID(ownerTransformPostion.x, ownerTransformPostion.y, out x0, out y0);

            int x1, y1;
            BtmGridUtil.GetCellID(ownerTransformPostion.x, ownerTransformPostion.y, out x1, out y1);

            int xmin = Mathf.Min(x0, x1);
            int xmax = Mathf.Max(x0, x1);
            int ymin = Mathf.Min(y0, y1);
            int ymax = Mathf.Max(y0, y1);
            for (int x = xmin; x <= xmax; x++)
                for (int y = ymin; y <= ymax; y++)
                    propagateCustomMessage(x, y);
        }

        if (consumePathAudioNode != null && pathLen > 0)
        {
            consumePathAudioNode.externalPitchCurveUpdate(pathLenConsumed / pathLen); 
        }
    }

    /// <summary>
    /// Checks for a blocking actor first and stops if BreakMove accepts. The logical position is
    /// then pulled from the tweened transform and the first path tile under the owner is found.
    /// Enter tiles up to that one may hand the owner to a block. If the state is still ConsumePath,
    /// those tiles move from the path to the consumed list and facing follows the rest of the path.
    /// </summary>
    void _consumePath_touch()
    {
        ActorBase actorBreackingPath = _checkBreakPath();
        if (actorBreackingPath && BreakMove(0, 0, actorBreackingPath, eElement.Neutral))
        {
            return;
        }

        m_owner.ForceReverseSyncTransform();

        int indexOfMoveTileToConsume = -1;
        for (int i = 0; i < m_movePath.Count; i++)
        {
            BtmMoveTile moveTile = m_movePath[i];
            if (moveTile.GlobalCoID == m_owner.GlobalCoID && moveTile.GlobalLiID == m_owner.GlobalLiID)
            {
                indexOfMoveTileToConsume = i;
                break;
            }
        }

        if (indexOfMoveTileToConsume >= 0)
        {
            for (int i = 0; i <= indexOfMoveTileToConsume; i++)
            {
                if (_handleEnteringState(m_movePath[i]))
                {
                    break;
                }
            }
        }

        if (m_state == MovesHandlerState.eMHS_ConsumePath)
        {
            for (int i = 0; i <= indexOfMoveTileToConsume; i++)
            {
                // Index 0 each time, because _removePathMoveTile removes the front tile and the
                // rest shift down.
                BtmMoveTile moveTile = m_movePath[0];
                m_consumedMovePath.Add(moveTile);
                _removePathMoveTile(moveTile, false);
            }
            _facingFromMovePath();
        }
    }

    /// <summary>
    /// Looks for an overlapping actor that stops the path, first on the physics layer unless
    /// _bSameLayerOnly, then on the player layer. The first hit wins.
    /// </summary>
    private ActorBase _checkBreakPath(bool _bSameLayerOnly = false)
    {
        ActorBase actorbreakingpath = null;
        if (!_bSameLayerOnly)
        {
            actorbreakingpath = Level.GetOverlappingActor(m_owner, BtmLayer.eBtmLayerType.BLT_Physics, m_owner.GlobalLiID, m_owner.GlobalCoID, 3, 0.99f, _breakPathFilter);
            if (actorbreakingpath != null)
            {
                return actorbreakingpath;
            }
        }

        actorbreakingpath = Level.GetOverlappingActor(m_owner, BtmLayer.eBtmLayerType.BLT_Player, m_owner.GlobalLiID, m_owner.GlobalCoID, 3, 0.99f, _breakPathFilter);
        if (actorbreakingpath != null)
        {
            return actorbreakingpath;
        }

        return null;
    }

    /// <summary>
    /// The owner never blocks itself. While only the origin cell has been consumed, actors that do
    /// not overlap the first path tile are ignored. A blocker is one the owner can neither pass
    /// through nor enter from any direction.
    /// </summary>
    private bool _breakPathFilter(ActorBase _actor)
    {
        if (_actor == m_owner)
        {
            return false;
        }

        if (m_consumedMovePath.Count == 1 && m_movePath.Count > 0 && !m_movePath[0].Overlap(_actor))
        {
            return false;
        }

        return !(_actor.IsPlayerCanPassThrough() || _actor.IsActorCanEnter(m_owner, -1));
    }

    /// <summary>
    /// Only enter tiles on a block with a known enter direction count. The block is entered when it
    /// accepts the owner from the tile's exit direction; otherwise the handler goes back to
    /// Waiting. Both outcomes return true, meaning the tile ended the move.
    /// </summary>
    private bool _handleEnteringState(BtmMoveTile moveTile)
    {
        if (moveTile.MoveTileType != eMoveTileType.EnterBlockMove)
        {
            return false;
        }

        ActorBase block = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, moveTile.GlobalLiID, moveTile.GlobalCoID);
        if (block == null || block.EnterDirection() == eDirection.Unknown)
        {
            return false;
        }

        if (block.IsActorCanEnter(m_owner, ActorBase.DirIdFromDirxDiry(moveTile.TileDirOutX, moveTile.TileDirOutY)))
        {
            _handleEnter(block);
            return true;
        }
        else
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }

        return true;
    }

    /// <summary>
    /// The state becomes WaitingEnterHandleEnd before the actor handles the entry, and stays there
    /// until something changes it, such as OnHandlingEnd or OnHandlingImpulse. Actors that need
    /// input focus also receive it.
    /// </summary>
    private void _handleEnter(ActorBase _actor)
    {
        _goToState(MovesHandlerState.eMHS_WaitingEnterHandleEnd);

        _actor.HandleEnter(m_owner);

        if (_actor.NeedInputFocus())
        {
            Level.AskInputFocus(_actor);
        }
    }

    /// <summary>
    /// Centres the camera on the owner's screen. The handler goes to Waiting if the camera is
    /// already idle, else to CenteringCamera, which polls until it is.
    /// </summary>
    private void _centerCam()
    {
        BtmLevelScreen newScreen = Level.GetScreenAtSafe(m_owner.GlobalCellIDy, m_owner.GlobalCellIDx);
        if (newScreen != null)
        {
            float x, y;
            newScreen.GetCenterPos(out x, out y);
            MainCamera.CenterOnItemWithScreenTickness(m_owner.CamFollow, Level, x, y, m_owner.CamFollowSpeed);
            _goToState(MainCamera.Idle() ? MovesHandlerState.eMHS_Waiting : MovesHandlerState.eMHS_CenteringCamera);
        }
        else
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    private bool _isPlayerAt(int _globalLi, int _globalCo)
    {
        return (m_ownerGlobalCellID.y == _globalLi && m_ownerGlobalCellID.x == _globalCo);
    }

    private bool _isPathVisibleAt(int _globalLi, int _globalCo)
    {
        BtmMoveTile tile = _getMoveTileAtGlobal(_globalLi, _globalCo);
        if (tile)
        {
            return tile.Visible;
        }

        return false;
    }

    public void OnControlFocus()
    {
        _centerCam();

        if (MainCamera.Idle())
        {
            _checkPlayerInput();
        }
    }

    /// <summary>
    /// Debug moves work only in test mode with editing and debug shortcuts allowed, no drawn path,
    /// a fresh press, and LeftControl held. Control alone on an empty cell teleports the owner.
    /// Control with Shift grabs a block on touch, or drops an inventory item onto an empty cell on
    /// reject. Returning true means the press was used up.
    /// </summary>
    bool _checkDebugClick()
    {
        if (Level.Mode != BtmLevel.LevelMode.Test)
        {
            return false;
        }

        if (!Level.CanEdit)
        {
            return false;
        }

        if (!Level.CanUseDebugShortcut)
        {
            return false;
        }

        bool bDebugMove = Input.GetKey(KeyCode.LeftControl);
        bool bDebugGrab = false;
        if (m_movePath.Count == 0 && (isTouchDown || isActionRejectDown) && (bDebugMove || bDebugGrab))
        {
            _computeIDs();
            ActorBase block = _getPhysBlocAt(m_cellID.y, m_cellID.x);

            if (bDebugMove)
            {
                if (block == null && !Input.GetKey(KeyCode.LeftShift))
                {
                    m_helperID = m_cellID;

                    float posx, posy;
                    BtmGridUtil.SnapToGrid(ref m_helperID, out posx, out posy);
                    m_owner.DebugRepositionnate(posx, posy);

                    m_owner.Level.IncreaseMoveHack();
                    return true;
                }
                else if (Input.GetKey(KeyCode.LeftShift))
                {
                    m_owner.Level.IncreaseMoveHack();
                    if (block != null && isTouchDown)
                    {
                        return m_grabHandler.DebugGrab(block);
                    }
                    else if (block == null && isActionRejectDown)
                    {
                        float posx, posy;
                        BtmGridUtil.SnapToGrid(m_cellID.y, m_cellID.x, out posx, out posy);
                        BtmBlockBase newBlock = m_owner.Inventory.PopItem(posx, posy, true, true) as BtmBlockBase;
                        if (newBlock != null)
                        {
                            newBlock.GoToState(BtmBlockBase.eBlockState.BS_Unkown);
                            newBlock.GoToState(BtmBlockBase.eBlockState.BS_Standing);
                            newBlock.Register();
                            newBlock.Visible = true;
                        }
                        return true;
                    }
                }
            }
            else if (block != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// All four input properties read false while input is paused. Just-down properties fire only
    /// on the frame of the press; the others stay true while held.
    /// </summary>
    bool isTouchDown
    {
        get
        {
            return !Manager.input.paused && Manager.input.isInputJustDown(0);
        }
    }

    bool isTouch
    {
        get
        {
            return !Manager.input.paused && Manager.input.isInputDown(0);
        }
    }

    bool isActionRejectDown
    {
        get
        {
            return !Manager.input.paused && (Manager.input.isInputJustDown(1) || Manager.action.reject.isJustDown);
        }
    }

    /// <summary>
    /// Unlike isActionRejectDown, this also counts pointer button 0. In the touch scheme a reject
    /// started by tapping the owner therefore stays active while the finger is held.
    /// </summary>
    bool isActionReject
    {
        get
        {
            return !Manager.input.paused && (Manager.input.isInputDown(0) || Manager.input.isInputDown(1) || Manager.action.reject.isPressed);
        }
    }

    /// <summary>
    /// Gates run in this order: paused input, debug clicks, input focus, main player only,
    /// inventory UI, Waiting only. Then come classic scheme shortcuts, and finally touch handling.
    /// </summary>
    private void _checkPlayerInput()
    {
        if (Manager.input.paused)
        {
            return;
        }

        if (_checkDebugClick())
        {
            return;
        }

        if (!Level.InputFocusAllowed(m_owner))
        {
            return;
        }

        if (MainPlayer != m_owner)
        {
            return;
        }

        if (m_owner.Inventory.HandleInput())
        {
            return;
        }

        if (m_state != MovesHandlerState.eMHS_Waiting)
        {
            return;
        }

        if (Manager.input.controlScheme == ControlScheme.Classic && _checkPlayerInput_classic())
        {
            return;
        }

        _checkPlayerInput_touch();
    }

    /// <summary>
    /// Ignores presses outside the main camera. The reject button, or a tap on the owner's own
    /// cell, starts Rejecting. A tap on another player switches control to it. A tap on the owner's
    /// row on a highlighted collectable starts a grab. Any other tap starts drawing a path. Only
    /// the grab returns true.
    /// </summary>
    bool _checkPlayerInput_touch()
    {
        if (!MainCamera.MainCameraContains(Manager.input.InputScreenPositionX, Manager.input.InputScreenPositionY))
        {
            return false;
        }

        if (isActionRejectDown)
        {
            _goToState(MovesHandlerState.eMHS_Rejecting);
        }
        else if (isTouchDown)
        {
            Psychobot owner = Main.PlayerManager.GetPlayerAt(m_cellID.y, m_cellID.x);
            if (owner != null)
            {
                if (owner == m_owner)
                {
                    _goToState(MovesHandlerState.eMHS_Rejecting);
                }
                else if (Main.PlayerManager.ChangePlayer(owner))
                {
                    owner.ControlFocus();
                }
            }
            else
            {
                if (m_ownerGlobalCellID.y == m_cellID.y)
                {
                    ActorBase block = _getPhysIsometricBlocAt(m_cellID, m_position, true);
                    if (block != null && block != m_owner)
                    {
                        if (block.IsPlayerCollectable())
                        {
                            if (m_grabHandler.IsHilightedActor(block))
                            {
                                startCollect(block);
                                return true;
                            }
                        }
                    }
                }

                _goToState(MovesHandlerState.eMHS_DrawingFromPlayer);
            }
        }

        return false;
    }

    bool _checkPlayerInput_classic()
    {
        if (Manager.action.collect.isJustDown)
        {
            _goToState(MovesHandlerState.eMHS_CollectingClassic);
            return true;
        }
        else if (_checkPlayerInput_cycleFocus())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reused every frame to avoid allocating a new list.
    /// </summary>
    readonly List<ActorBase> focusableActors = new List<ActorBase>();

    /// <summary>
    /// Fills the list only in the classic scheme. It scans the current screen's physics grid for
    /// actors that need input focus or pipe entrances linked to an exit. Player 0 is added too when
    /// it is on this screen and needs focus.
    /// </summary>
    void listFocusableActors()
    {
        focusableActors.Clear();

        if (Manager.input.controlScheme != ControlScheme.Classic)
        {
            return;
        }

        BtmLevelScreen l_screen = Level.CurrentScreen;

        BtmLayer layer = l_screen.GetLayer(BtmLayer.eBtmLayerType.BLT_Physics);

        foreach (ActorBase actor in layer.Grid)
        {
            if (!actor)
                continue;
            
            if(actor.NeedInputFocus())
            {
                focusableActors.Add(actor);
            }
            else
            {
                BtmBlockPipeEntrance entrance = actor as BtmBlockPipeEntrance;
                if(entrance && entrance.isLinkedToExit)
                {
                    focusableActors.Add(actor);
                }
            }
        }

        for (int i = 0; i < 1; i++)
        {
            Psychobot player = Main.PlayerManager.GetPlayer(i);
            if (player.getScreen() != l_screen)
                continue;
            if(player.NeedInputFocus())
            {
                focusableActors.Add(player);
            }
        }
    }

    public bool canBeFocused
    {
        get
        {
            switch(m_state)
            {
                case MovesHandlerState.eMHS_Waiting:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Cycles the classic cursor between focusable actors. Left steps back and wraps to the end;
    /// right steps forward and wraps to 0. A cursor not on any listed actor jumps to the last entry
    /// for left or the first for right. Example: three actors and the cursor on index 0; left
    /// selects index 2.
    /// </summary>
    bool _checkPlayerInput_cycleFocus()
    {
        listFocusableActors();
        if (Manager.action.focusLeft.isJustDown)
        {
            int index = focusableActors.FindIndex(a => a.GlobalCellID == m_cellID);
            if (index != -1)
            {
                index--;
                if (index < 0)
                {
                    index = focusableActors.Count - 1;
                }
            }
            else
            {
                index = focusableActors.Count - 1;
            }
            setFocus(index);
            return true;
        }
        else if (Manager.action.focusRight.isJustDown)
        {
            int index = focusableActors.FindIndex(a => a.GlobalCellID == m_cellID);
            if (index != -1)
            {
                index++;
                if (index >= focusableActors.Count)
                {
                    index = 0;
                }
            }
            else
            {
                index = 0;
            }
            setFocus(index);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the classic input cursor onto the chosen actor's cell.
    /// </summary>
    void setFocus(int _index)
    {
        ActorBase actor = focusableActors[_index];
        Manager.input.teleportClassicInput(actor.GlobalCellID);
    }

    /// <summary>
    /// A successful grab start plays the confirm sound and grab animation and enters Collecting; a
    /// refused one says no and returns to Waiting.
    /// </summary>
    private void startCollect(ActorBase _actorToCollect)
    {
        if (m_grabHandler.StartGrab(_actorToCollect))
        {
            Manager.feedback.play(FeedbackBank.psy.suckConfirm, m_owner.getScreen(), m_owner.position, m_owner);
            anim.Play(anim.nodeGrab, true);
            _goToState(MovesHandlerState.eMHS_Collecting);
        }
        else
        {
            _sayNo();
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

		protected void _sayInterrogation(FeedbackOneshot _feedback = null)
		{
			anim.Play(anim.nodeSayInterrogation);
			Manager.feedback.play(_feedback ?? FeedbackBank.psy.nope, m_owner.getScreen(), m_owner.position, m_owner);
		}
		
    /// <summary>
    /// Both reactions fall back to the generic nope sound when no feedback is given.
    /// </summary>
    protected void _sayNo(FeedbackOneshot _feedback = null)
    {
        anim.Play(anim.nodeSayNo);
        Manager.feedback.play(_feedback ?? FeedbackBank.psy.nope, m_owner.getScreen(), m_owner.position, m_owner);
    }

    /// <summary>
    /// Ends a block's enter handling: stores the current position, returns to Waiting, faces the
    /// exit direction when it is horizontal and recentres the camera.
    /// </summary>
    public void OnHandlingEnd(int _dirx, int _diry)
    {
        m_lastOwnerPos.x = m_owner.x;
        m_lastOwnerPos.y = m_owner.y;

        _goToState(MovesHandlerState.eMHS_Waiting);

        if (_dirx != 0)
        {
            m_owner.facingRight = _dirx > 0;
        }

        _centerCam();
    }

    /// <summary>
    /// Launches the owner out of a block. The direction id is turned into a grid step through the
    /// Neighbour table and the scale signs are normalized to ±1. The first target is aimed, facing
    /// set (right for vertical flights) and the transform synced before CanonReject, whose entry
    /// checks for room.
    /// </summary>
    public void OnHandlingImpulse(eDirection _direction, float _speed)
    {
        int dirid = (int)_direction;
        m_canonDir.x = ActorBase.Neighbour[dirid, 0];
        m_canonDir.y = ActorBase.Neighbour[dirid, 1];

        m_owner.sx = Mathf.Sign(m_owner.sx);
        m_owner.sy = Mathf.Sign(m_owner.sy);
        _initCanonVars();

        if (m_canonDir.x != 0)
        {
            m_owner.forceFacingRight(m_canonDir.x > 0);
        }
        else
        {
            m_owner.facingRight = true;
        }
        m_owner.ForceSyncTransform();

        _goToState(MovesHandlerState.eMHS_CanonReject);
    }

    /// <summary>
    /// Targets the cell one unit ahead along m_canonDir and restarts the per-cell flight timer.
    /// </summary>
    void _initCanonVars()
    {
        m_canonTargetPos.x = m_owner.x + m_canonDir.x * 1f;
        m_canonTargetPos.y = m_owner.y + m_canonDir.y * 1f;
        BtmGridUtil.GetCellID(m_canonTargetPos.x, m_canonTargetPos.y, out m_canonTargetLiCo);

        m_helperTimeLeft = m_owner.CanonTimeReject;
    }

    /// <summary>
    /// Compares pointer and owner columns only; a target in the same column counts as no direction.
    /// </summary>
    void _getTargetFlags(out bool targetDifferentCell, out bool targetRight)
    {
        targetDifferentCell = (m_ownerGlobalCellID.x != m_cellID.x);
        targetRight = (m_cellID.x > m_ownerGlobalCellID.x);
    }

    void _forceUpdateFacing()
    {
        bool l_targetDifferentCell, l_targetRight;
        _getTargetFlags(out l_targetDifferentCell, out l_targetRight);

        if (l_targetDifferentCell)
        {
            m_owner.facingRight = l_targetRight;
        }
    }

    /// <summary>
    /// Any scheme change resets the classic aim so a stale direction is not reused.
    /// </summary>
    void onControlSchemeChanged()
    {
        classicDir = ClassicDir.Invalid;
        classicTimer = classicCancelDelay;
    }

    /// <summary>
    /// Classic input is paused while aiming so the direction keys steer the aim instead of the
    /// cursor.
    /// </summary>
    void onEnterClassicState()
    {
        classicDir = ClassicDir.Invalid;
        classicTimer = classicCancelDelay;
        Manager.input.classicPaused = true;
    }

    void onLeaveClassicState()
    {
        Manager.input.classicPaused = false;
    }

    enum ClassicDir
    {
        Invalid,
        Left,
        Center,
        Right,
    }

    /// <summary>
    /// Holding left or right sets the direction at once and zeroes the timer. With nothing held,
    /// the direction falls to Center once the timer runs out. On entry the timer is
    /// classicCancelDelay, so the starting direction holds that long; after a key release it
    /// centres on the next frame. _inverseLeftRight swaps the sides for collecting.
    /// </summary>
    void updateClassicDir(out bool _targetDifferentCell, out bool _targetRight, bool _inverseLeftRight)
    {
        classicTimer -= Time.deltaTime;

        if (Manager.action.isMoveLeft)
        {
            classicDir = _inverseLeftRight ? ClassicDir.Right : ClassicDir.Left;
            classicTimer = 0f; // Make the delay between directions quicker, snappier.
        }
        else if (Manager.action.isMoveRight)
        {
            classicDir = _inverseLeftRight ? ClassicDir.Left : ClassicDir.Right;
            classicTimer = 0f; // Make the delay between directions quicker, snappier.
        }
        else if (classicTimer <= 0f)
        {
            classicDir = ClassicDir.Center;
        }

        _targetDifferentCell = (classicDir != ClassicDir.Center);
        _targetRight = (classicDir == ClassicDir.Right);
    }

    /// <summary>
    /// Skipped while editor info is hidden in chapters. A chosen side turns the owner and lights
    /// that side's arrow and trail; Center lights none.
    /// </summary>
    void updateFacingAndArrows(bool _targetDifferentCell, bool _targetRight, bool _flip)
    {
        if (Main.GameplayTable.HudHideEditorInfoInChapter)
        {
            return;
        }

        RejectArrows.Direction direction = RejectArrows.Direction.None;

        if (_targetDifferentCell)
        {
            direction = _targetRight ? RejectArrows.Direction.Right : RejectArrows.Direction.Left;
            m_owner.facingRight = _targetRight;
        }

        RejectArrows.ActivateBaseArrows(direction);
        RejectArrows.ShowTrails(direction, _flip);
    }

    void _onEnterCollecting()
    {
        _forceUpdateFacing();
        onEnterClassicState();
    }

    void _onLeaveCollecting()
    {
        onLeaveClassicState();
    }

    /// <summary>
    /// Cancels to Waiting if input is paused. The side comes from the pointer column in the touch
    /// scheme, or from the classic aim, starting from the facing. Releasing collect with a side
    /// chosen grabs from that side; releasing on Center cancels. While held, the arrows follow the
    /// aim.
    /// </summary>
    void _updateCollecting()
    {
        if (Manager.input.paused)
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
            _updateArrowTrailFeedback();
            return;
        }

        bool targetDifferentCell, targetRight;
        if (Manager.input.controlScheme == ControlScheme.Touch)
        {
            _getTargetFlags(out targetDifferentCell, out targetRight);
        }
        else
        {
            if (classicDir == ClassicDir.Invalid)
            {
                classicDir = m_owner.facingRight ? ClassicDir.Right : ClassicDir.Left;
            }

            updateClassicDir(out targetDifferentCell, out targetRight, true);
        }

        if (!Manager.action.collect.isPressed)
        {
            if (targetDifferentCell)
            {
                _releaseCollecting(targetRight);
            }
            else
            {
                _goToState(MovesHandlerState.eMHS_Waiting);
            }
        }
        else if(!Main.GameplayTable.HudHideEditorInfoInChapter)
        {
            updateFacingAndArrows(targetDifferentCell, targetRight, true);
        }

        _updateArrowTrailFeedback();
    }

    /// <summary>
    /// Grabs the actor highlighted on the chosen side if it can be collected, otherwise says no.
    /// </summary>
    private void _releaseCollecting(bool _targetRight)
    {
        m_owner.facingRight = _targetRight;

        ActorBase hilightedActor = m_grabHandler.GetHilightedActor(_targetRight);
        if (hilightedActor && hilightedActor.IsPlayerCollectable())
        {
            startCollect(hilightedActor);
        }
        else
        {
            _sayNo();
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    void _onEnterRejecting()
    {
        _forceUpdateFacing();
        onEnterClassicState();
    }

    void _onLeaveRejecting()
    {
        onLeaveClassicState();
    }

    /// <summary>
    /// Same flow as collecting, driven by isActionReject, with the classic sides not swapped.
    /// Release with a side chosen starts the reject; release on Center cancels.
    /// </summary>
    void _updateRejecting()
    {
        if (Manager.input.paused)
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
            _updateArrowTrailFeedback();
            return;
        }

        bool targetDifferentCell, targetRight;
        if (Manager.input.controlScheme == ControlScheme.Touch)
        {
            _getTargetFlags(out targetDifferentCell, out targetRight);
        }
        else
        {
            if (classicDir == ClassicDir.Invalid)
            {
                classicDir = m_owner.facingRight ? ClassicDir.Right : ClassicDir.Left;
            }

            updateClassicDir(out targetDifferentCell, out targetRight, false);
        }

        if (!isActionReject)
        {
            if (targetDifferentCell)
            {
                _releaseRejecting(targetRight);
            }
            else
            {
                _goToState(MovesHandlerState.eMHS_Waiting);
            }
        }
        else
        {
            updateFacingAndArrows(targetDifferentCell, targetRight, false);
        }

        _updateArrowTrailFeedback();
    }

    /// <summary>
    /// A reject that starts counts as a move; a refused one returns to Waiting.
    /// </summary>
    private void _releaseRejecting(bool _targetRight)
    {
        m_owner.facingRight = _targetRight;

        if (InitiateInventoryRejecting(m_owner.facingRight ? 1 : -1, 0, null))
        {
            Level.IncreaseMoveCount(1);
        }
        else
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    /// <summary>
    /// Returns the path tile already on that cell if there is one. Otherwise pool tile 0 is moved
    /// onto the cell without leaving the pool, so repeated calls return the same pooled tile until
    /// one is added to the path. Its direction data is reset either way.
    /// </summary>
    private BtmMoveTile _getMoveTileAtGlobal(int _globalLi, int _globalCo)
    {
        BtmMoveTile rtile;
        for (int i = 0; i < m_movePath.Count; i++)
        {
            rtile = m_movePath[i];
            if (rtile.GlobalCellIDx == _globalCo && rtile.GlobalCellIDy == _globalLi)
            {
                return rtile;
            }
        }

        _addMoveTileToPool(1, true);

        rtile = m_tileMovePool[0];
        if (rtile.GlobalCellIDx != _globalCo || rtile.GlobalCellIDy != _globalLi)
        {
            BtmGridUtil.PositionnateActorAt(rtile, _globalLi, _globalCo);
            rtile.ForceSyncTransform();
        }
        rtile.ResetDirXY();

        return rtile;
    }

    /// <summary>
    /// Cancels when the inventory is manipulating a block. Releasing the touch starts consumption,
    /// or returns to Waiting with no path. While held, the path is rebuilt from scratch only when
    /// forced or when the pointer moved to another cell.
    /// </summary>
    private void _checkDrawingFromPlayer(bool _bForce)
    {
        if (m_owner.Inventory.IsManipulatingBlock())
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
            return;
        }

        if (!isTouch)
        {
            if (!_tryConsumePath())
            {
                _goToState(MovesHandlerState.eMHS_Waiting);
            }
            return;
        }

        bool bLastCellChanged = _bForce || (m_lastCellID != m_cellID);
        if (!bLastCellChanged)
        {
            return;
        }

        _clearPath();

        if (!_tryIncreasePath())
        {

        }
    }

    /// <summary>
    /// An empty path plays the question-mark reaction and reports failure.
    /// </summary>
    private bool _tryConsumePath()
    {
        if (m_movePath.Count > 0)
        {
            _goToState(MovesHandlerState.eMHS_ConsumePath);
            return true;
        }
        else
        {
            _sayInterrogation();
        }

        return false;
    }

    /// <summary>
    /// Builds a path to the pointer cell, or to the occupying actor's own cell for one-cell actors.
    /// Pointing at the owner gives no path. The target may shift to a valid neighbour, then the
    /// path finder fills the route. The path is kept only if its last tile lands on the target.
    /// </summary>
    private bool _tryIncreasePath()
    {
        ActorBase actor = _getPhysIsometricBlocAt(m_cellID, m_position);

        BtmCellID cellToTarget = m_cellID;
        if (actor != null && actor.m_collider.OneCellOccupation)
        {
            cellToTarget = actor.GlobalCellID;
        }
        if (cellToTarget == m_ownerGlobalCellID)
        {
            return false;
        }

        int xPos;
        int yPos;
        if (m_movePath.Count <= 0)
        {
            xPos = m_ownerGlobalCellID.x;
            yPos = m_ownerGlobalCellID.y;
        }
        else
        {
            // With tiles already present, walks greedily from the last tile toward the target, one
            // cell per step along the larger gap; ties go horizontal. Example: from (0,0) to
            // (2,3), y first (9 > 4), then x at (0,1) since 4 = 4. The walk stops at a visible
            // tile, a blocking cell, or the target.
            BtmMoveTile lastMoveTile = m_movePath[m_movePath.Count - 1];
            xPos = lastMoveTile.GlobalCoID;
            yPos = lastMoveTile.GlobalLiID;

            int walkX = xPos;
            int walkY = yPos;
            while (true)
            {
                int dx = cellToTarget.x - walkX;
                int dy = cellToTarget.y - walkY;
                int dx2 = dx * dx;
                int dy2 = dy * dy;

                if (dy2 > dx2) // Animation priority to vertical movement!
                {
                    if (dy > 0)
                    {
                        walkY++;
                    }
                    else
                    {
                        walkY--;
                    }
                }
                else
                {
                    if (dx > 0)
                    {
                        walkX++;
                    }
                    else
                    {
                        walkX--;
                    }
                }

                // Look for a place to put the MoveTile...
                BtmMoveTile moveTile = _getMoveTileAtGlobal(walkY, walkX);
                if (moveTile == null || moveTile.Visible) // ...Or stop if an existing (visible) MoveTile has been found in that direction...
                {
                    break;
                }

                ActorBase blockPhys = _getPhysBlocAt(walkY, walkX);
                int dirId = ActorBase.DirIdFromDirxDiry(dx, dy);
                bool needIsActorCanEnter = blockPhys != null && blockPhys.IsActorCanEnter(m_owner, dirId);

                if (blockPhys == null || blockPhys.IsPlayerCanPassThrough() || needIsActorCanEnter)
                {
                    if (!_isPathVisibleAt(walkY, walkX) && !_isPlayerAt(walkY, walkX))
                    {
                        _addMoveTileToMovePath(moveTile, needIsActorCanEnter ? eMoveTileType.EnterBlockMove : eMoveTileType.RegularMove);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

                if (walkX == cellToTarget.x && walkY == cellToTarget.y)
                {
                    break;
                }
            }
        }

        // An actor on the target that cannot take the owner moves the target to a neighbouring
        // cell that can, if one exists.
        ActorBase actorAtTargetCell = actor;
        if (!_isValidPathActor(actorAtTargetCell))
        {
            _tryFindValidTarget(xPos, yPos, ref cellToTarget, ref actorAtTargetCell);
        }

        if (_isValidPathActor(actorAtTargetCell))
        {
            ActorBase lastActorInPath;
            if (m_movePath.Count > 0)
            {
                lastActorInPath = m_movePath[m_movePath.Count - 1];
            }
            else
            {
                lastActorInPath = m_owner;
            }

            int dx = cellToTarget.x - lastActorInPath.GlobalCellIDx;
            int dy = cellToTarget.y - lastActorInPath.GlobalCellIDy;

            if (dx != 0 || dy != 0)
            {
                // Skips recomputation when the path finder reports the same start and target as
                // its last path.
                if (m_movePath.Count > 0 && !m_pathFinder.DiffersFrom(lastActorInPath.GlobalCellIDy, lastActorInPath.GlobalCellIDx, cellToTarget.y, cellToTarget.x))
                {
                    return true;
                }

                m_pathFinder.SetStart(lastActorInPath.GlobalCellIDy, lastActorInPath.GlobalCellIDx);
                m_pathFinder.SetTarget(cellToTarget.y, cellToTarget.x);
                m_pathFinder.ComputePath(Level, Level.FullScreenH, Level.FullScreenW, true, m_movePath, lastActorInPath, m_owner);

                int pathLen = m_pathFinder.GetPathLen();
                // Only routes of 1 to 99 cells are used. Position 0 is the start, so tiles begin
                // at index 1, with the owner's cell as the previous cell of the first step.
                if (pathLen > 0 && pathLen < 100)
                {
                    int li0 = m_owner.GlobalLiID;
                    int co0 = m_owner.GlobalCoID;
                    for (int i = 1; i < pathLen; ++i)
                    {
                        eMoveTileType type = eMoveTileType.RegularMove;

                        int li = li0;
                        int co = co0;
                        m_pathFinder.GetPathPosition(i, out li0, out co0);

                        BtmMoveTile moveTileNext = _getMoveTileAtGlobal(li0, co0);
                        
                        if (moveTileNext == null || !moveTileNext.Visible)
                        {
                            actorAtTargetCell = _getPhysBlocAt(li0, co0);
                            if (actorAtTargetCell != null)
                            {
                                // Doors and fences become regular tiles. Any other occupied cell
                                // must accept the owner from the step's direction, or the route
                                // stops there, and becomes an enter tile.
                                if (actorAtTargetCell.ID == DoorItemID || actorAtTargetCell.ID == FenceID)
                                {
                                    type = eMoveTileType.RegularMove;
                                }
                                else
                                {
                                    int dirId = ActorBase.DirIdFromDirxDiry(co0 - co, li0 - li);
                                    if (!actorAtTargetCell.IsActorCanEnter(m_owner, dirId))
                                    {
                                        break;
                                    }
                                    type = eMoveTileType.EnterBlockMove;
                                }
                            }
                        }

                        if (moveTileNext != null)
                        {
                            if (!moveTileNext.Visible)
                            {
                                _addMoveTileToMovePath(moveTileNext, type);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // A path that falls short of the target is dropped entirely rather than kept partly.
        if (m_movePath.Count > 0)
        {
            BtmMoveTile moveTile = m_movePath[m_movePath.Count - 1];

            if (cellToTarget == moveTile.GlobalCellID)
            {
                _facingFromMovePath();
                _silhouetteFacingFromMovePath();
                return true;
            }
            else
            {
                _clearPath();
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries the horizontal neighbours first, then the vertical ones. When both sides of an axis
    /// are valid, the one with the smaller BtmUtil.SqrLen to the start wins; on a tie the +1 side
    /// is taken. If no neighbour is valid, target and actor stay unchanged.
    /// </summary>
    private void _tryFindValidTarget(float startx, float starty, ref BtmCellID target, ref ActorBase actor)
    {
        ActorBase tmp1 = _getPhysBlocAt(target.y, target.x + 1);
        ActorBase tmp2 = _getPhysBlocAt(target.y, target.x - 1);

        if (_isValidPathActor(tmp1) && _isValidPathActor(tmp2))
        {
            if (BtmUtil.SqrLen(target.x - 1, target.y, startx, starty) < BtmUtil.SqrLen(target.x + 1, target.y, startx, starty))
            {
                actor = tmp2;
                target.x--;
            }
            else
            {
                actor = tmp1;
                target.x++;
            }
        }
        else if (_isValidPathActor(tmp1))
        {
            actor = tmp1;
            target.x++;
        }
        else if (_isValidPathActor(tmp2))
        {
            actor = tmp2;
            target.x--;
        }
        else
        {
            tmp1 = _getPhysBlocAt(target.y + 1, target.x);
            tmp2 = _getPhysBlocAt(target.y - 1, target.x);

            if (_isValidPathActor(tmp1) && _isValidPathActor(tmp2))
            {
                if (BtmUtil.SqrLen(target.x, target.y - 1, startx, starty) < BtmUtil.SqrLen(target.x, target.y + 1, startx, starty))
                {
                    actor = tmp2;
                    target.y--;
                }
                else
                {
                    actor = tmp1;
                    target.y++;
                }
            }
            else if (_isValidPathActor(tmp1))
            {
                actor = tmp1;
                target.y++;
            }
            else if (_isValidPathActor(tmp2))
            {
                actor = tmp2;
                target.y--;
            }
        }
    }

    /// <summary>
    /// An empty cell is valid; an actor is valid when it has an enter direction and accepts the
    /// owner from any direction (-1).
    /// </summary>
    private bool _isValidPathActor(ActorBase _actor)
    {
        return (_actor == null) || (_actor.EnterDirection() != eDirection.Unknown && _actor.IsActorCanEnter(m_owner, -1));
    }

    /// <summary>
    /// Refuses tiles that are already visible or outside the current screen, and anything after an
    /// enter tile, since entering ends the path. The tile leaves the pool and its step is measured
    /// from the previous tile, or from the owner. The previous last tile stops being drawn as last
    /// and learns the outgoing step.
    /// </summary>
    private void _addMoveTileToMovePath(BtmMoveTile moveTile, eMoveTileType _type)
    {
        if (moveTile.Visible || !Main.Level.CurrentScreen.Contains(moveTile.x, moveTile.y))
        {
            return;
        }

        BtmMoveTile lastMoveTile = null;
        if (m_movePath.Count > 0)
        {
            lastMoveTile = m_movePath[m_movePath.Count - 1];
            if (lastMoveTile.MoveTileType != eMoveTileType.RegularMove)
            {
                return;                
            }
        }

        m_tileMovePool.Remove(moveTile);
        moveTile.Visible = true;
        moveTile.MoveTileType = _type;

        int dx;
        int dy;
        if (m_movePath.Count > 0)
        {
            lastMoveTile = m_movePath[m_movePath.Count - 1];
            dx = moveTile.GlobalCoID - lastMoveTile.GlobalCoID;
            dy = moveTile.GlobalLiID - lastMoveTile.GlobalLiID;
        }
        else
        {
            dx = moveTile.GlobalCoID - m_owner.GlobalCoID;
            dy = moveTile.GlobalLiID - m_owner.GlobalLiID;
        }

        if (dx != 0)
        {
            m_lastDxNotNeg = dx;
        }
        else
        {
            _chekLastDxNotNeg();
        }

        if (lastMoveTile != null && lastMoveTile.Visible)
        {
            lastMoveTile.LastTile(false);
            lastMoveTile.MoveDeltaPrevious(dx, dy);
        }

        moveTile.LastTile(true);
        moveTile.MoveDelta(dx, dy, m_lastDxNotNeg);
        m_movePath.Add(moveTile);
    }

    /// <summary>
    /// The silhouette faces the way of the nearest earlier tile with a horizontal exit or entry;
    /// with none, it keeps the owner's facing.
    /// </summary>
    private void _silhouetteFacingFromMovePath()
    {
        if (m_movePath.Count > 0)
        {
            bool l_bFacingSet = false;
            BtmMoveTile lastMoveTile = m_movePath[m_movePath.Count - 1];
            for (int i = m_movePath.Count - 2; i >= 0; i--)
            {
                int tileDirX = m_movePath[i].TileDirOutX;
                if (tileDirX == 0)
                {
                    tileDirX = m_movePath[i].TileDirInX;
                }

                if (tileDirX != 0)
                {
                    l_bFacingSet = true;
                    lastMoveTile.LastTileFacing(tileDirX > 0);
                    break;
                }
            }

            if (!l_bFacingSet)
            {
                lastMoveTile.LastTileFacing(m_owner.facingRight);
            }
        }
    }

    /// <summary>
    /// The owner faces the first horizontal step found from the front of the path; an all-vertical
    /// path leaves facing unchanged.
    /// </summary>
    private void _facingFromMovePath()
    {
        for (int i = 0; i < m_movePath.Count; i++)
        {
            BtmMoveTile moveTile = m_movePath[i];
            int tileDirX = moveTile.TileDirOutX;
            if (tileDirX == 0)
            {
                tileDirX = moveTile.TileDirInX;
            }

            if (tileDirX != 0)
            {
                m_owner.facingRight = tileDirX > 0;
                break;
            }
        }
    }

    /// <summary>
    /// Picks the physics actor drawn at the world point. With none, it falls back to the
    /// player-layer actor at the cell, or just a player, depending on the flag. A pipe on a void
    /// border is replaced by its entrance on the owner's screen, when one exists.
    /// </summary>
    private ActorBase _getPhysIsometricBlocAt(BtmCellID _worldCell, Vector2 _worldPos, bool _bIncludePlayerLayer = false)
    {
        ActorBase block = Level.GetIsometricActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _worldPos.x, _worldPos.y);
        if (!block)
        {
            block = _bIncludePlayerLayer ? Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Player, _worldCell.y, _worldCell.x) : Level.GetPlayerAt(_worldCell.y, _worldCell.x);
        }
        else if (block.Material == eMaterial.Pipe && BtmGridUtil.IsBorderVoidAt(block))
        {
            BtmBlockPipe blockasPipe = (BtmBlockPipe)(block);
            BtmBlockPipeEntrance blockEntranceAsPipe = blockasPipe.GetEntranceInScreen(m_owner.getScreen());

            if (blockEntranceAsPipe != null)
            {
                block = blockEntranceAsPipe;
            }
        }

        return block;
    }

    /// <summary>
    /// Physics actor at the cell, or a player standing there when the physics layer is empty.
    /// </summary>
    private ActorBase _getPhysBlocAt(int _globalLi, int _globalCo)
    {
        ActorBase actor = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _globalLi, _globalCo);
        if (!actor)
        {
            actor = Level.GetPlayerAt(_globalLi, _globalCo);
        }

        return actor;
    }

    /// <summary>
    /// Hidden tiles are ignored so a tile is not pooled twice. With _bRecomputeLastAnim, the new
    /// last tile is redrawn as last. Its step comes from its predecessor, or from the owner's cell,
    /// and the orientation from the nearest earlier horizontal exit, or from the facing.
    /// </summary>
    private void _removePathMoveTile(BtmMoveTile _moveTile, bool _bRecomputeLastAnim)
    {
        if (!_moveTile.Visible)
        {
            return;
        }

        _moveTile.LastTile(false);
        _moveTile.Visible = false;
        m_movePath.Remove(_moveTile);

        m_tileMovePool.Add(_moveTile);

        if (m_movePath.Count > 0 && _bRecomputeLastAnim)
        {
            BtmMoveTile lastMoveTile = m_movePath[m_movePath.Count - 1];
            BtmMoveTile previousMoveTile = m_movePath.Count > 1 ? m_movePath[m_movePath.Count - 2] : _getMoveTileAtGlobal(m_ownerGlobalCellID.y, m_ownerGlobalCellID.x);

            int dx = lastMoveTile.GlobalCoID - previousMoveTile.GlobalCoID;
            int dy = lastMoveTile.GlobalLiID - previousMoveTile.GlobalLiID;

            lastMoveTile.LastTile(true);

            for (int i = m_movePath.Count - 2; i >= 0; i--)
            {
                m_lastDxNotNeg = m_movePath[i].TileDirOutX;
                if (m_lastDxNotNeg != 0)
                {
                    break;
                }
            }
            _chekLastDxNotNeg();

            lastMoveTile.MoveDelta(dx, dy, m_lastDxNotNeg);
        }
    }

    /// <summary>
    /// Falls back to the facing, so a path that starts vertically still gets a left or right
    /// orientation.
    /// </summary>
    private void _chekLastDxNotNeg()
    {
        if (m_lastDxNotNeg == 0)
        {
            m_lastDxNotNeg = m_owner.facingRight ? 1 : -1;
        }
    }

    /// <summary>
    /// The old cell is saved before the new pointer cell is read, so m_lastCellID versus m_cellID
    /// shows a cell change.
    /// </summary>
    private void _computeIDs()
    {
        m_lastCellID = m_cellID;
        m_position = (Vector2)Manager.input.InputWorldPosition;
        m_cellID = BtmGridUtil.GetCellID(m_position.x, m_position.y);
    }

    /// <summary>
    /// Memory and Key items go into the inventory without a capacity check. Other actors need
    /// CanAddItem, become the selected item and play the sucked sound. A refused actor returns
    /// before onCollectBlock is raised.
    /// </summary>
    public void TryCollect(ActorBase _actor, int _dirx, int _diry)
    {
        if (_actor.Material == eMaterial.Memory || _actor.Material == eMaterial.Key)
        {
            m_owner.Inventory.AddItem(_actor);
        }
        else
        {
            if (m_owner.Inventory.CanAddItem(_actor))
            {
                m_owner.Inventory.AddItem(_actor);
                m_owner.Inventory.SelectedActor(_actor);

                Manager.feedback.play(FeedbackBank.psy.sucked, m_owner.getScreen(), m_owner.position, m_owner);
            }
            else
            {
                return;
            }
        }

        if (BtmMain.onCollectBlock != null)
        {
            BtmMain.onCollectBlock(_actor);
        }
    }

    /// <summary>
    /// Ignored while already being attracted. Only IAttractor actors can pull; the owner is snapped
    /// to the grid first so the pull starts from a cell centre.
    /// </summary>
    public bool DirectAttrack(ActorBase _attractor)
    {
        if (m_state == MovesHandlerState.eMHS_CanonAttract || m_state == MovesHandlerState.eMHS_CanonAttracted)
        {
            return false;
        }

        m_attractor = _attractor as IAttractor;
        if (m_attractor != null)
        {
            float posx = m_owner.x;
            float posy = m_owner.y;
            BtmGridUtil.SnapToGrid(ref posx, ref posy);
            m_owner.x = posx;
            m_owner.y = posy;
            m_owner.ForceSyncTransform();

            _goToState(MovesHandlerState.eMHS_CanonAttract);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Dragging an inventory item over the playfield turns Waiting into Rejecting, and stopping the
    /// drag turns it back.
    /// </summary>
    public void InventoryActorMovingOverPlayground(ActorBase actor)
    {
        if (m_state == MovesHandlerState.eMHS_Waiting)
        {
            _goToState(MovesHandlerState.eMHS_Rejecting);
        }
    }

    public void InventoryActorMovingOverPlaygroundStop()
    {
        if (m_state == MovesHandlerState.eMHS_Rejecting)
        {
            _goToState(MovesHandlerState.eMHS_Waiting);
        }
    }

    /// <summary>
    /// A drop in another column rejects toward that side; a drop in the owner's column does
    /// nothing.
    /// </summary>
    public void InventoryActorDroppedOverPlayground(ActorBase actor)
    {
        if (m_state == MovesHandlerState.eMHS_Rejecting || m_state == MovesHandlerState.eMHS_Waiting)
        {
            if (actor != null)
            {
                if (m_ownerGlobalCellID.x != m_cellID.x)
                {
                    InitiateInventoryRejecting(m_cellID.x > m_ownerGlobalCellID.x ? 1 : -1, 0, null);
                }
            }
        }
    }

    /// <summary>
    /// Frames left before Teleport may move the owner again; Update lowers it by one per frame.
    /// </summary>
    int m_teleportCoolDownFrame = 0;
    /// <summary>
    /// Moves the owner, re-registering it so its cell lookup is updated, and centres the camera,
    /// unless the cooldown is running. Any other state is then reset to Waiting. A cannon flight is
    /// restarted from the new spot, because re-entering CanonReject re-checks room and restarts the
    /// shield.
    /// </summary>
    public void Teleport(int _globalLi, int _globalCo)
    {
        if (m_teleportCoolDownFrame == 0)
        {
            float newposx, newposy;
            BtmGridUtil.SnapToGrid(_globalLi, _globalCo, out newposx, out newposy);
            m_owner.Unregister();
            m_owner.x = newposx;
            m_owner.y = newposy;
            m_owner.Register();

            m_teleportCoolDownFrame = 3;

            MainCamera.CenterCameraOnScreenContaining(newposx, newposy);
        }

        bool bWasCanonReject = m_state == MovesHandlerState.eMHS_CanonReject;

        if (m_state != MovesHandlerState.eMHS_Waiting)
        {
            anim.StopLastUberNode();
            _goToState(MovesHandlerState.eMHS_Waiting);
        }

        if (bWasCanonReject)
        {
            _goToState(MovesHandlerState.eMHS_CanonReject);
        }
    }

    /// <summary>
    /// Places the owner on the portal and plays the portal exit animation through the
    /// PortalExitGrab state.
    /// </summary>
    public void ExitPortalGrab(PortalExit _portal)
    {
        m_owner.x = _portal.x;
        m_owner.y = _portal.y;

        _goToState(MovesHandlerState.eMHS_PortalExitGrab);
    }

    public void OnStopBlock(BtmBlockBase _block, int _dirx, int _diry)
    {
        Manager.feedback.play(FeedbackBank.psy.choked, m_owner.getScreen(), m_owner.position, m_owner);
    }

    /// <summary>
    /// Cannon states and waiting inside a void block input.
    /// </summary>
    public bool IsBlockingInput()
    {
        return IsCanonStateRelated || m_state == MovesHandlerState.eMHS_WaitingInVoid;
    }

    public bool IsStandingState()
    {
        switch (State)
        {
            case MovesHandlerState.eMHS_Waiting:
            case MovesHandlerState.eMHS_Electrocuting:
            case MovesHandlerState.eMHS_DrawingFromPlayer:
            case MovesHandlerState.eMHS_Rejecting:
            case MovesHandlerState.eMHS_Collecting:
            case MovesHandlerState.eMHS_CollectingClassic:
            case MovesHandlerState.eMHS_WaitingAnimReject:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Hides the owner; after one second in WaitingForEntrance the Entrance state spawns the portal
    /// effect.
    /// </summary>
    public void MakePortalAppeareance()
    {
        _goToState(MovesHandlerState.eMHS_WaitingForEntrance);
    }

    /// <summary>
    /// Spawns the portal 0.5 units back in z under the level root and plays the portal exit
    /// animation backwards; entranceDone runs when it ends.
    /// </summary>
    private void _triggerEntrance()
    {
        PortalEntrance entrance = GameObject.Instantiate(m_owner.PortalEntrancePrefab, m_owner.VisualBase.transform.position + new Vector3(0f, 0f, 0.5f), Quaternion.identity) as PortalEntrance;
        entrance.transform.parent = BtmMain.Instance.LevelRootTR;
        entrance.MakeEntranceAndAutoDestroy(m_owner);

        anim.nodePortalExit.ResetState();
        anim.StopAll();
        anim.Play(anim.nodePortalExit, true, entranceDone, true, AnimationPlayerBase.AnimSense.Backward);

        Manager.feedback.play(FeedbackBank.block.startingVortexGrab, m_owner.getScreen(), m_owner.position, null);
    }

    /// <summary>
    /// When a level is validated for publishing, a screenshot is taken as soon as the entrance
    /// ends.
    /// </summary>
    void entranceDone()
    {
        if (m_owner.Level.Context == LevelContext.EditorValidateForPublishing)
        {
            Manager.screenshot.TakeLevelScreenshot(true, true);
        }

        anim.Play(anim.nodeIdle);
        _goToState(MovesHandlerState.eMHS_Waiting);
    }

    public void FrameLoaded()
    {
        _clearPath();
    }

    /// <summary>
    /// Draws the owner at z = 21 when it must appear under the playground; otherwise depth comes
    /// from DepthSorter.
    /// </summary>
    public void RecomputeDepth()
    {
        if (m_owner.VisualBase != null)
        {
            Vector3 newPos = m_owner.VisualBase.position;

            if (_displayUnderPlayground())
            {
                newPos.z = 21f;
            }
            else
            {
                DepthSorter.ComputeDepth(0, ref newPos, -0.5f, -0.5f);
            }

            m_owner.VisualBase.position = newPos;
        }
    }

    /// <summary>
    /// Under the playground means waiting in a void, or flying through a void-enterable block.
    /// </summary>
    private bool _displayUnderPlayground()
    {
        if (Level == null)
        {
            return false;
        }

        if (m_state == MovesHandlerState.eMHS_WaitingInVoid)
        {
            return true;
        }

        if (m_state == MovesHandlerState.eMHS_CanonReject)
        {
            ActorBase block = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, m_owner.GlobalLiID, m_owner.GlobalCoID);
            if (block != null && ActorBase.IsMaterialVoidEnterable(block.Material))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rewind is refused during a cannon flight.
    /// </summary>
    public bool IsInRewindIncompatibleState()
    {
        if (m_state == MovesHandlerState.eMHS_CanonReject)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A cannon pointing the same way as the current flight cannot attract the owner; any other
    /// case can.
    /// </summary>
    public bool CanBeAttractedBy(BtmBlockCanon btmBlockCanon)
    {
        if (m_canonDir.x == btmBlockCanon.OrientationDirX &&
            m_canonDir.y == btmBlockCanon.OrientationDirY &&
            State == MovesHandlerState.eMHS_CanonReject)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// When drawing ends, every tile aims for full alpha and scale. Drawing gets the wave highlight
    /// and other states the consume fade. The count is stored last so the next frame can detect a
    /// new or changed path.
    /// </summary>
    void _updatePathHilight()
    {
        if (lastMoveHandlerState != m_state)
        {
            if (lastMoveHandlerState == MovesHandlerState.eMHS_DrawingFromPlayer)
            {
                // Consuming the tiles -> restore scale and alpha.
                // Note alpha will be updated later on.
                _setAlphaTarget(1f);
                _setScaleTarget(1f);
            }
            lastMoveHandlerState = m_state;
        }

        if (m_state == MovesHandlerState.eMHS_DrawingFromPlayer)
        {
            _updateDrawingFromPlayerHilight();
        }
        else
        {
            _updateConsumingHilight();
        }

        _updateAlpha();
        _updateScale();

        lastMoveTileCount = m_movePath.Count;
    }

    /// <summary>
    /// Sets the same scale target on every path tile; no-op on an empty path.
    /// </summary>
    void _setScaleTarget(float _target)
    {
        if (m_movePath.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_movePath.Count; ++i)
        {
            BtmMoveTile tile = m_movePath[i];
            tile.setScaleTarget(_target);
        }
    }

    void _setAlphaTarget(float _target)
    {
        if (m_movePath.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_movePath.Count; ++i)
        {
            BtmMoveTile tile = m_movePath[i];
            tile.setAlphaTarget(_target);
        }
    }

    /// <summary>
    /// Consumption uses its own fade speed. The per-frame factor is clamped to at most 0.99.
    /// </summary>
    void _updateAlpha()
    {
        if (m_movePath.Count == 0)
        {
            return;
        }

        float speed = m_state == MovesHandlerState.eMHS_ConsumePath ?
            GameplayTable.MoveTileConsumeAlphaTargetSpeed :
            GameplayTable.MoveTileAlphaTargetSpeed;

        float moveTime = Mathf.Clamp(Time.deltaTime * speed, 0, 0.99f);
        for (int i = 0; i < m_movePath.Count; ++i)
        {
            BtmMoveTile tile = m_movePath[i];
            tile.updateAlpha(moveTime);
        }
    }

    /// <summary>
    /// The silhouette, the last tile, pulses its scale on its own. While drawing, each tile follows
    /// a scale wave keyed by its index; otherwise tiles ease back to scale 1. The wave position
    /// wraps over the tile count.
    /// </summary>
    void _updateScale()
    {
        if (m_movePath.Count == 0)
        {
            return;
        }

        float deltaScale = GameplayTable.MoveTileScaleTargetSpeed * Time.deltaTime;
        float moveTime = Mathf.Clamp(Time.deltaTime * deltaScale, 0, 0.99f);

        bool drawing = m_state == MovesHandlerState.eMHS_DrawingFromPlayer;

        // Update the silhouette, always the last one in the list, separately:
        BtmMoveTile silhouette = m_movePath[m_movePath.Count - 1];
        silhouette.updateSinScale(GameplayTable.MoveTileSilouhetteMinMaxScale, GameplayTable.MoveTileSilouhetteSpeedScale);

        // And update the pending move tiles:
        for (int i = 0; i < m_movePath.Count; ++i)
        {
            BtmMoveTile tile = m_movePath[i];

            if (drawing)
            {
                tile.updateScaleTarget(propagationScaleDistance, i, i+1, GameplayTable.MoveTileScaleMagnetDist, GameplayTable.MoveTileScaleTargetMax);
            }
            else
            {
                tile.setScaleTarget(1.0f);
                tile.updateScale(moveTime);
            }
        }

        propagationScaleDistance += (Time.deltaTime * GameplayTable.MoveTileScalePropagationSpeed);
        propagationScaleDistance = propagationScaleDistance % m_movePath.Count;
    }

    /// <summary>
    /// Gives the first tiles rising alpha targets. Example: three or more tiles get 0, 1/3 and 2/3;
    /// two tiles get 0 and 0.5.
    /// </summary>
    void _updateConsumingHilight()
    {
        if (m_movePath.Count == 0)
        {
            return;
        }

        // Only modify the 3 closest tiles, the others must stay hidden.
        int maxIndex = Mathf.Min(m_movePath.Count, 3);

        float ratio = 1.0f / maxIndex;
        for (int i = 0; i < maxIndex; ++i)
        {
            m_movePath[i].setAlphaTarget(i * ratio);
        }
    }

    /// <summary>
    /// The first tiles of a new path start the alpha wave from 0. A later change in tile count sets
    /// the wave to 1, so every tile aims for full alpha at once, and alphas restart from 0. The
    /// wave then advances and each tile i reacts inside its share, i/n to (i+1)/n.
    /// </summary>
    void _updateDrawingFromPlayerHilight()
    {
        if (m_movePath.Count == 0)
        {
            return;
        }

        if (lastMoveTileCount != m_movePath.Count)
        {
            if (lastMoveTileCount == 0)
            {
                // We are starting the propagation of the tiles.
                // Reset timers.
                propagationAlphaTime = 0f;
                propagationScaleDistance = 0f;

                for (int i = 0; i < m_movePath.Count; ++i)
                {
                    BtmMoveTile tile = m_movePath[i];
                    tile.resetAlpha(0f);
                }
            }
            else
            {
                // Something has changed and we need to reset the current alpha...
                propagationAlphaTime = 1f;

                for (int i = 0; i < m_movePath.Count; ++i)
                {
                    BtmMoveTile tile = m_movePath[i];
                    tile.resetAlpha(0f);
                }
            }
        }

        propagationAlphaTime += Time.deltaTime * GameplayTable.MoveTileAlphaPropagationSpeed;

        float ratio = 1f / m_movePath.Count;

        for (int i = 0; i < m_movePath.Count; ++i)
        {
            BtmMoveTile tile = m_movePath[i];
            tile.updateAlphaTarget(Mathf.Clamp(propagationAlphaTime, 0.0f, 1.0f), i * ratio, (i + 1) * ratio);
        }
    }

    /// <summary>
    /// Values compared throughout the handler; only the transitions refused in _transitionExists
    /// are blocked.
    /// </summary>
    public enum MovesHandlerState
    {
        eMHS_Empty,
        eMHS_WaitingForEntrance,
        eMHS_Entrance,
        eMHS_Waiting,
        eMHS_Electrocuting,
        eMHS_PostElectrocuting,
        eMHS_WaitingEnterHandleEnd,
        eMHS_DrawingFromPlayer,
        eMHS_Rejecting,
        eMHS_ConsumePath,
        eMHS_Collecting,
        eMHS_CollectingClassic,
        eMHS_CenteringCamera,
        eMHS_CanonReject,
        eMHS_CanonAttract,
        eMHS_CanonAttracted,
        eMHS_CanonVoidReject,
        eMHS_WaitingInVoid,
        eMHS_WaitingAnimReject,
        eMHS_PortalExitGrab,
    }
}
