/*
 * Implements a multi-cell block that shrinks one size step per frame in which it is hit, and turns
 * into a walking slime after its tiny shrink animation ends. Hits arrive through OnContact or
 * SlideDestroy and go to _onContact, which only records a flag and a position. TacUpdate then
 * calls _handleEvolution, which unregisters the old footprint, moves to the next state through
 * _goToState (collider, animation, loop sound) and registers the smaller footprint. Registration
 * writes this same actor into every cell of its shape. Save and Load archive only the size state
 * and the alive flag.
 */
using UnityEngine;
using System;

public class BtmBlockBigMama : BtmBlockBase
{
    /// <summary>
    /// Door items count as a hit even with zero direction, and they are never eaten.
    /// </summary>
    private const int DoorItemID = BtmBlockPalette.DoorItemID;
    private const int PsychobotID = BtmBlockPalette.PsychobotID;

    public BigMamaAnimationPlayer   anim = null;
    /// <summary>
    /// Handle for the looping sleep sound. It is created by the first looping state and stopped
    /// through ref when TinySize or RegularSlime is reached.
    /// </summary>
    private FeedbackManager.LoopInstance m_loopHandler = null;
    /// <summary>
    /// Created dead in Start and only made alive in setupWalkingSlime.
    /// </summary>
    private Slime m_mamaSlime = null;

    /// <summary>
    /// Size step that drives the collider, the grid footprint, the depth offset and the loop pitch.
    /// </summary>
    BigManaState            m_mamaState = BigManaState.MaxSize;

    /// <summary>
    /// Set by _onContact and cleared by TacUpdate, so several hits in one frame still give a single
    /// shrink step. _goToState also reads it to decide whether to play the contact sound.
    /// </summary>
    bool                    m_bContactThisFrame = false;
    Vector3                 m_contactPosition;

    public override bool AllowContactSplashWith(ActorBase _actor)
    {
        return false;
    }

    /// <summary>
    /// For a Psychobot, this acts only while the bot waits for its reject animation. The bot's
    /// selected inventory block is passed to _onContact with forced overlap and a horizontal
    /// direction taken from facingRight. Any other actor is treated as a sliding block and uses its
    /// own Dirx and Diry. Both paths skip dead blocks and blocks already queued for gameplay
    /// destruction. The method always returns false.
    /// </summary>
    public override bool SlideDestroy(ActorBase _from)
    {
        if(_from != null && _from.ID == PsychobotID) // Psychobot sliding destroy
        {
            Psychobot bot = (Psychobot)_from;

            if (bot.MovesHandlerState == BtmMovesHandler.MovesHandlerState.eMHS_WaitingAnimReject)
            {
                ActorBase block = bot.Inventory.SelectedActor();
                BtmBlockBase blockTo = block as BtmBlockBase;

                if (blockTo != null && blockTo.isAlive && !m_level.WillBeGppDestroy(blockTo))
                {
                    blockTo.Level = Level;
                    _onContact(blockTo, bot.facingRight ? 1 : -1, 0, true);
                }
            }
        }
        else // 2s2 sliding destroy
        {
            BtmBlockBase block = _from as BtmBlockBase;

            if (block != null && block.isAlive && !m_level.WillBeGppDestroy(block))
            {
                _onContact(block, block.Dirx, block.Diry);
            }
        }

        return false;
    }

    protected virtual void OnDrawGizmosSelected()
    {
        _drawGizmo(Color.green);
    }

    /// <summary>
    /// Draws a wire cube on each cell in the 18x18 window of offsets -9..8 that the level reports
    /// as held by this actor, so the gizmo shows the footprint that is actually registered.
    /// </summary>
    protected void _drawGizmo(Color _color)
    {
        // let's draw our absolute collider !
        Gizmos.color = _color;

        Vector3 pos = Vector3.zero;
        Vector3 size = Vector3Extensions.uniform(1.05f);

        const int closeCheckSize = 9;
        for (int liOffset = -closeCheckSize; liOffset < closeCheckSize; liOffset++)
        {
            for (int coOffset = -closeCheckSize; coOffset < closeCheckSize; coOffset++)
            {
                int li = GlobalLiID + liOffset;
                int co = GlobalCoID + coOffset;

                ActorBase actor = m_level.GetActorAt(this.m_layer, li, co);

                if (actor == this)
                {
                    BtmGridUtil.SnapToGrid(li, co, out pos.x, out pos.y);
                    Gizmos.DrawWireCube(pos, size);
                }
            }
        }
    }

    public override bool UseIsometricPicking() 
    {
        return false;
    }

    public override void Start()
    {
        // In edit mode there is no state setup or slime, but the animation callbacks below are
        // still wired.
        if(m_level != null && !m_level.IsInEditMode())
        {
            // force state change !
            m_mamaState = BigManaState.Unknown;
            _goToState(BigManaState.MaxSize);

            // create corresponding slime !
            m_mamaSlime = BtmFactory.CreateActor(BtmBlockPalette.SlimeMamaID, this.x, this.y, m_level, BtmLayer.eBtmLayerType.BLT_Player, true, false) as Slime;
            m_mamaSlime.isAlive = false;
            m_mamaSlime.RewindRegisterSelfAndBlock();
        }
		anim.Owner = this;
        anim.shrinkStart = OnShrinkStart;
        anim.shrinkDone = OnShrinkDone;

        base.Start();
    }

    protected override void TacUpdate()
    {
        base.TacUpdate();

        // _handleEvolution runs before the flag is cleared, so _goToState still sees the hit and
        // plays the contact sound.
        if (m_bContactThisFrame)
        {
            _handleEvolution();
            m_bContactThisFrame = false;
        }
		
		anim.ExternalUpdate();
    }

    /// <summary>
    /// Unregister must come before the state change because _registerSurroundingBlocks sizes its
    /// loops from m_mamaState. Otherwise the old, larger footprint would stay in the grid. TinySize
    /// and later states have no case, so further hits do nothing here.
    /// </summary>
    protected void _handleEvolution()
    {
         switch (m_mamaState)
        {
            case BigManaState.MaxSize:
                Unregister();
                _goToState(BigManaState.MediumSize);
                Register();
                break;
            case BigManaState.MediumSize:
                Unregister();
                _goToState(BigManaState.SmallSize);
                Register();
                break;
            case BigManaState.SmallSize:
                Unregister();
                _goToState(BigManaState.TinySize);
                Register();
                break;
        }
    }

	public void OnShrinkStart(BigManaState _state)
	{
	}
	
    /// <summary>
    /// The animation player calls this at the end of each shrink. Only the tiny step leads on to
    /// the slime.
    /// </summary>
    public void OnShrinkDone(BigManaState _state)
    {
        if(_state == BigManaState.TinySize)
            bigMamaBecameRegular();
    }

    /// <summary>
    /// An equal state only replays the animation instantly and changes nothing else. The collider
    /// sizes 7, 5, 3 and 1 with centers 3, 2, 1 and 0 match the footprint: for MaxSize the half
    /// size is 3, giving 2*3+1 = 7 columns and rows 0..6 with row 3 at the middle.
    /// </summary>
    protected void _goToState(BigManaState _state, bool _bInstant = false)
    {
        if (m_mamaState == _state)
        {
            anim.GoTo(_state, true);
            return;
        }

        bool looping = true;

        switch (_state)
        {
            case BigManaState.MaxSize:
                {
                    m_collider.Size = new Vector2(7f, 7f);
                    m_collider.Center = new Vector2(0f, 3f);
					// MaxSize always snaps its animation, whatever _bInstant is.
					anim.GoTo(_state, true);
                }
                break;
            case BigManaState.MediumSize:
                {
                    m_collider.Size = new Vector2(5f, 5f);
                    m_collider.Center = new Vector2(0f, 2f);
					anim.GoTo(_state, _bInstant);
                }
                break;
            case BigManaState.SmallSize:
                {
                    m_collider.Size = new Vector2(3f, 3f);
                    m_collider.Center = new Vector2(0f, 1f);
					anim.GoTo(_state, _bInstant);
                }
                break;

            case BigManaState.TinySize:
                {
                    m_collider.Size = new Vector2(1f, 1f);
                    m_collider.Center = new Vector2(0f, 0f);
					anim.GoTo(_state, _bInstant);
                    
                    looping = false;
                }
                break;
            
            case BigManaState.RegularSlime:
                {
                    m_collider.Size = new Vector2(1f, 1f);
                    m_collider.Center = new Vector2(0f, 0f);
					anim.GoTo(_state, _bInstant);
                    
                    looping = false;
                }
                break;
        }

        #region Sound

        if (looping)
        {
            // Only the first looping state starts the sound. Later steps only change its pitch.
            if (m_loopHandler == null)
            {
                m_loopHandler = Manager.feedback.play(FeedbackBank.block.bigMamaSleep, getScreen(), position, this);
            }

            if (m_loopHandler != null && m_loopHandler.audio != null && m_loopHandler.audio.needExternalPitchUpdate)
            {
                switch(_state)
                {
                    case BigManaState.MaxSize:
                        m_loopHandler.audio.externalPitchCurveUpdate(0f);
                        break;
                    case BigManaState.MediumSize:
                        m_loopHandler.audio.externalPitchCurveUpdate(0.5f);
                        break;
                    case BigManaState.SmallSize:
                        m_loopHandler.audio.externalPitchCurveUpdate(1f);
                        break;
                    default:
                        m_loopHandler.audio.externalPitchCurveUpdate(1f);
                        break;
                }
            }
        }
        else
        {
            if (m_loopHandler != null)
            {
                Manager.feedback.stop(ref m_loopHandler);
            }
        }

        // Instant changes, such as from Load or Start, never play the contact sound.
        if (!_bInstant)
        {
            if (m_bContactThisFrame)
            {
                Manager.feedback.play(FeedbackBank.block.bigMamaBlockContact, getScreen(), m_contactPosition + new Vector3(0, 0, -1), this);
            }
        }
        #endregion

        // The state is stored last, so the checks above compare against the previous state.
        m_mamaState = _state;
    }

    /// <summary>
    /// AllowRegister(false) after destruction keeps any later Register call from writing the
    /// footprint back.
    /// </summary>
    protected void bigMamaBecameRegular()
    {
        GppDestroy();
        AllowRegister(false);

        // setup walking slime !
        setupWalkingSlime();
    }

    /// <summary>
    /// Places the slime on this block's position with unit scale and starts it walking.
    /// </summary>
    protected void setupWalkingSlime()
    {
        // setup slime !
        m_mamaSlime.x = x;
        m_mamaSlime.y = y;
        m_mamaSlime.sx = 1;
        m_mamaSlime.sy = 1;
        m_mamaSlime.isAlive = true;
        m_mamaSlime.GoToState(Character.eMoveState.Walking);
    }

    /// <summary>
    /// A point overlaps only if it lies in the base box with no inflation and its cell, taken as an
    /// offset from the base cell, is not carved out of the shape. Example at MaxSize: a point 5
    /// rows and 3 columns off gives (5,3), which is rejected.
    /// </summary>
    public override bool Overlap(float _x, float _y, float _inflateFactorAABBx, float _inflateFactorAABBy)
    {
        if (!base.Overlap(_x, _y, 0f, 0f))
        {
            return false;
        }

        int li = 0;
        int co = 0;
        //get cell id
        BtmGridUtil.GetCellID(_x, _y, out li, out co);
        li -= GlobalLiID;
        co -= GlobalCoID;

        return allowOffsetRegistration(li, co);
    }

    /// <summary>
    /// A Psychobot never overlaps. Other actors are tested by their position alone, and the inflate
    /// factors are ignored.
    /// </summary>
    public override bool Overlap(ActorBase _other, float _inflateFactorAABBx, float _inflateFactorAABBy)
    {
        if (_other.ID == PsychobotID)
        {
            return false;
        }

        return Overlap(_other.x, _other.y, 0f, 0f);
    }

    /// <summary>
    /// Half width h of the footprint, which spans rows 0..2h and columns -h..h around the base
    /// cell.
    /// </summary>
    private int _getAdditionnalHalfSizeDependingState()
    {
        switch (m_mamaState)
        {
            case BigManaState.MaxSize:
                return 3;
            case BigManaState.MediumSize:
                return 2;
            case BigManaState.SmallSize:
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Removes corner cells from the square shape. MaxSize drops column 3 at rows 4 to 6, plus
    /// (6,2) and (6,-3). MediumSize drops (4,2) and (4,-2). Smaller states keep their full square.
    /// </summary>
    protected bool allowOffsetRegistration(int _offsetLi, int _offsetCo)
    {
        switch (m_mamaState)
        {
            case BigManaState.MaxSize:
                {
                    if (_offsetCo == 3 && _offsetLi >= 4)
                    {
                        return false;
                    }

                    if (_offsetCo == 2 && _offsetLi == 6)
                    {
                        return false;
                    }

                    if (_offsetCo == -3 && _offsetLi == 6)
                    {
                        return false;
                    }
                }
                break;
            case BigManaState.MediumSize:
                {
                    if (_offsetCo == 2 && _offsetLi == 4)
                    {
                        return false;
                    }

                    if (_offsetCo == -2 && _offsetLi == 4)
                    {
                        return false;
                    }
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Writes or removes each footprint cell by moving x, y and m_globalCellID onto that cell,
    /// calling the level, and then restoring them. The base cell (0,0) is skipped in both loops:
    /// when unregistering it is removed first, and when registering it is added last from the
    /// restored position.
    /// </summary>
    protected void _registerSurroundingBlocks(bool _bRegister)
    {
        if (m_level != null)
        {
            int additionalHalfSize = _getAdditionnalHalfSizeDependingState();

            int li_start = 0;
            int li_end = 2 * additionalHalfSize;

            int co_start = -additionalHalfSize;
            int co_end = additionalHalfSize;

            // In edit mode, placing the block first destroys whatever occupies its other footprint
            // cells.
            if (m_level.IsInEditMode() && _bRegister)
            {
                // Destroy edit register
                for (int li_offset = li_start; li_offset <= li_end; li_offset++)
                {
                    for (int co_offset = co_start; co_offset <= co_end; co_offset++)
                    {
                        if (li_offset == 0 && co_offset == 0)
                        {
                            continue;
                        }

                        if (!allowOffsetRegistration(li_offset, co_offset))
                        {
                            continue;
                        }

                        // this will destroy element !
                        m_level.EditorDestroyAt(m_layer, GlobalLiID + li_offset, GlobalCoID + co_offset, this);
                    }
                }
            }

            if (_bRegister == false)
            {
                // remove test register
                m_level.UnregisterActor(this);
            }

            float xpos = x;
            float ypos = y;
            // Column is in x and row is in y. Both are saved so the base cell can be restored
            // after the loop.
            int oldCoId = m_globalCellID.x;
            int oldLiId = m_globalCellID.y;

            for (int li_offset = li_start; li_offset <= li_end; li_offset++)
            {
                for (int co_offset = co_start; co_offset <= co_end; co_offset++)
                {
                    if (li_offset == 0 && co_offset == 0)
                    {
                        continue;
                    }

                    if (!allowOffsetRegistration(li_offset, co_offset))
                    {
                        continue;
                    }

                    // change test part
                    x = xpos + co_offset;
                    y = ypos + li_offset;
                    m_globalCellID.x = oldCoId + co_offset;
                    m_globalCellID.y = oldLiId + li_offset;

                    if (_bRegister)
                    {
                        // re-register block as it normally is !
                        m_level.RegisterActor(this);
                    }
                    else
                    {
                        // remove test register
                        m_level.UnregisterActor(this);
                    }
                }
            }

            // restore test part for normal block !
            m_globalCellID.x = oldCoId;
            m_globalCellID.y = oldLiId;
            x = xpos;
            y = ypos;

            if (_bRegister)
            {
                m_level.RegisterActor(this);
            }
        }
    }

    /// <summary>
    /// BigMamaCount tracks registered instances. The m_bRegistered guard keeps each increment
    /// matched by exactly one decrement in _unregister.
    /// </summary>
    protected override void _register()
    {
        if (m_bAllowRegister && !m_bRegistered)
        {
            BtmBlockManager.BigMamaCount++;
            _registerSurroundingBlocks(true);
            m_bRegistered = true;
        }
    }

    protected override void _unregister()
    {
        if (m_bRegistered)
        {
            BtmBlockManager.BigMamaCount--;
            _registerSurroundingBlocks(false);
            m_bRegistered = false;
        }
    }

    protected override void _recomputeDepthPositionning()
    {
        if (VisualBase != null)
        {
            if (m_level != null)
            {
                var newPosition = m_position;
                // Larger states get a bigger depth offset on the first axis. Example: MaxSize uses
                // -0.6 - 3 = -3.6, and TinySize uses -0.6.
                DepthSorter.ComputeDepth(0, ref newPosition, -0.6f - _getAdditionnalHalfSizeDependingState(), -0.6f);
                m_shakePosition.z = newPosition.z;
                VisualBase.localPosition = m_shakePosition;
            }
            else
            {
                m_shakePosition.z = m_position.z;
                VisualBase.localPosition = m_shakePosition;
            }
        }
    }

    /// <summary>
    /// Only the base cell reports as saveable, so the multi-cell footprint is stored once.
    /// </summary>
    public override bool CanBeSavedAt(int liLocal, int coLocal)
    {
        BtmCellID localCellID;
        BtmGridUtil.GlobalCellIDtoLocalCellID(m_level, this.GlobalCoID, this.GlobalLiID, out localCellID);

        // allow save if we're at the base position
        if (localCellID.y == liLocal && localCellID.x == coLocal)
        {
            return true;
        }

        return false;
    }

    public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        _onContact(_actorContact, _dirx, _diry);
    }

    /// <summary>
    /// For a Psychobot, a hit counts only while its move handler is or was in a cannon state. Its
    /// direction is replaced by the sign of its move deltas, and the hit needs an overlap (or
    /// forced overlap) and a nonzero direction. For a block, a hit counts outside edit mode when
    /// its direction is nonzero or it is a door. Non-door blocks that are not always static are
    /// destroyed at frame end, while a door causes a shrink and survives.
    /// </summary>
    private void _onContact(ActorBase _actorContact, int _dirx, int _diry, bool _bforceOverlap = false)
    {
        if (_actorContact != null && _actorContact.ID == PsychobotID)
        {
            // force dir according to the move
            Psychobot bot = (Psychobot)_actorContact;
            if (bot.MoveHandler.IsCanonStateRelated || bot.MoveHandler.WasCanonStateRelated)
            {
                _dirx = 0;
                if (bot.MoveDx != 0)
                {
                    _dirx = bot.MoveDx > 0 ? 1 : -1;
                }

                _diry = 0;
                if (bot.MoveDy != 0)
                {
                    _diry = bot.MoveDy > 0 ? 1 : -1;
                }

                if (_bforceOverlap || OverlapRay(_actorContact, _dirx, _diry, 0))
                {
                    if (_dirx != 0 || _diry != 0)
                    {
                        bot.MoveHandler.CheckCanonRoom();
                        m_bContactThisFrame = true;
                        m_contactPosition = _actorContact.position;
                    }
                }
            }
        }
        else if (_actorContact is BtmBlockBase)
        {
            BtmBlockBase otherBlock = (BtmBlockBase)_actorContact;

            if (_bforceOverlap || OverlapRay(_actorContact, _dirx, _diry, 0))
            {
                if (!m_level.IsInEditMode())
                {
                    if (_dirx != 0 || _diry != 0 || otherBlock.ID == DoorItemID)
                    {
                        m_bContactThisFrame = true;
                        m_contactPosition = _actorContact.position;

                        // eat the block
                        if (otherBlock.ID != DoorItemID)
                        {
                            if (_actorContact.AlwaysStatic == false)
                            {
                                _actorContact.GppDestroyEndFrame();
                            }
                        }
                    }
                }
            }
        }
    }

    public class FrameArchive
    {
        public BigManaState m_mamaState;
        public bool isAlive;

        /// <summary>
        /// Size counts 1 for the state and 4 for the flag.
        /// </summary>
        public static int sizeOf { get { return 1 + 4; } }
    }
    public override bool useArchive { get { return true; } }
    public override Type archiveType { get { return typeof(FrameArchive); } }
    public override int sizeOf { get { return FrameArchive.sizeOf; } }
    public override object Save()
    {
        // A block held in an inventory saves no frame.
        if (isInInventory)
        {
            return null;
        }

        FrameArchive frame = new FrameArchive()
        {
            isAlive = isAlive,
            m_mamaState = m_mamaState
        };

        return frame;
    }

    /// <summary>
    /// AllowRegister runs first so that Register can work for a live block. The state is applied
    /// instantly, so no contact sound plays, and an equal state only replays the animation.
    /// </summary>
    public override void Load(object _frame)
    {
        FrameArchive frame = (FrameArchive)_frame;

        isAlive = frame.isAlive;
        AllowRegister(isAlive);

        _goToState(frame.m_mamaState, true);

        if (isAlive)
        {
            Register();
        }
    }
}
