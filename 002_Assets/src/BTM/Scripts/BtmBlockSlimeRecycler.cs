/*
 * A grid block that takes in an adjacent slime or slime block from one of its two transform sides,
 * holds it, and after a timed shake pushes it out through the other side as the opposite form.
 * Contact callbacks and block-move queries go through _canAttract, and _attract then queues the
 * actor and works out the reject side. TacLateUpdate advances the state timers, clears stale avoid
 * entries, tries the pending rejection, resolves the queued attraction and animates the circle
 * trails. The usual cycle is Empty, Attracting, Full, ReadyToReject, Cooldown and back to Empty,
 * and Save/Load snapshot that cycle into a FrameArchive.
 */
using System;

public class BtmBlockSlimeRecycler : BtmBlockBase, IAttractor, IBlockMoveHandler
{
    #region Inner Enum
    /// <summary>
    /// _goToState moves between these states, and each TacLateUpdate moves on only from Full or
    /// Cooldown. New actors are accepted only in Empty, and HandleEnter refuses them in Full and
    /// ReadyToReject.
    /// </summary>
    public enum eRecyclerState
    {
        Empty,
        Attracting,
        Full,
        ReadyToReject,
        Cooldown,
    }
    #endregion

    #region Constants
    /// <summary>
    /// Compared against ActorBase.ID. SlimeID actors are cast to Slime and SlimeBlockID actors to
    /// BtmBlockSlime throughout.
    /// </summary>
    private const int SlimeID = 17;
    private const int SlimeBlockID = 3;
    #endregion

    #region Serialized Members
    /// <summary>
    /// Copied into m_transformAnchors in Awake, indexed by eDirection.
    /// </summary>
    public UnityEngine.Transform AnchorN;
	public UnityEngine.Transform AnchorS;
	public UnityEngine.Transform AnchorE;
	public UnityEngine.Transform AnchorW;
    /// <summary>
    /// Shown only while an actor is inside, with its animation chosen from that actor's element in
    /// _checkSlimeInsideTexture.
    /// </summary>
    public tk2dAnimatedSprite SlimeInside;
    public tk2dAnimatedSprite SlimeInsideEye;
    /// <summary>
    /// Each entrance sprite is enabled when West (left) or North (top) is one of the two transform
    /// sides.
    /// </summary>
    public tk2dSprite EntranceLeft;
    public tk2dSprite EntranceTop;
    public CircleTrailItem CircleTrailItemPrefab;
    #endregion

    #region Members
    /// <summary>
    /// Actor picked during a contact or block-move callback and attracted at the next
    /// TacLateUpdate. While it is set, _attract ignores the same actor again.
    /// </summary>
    private ActorBase m_attractDeferred;
    private ActorBase m_actorInside;
    private BtmBlockSlimeRecycler.eRecyclerState m_recyclerState = BtmBlockSlimeRecycler.eRecyclerState.Empty;
    /// <summary>
    /// Neighbour offset of m_rejectDir, with x as the column step and y as the line step, kept in
    /// sync by _setRejectDir.
    /// </summary>
    private Point2 m_rejectDirOffset;
    /// <summary>
    /// Offset of the side the actor came from. _realAttract snaps a slime block onto that cell
    /// before attracting it.
    /// </summary>
    private Point2 m_attractDirOffset;
    /// <summary>
    /// Horizontal walking sign handed to TransformIntoSlime. _reject uses it only when the reject
    /// side is vertical, because a horizontal side supplies its own x offset.
    /// </summary>
    private int m_rejectWalkingDir;
    /// <summary>
    /// Actor recently rejected, should not attract it
    /// indexed by dir
    /// </summary>
    private ActorBase[] m_avoidActor = new ActorBase[4]; 
    /// <summary>
    /// circle trail around this element, indexed by dir
    /// </summary>
    private CircleTrail[] m_circleTrail = new CircleTrail[4];
    /// <summary>
    /// Filled in Awake from the four serialized anchors, indexed by eDirection.
    /// </summary>
    private UnityEngine.Transform[] m_transformAnchors = new UnityEngine.Transform[4];
    // Cooldown before going back to empty state
    private float m_coolDownRemaining;
    /// <summary>
    /// Hidden in the inspector and edited through TransformDir1/TransformDir2, so every change also
    /// refreshes the entrance sprites and the edit-mode trails.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    eDirection m_transformDir1;
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    eDirection m_transformDir2 = eDirection.South;
    /// <summary>
    /// Unknown means there is nothing to push out, and _checkReject does nothing.
    /// </summary>
    private eDirection m_rejectDir = eDirection.Unknown;
    /// <summary>
    /// Set to the attracted actor's position in _realAttract, whether or not the attraction
    /// succeeded.
    /// </summary>
    private UnityEngine.Vector2 m_attractionSource = UnityEngine.Vector2.zero;
    #endregion

    #region IAttractor

    /// <summary>
    /// The anchor is always this block's own position, whatever the requester.
    /// </summary>
    float IAttractor.GetAnchorX(ActorBase _requester)
    {
        return this.position.x;
    }
    float IAttractor.GetAnchorY(ActorBase _requester)
    {
        return this.position.y;
    }
    void IAttractor.SetAttractionSource(float _x, float _y)
    {
        m_attractionSource.x = _x;
        m_attractionSource.y = _y;
    }
    float IAttractor.GetAttractionSourceX()
    {
        return m_attractionSource.x;
    }
    float IAttractor.GetAttractionSourceY()
    {
        return m_attractionSource.y;
    }

	/// <summary>
	/// The attracted actor arrives here. HandleEnter stores it again and switches to Full unless
	/// the state is already Full or ReadyToReject, so clearing it first leaves no actor inside when
	/// HandleEnter refuses.
	/// </summary>
	void IAttractor.Collect(ActorBase _actor, int _dirx, int _diry)
	{
        if (this.m_actorInside == _actor)
        {
            this._setActorInside(null);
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
    /// Offsets are always zero. A move is claimed only when _canAttract accepts the block, and
    /// HandleBlockMove then just queues it.
    /// </summary>
    bool IBlockMoveHandler.CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
    {
        _dirx = 0;
        _diry = 0;
        if (_canAttract(_block))
        {
            return true;
        }
        return false;
    }

    void IBlockMoveHandler.HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
    {
        _attract(_block);
    }

    #endregion

    /// <summary>
    /// The setter refreshes the entrance sprites and, in edit mode, rebuilds the circle trails for
    /// the new pair of sides.
    /// </summary>
    [BtmEditorData("TransformDir1", typeof(ActorBase.GenericDirectionFilter))]
    public eDirection TransformDir1
    {
        get { return this.m_transformDir1; }
        set
        {
            m_transformDir1 = value;
            _onTransformDirchanged();
        }
    }

    [BtmEditorData("TransformDir2", typeof(ActorBase.GenericDirectionFilter))]
    public eDirection TransformDir2
    {
        get { return this.m_transformDir2; }
        set
        {
            m_transformDir2 = value;
            _onTransformDirchanged();
        }
    }

    #region Methods
    public override void Awake()
    {
        base.Awake();
        m_transformAnchors[(int)eDirection.North] = AnchorN;
        m_transformAnchors[(int)eDirection.South] = AnchorS;
        m_transformAnchors[(int)eDirection.East] = AnchorE;
        m_transformAnchors[(int)eDirection.West] = AnchorW;
    }

    /// <summary>
    /// In the editor the block registers for EditorUpdate, and in play it registers as a block-move
    /// handler so that moving blocks query CanHandleBlockMove. Trails are built in both cases when
    /// a level is present.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (null != m_level)
        {
            if (m_level.IsInEditMode())
            {
                m_level.RegisterEditorUpdate(this);
            }
            else
            {
                m_level.BlockManager.AddBlockMoveHandler(this);
            }
            _createCircleTrails();
            _checkSlimeInsideTexture();
        }
        _onTransformDirchanged();
    }

    public override void EditorUpdate()
    {
        _updateCircleTrails();
    }

    protected override bool needTacLateUpdate()
    {
        return true;
    }

    /// <summary>
    /// Timers run first, so a Full recycler whose time has just run out can reject in the same
    /// frame. The attraction queued by earlier callbacks is resolved after rejection, and the
    /// trails refresh last.
    /// </summary>
    protected override void TacLateUpdate()
    {
        _updateDependingState();
        _checkAvoid();
        _checkReject();
        _checkAttract();
        _updateCircleTrails();
    }

    /// <summary>
    /// Trail visibility is re-evaluated only while Empty. In any other state the trails stay hidden
    /// from _onEnterState, while trails that are still visible keep animating.
    /// </summary>
    private void _updateCircleTrails()
    {
        if (BtmBlockSlimeRecycler.eRecyclerState.Empty == m_recyclerState)
        {
            _updateTrailVisibility(m_transformDir1);
            if (m_transformDir1 != m_transformDir2)
            {
                _updateTrailVisibility(m_transformDir2);
            }
        }
        for (int i = 0; i < 4; ++i)
        {
            if (null != m_circleTrail[i] && m_circleTrail[i].Visible)
            {
                m_circleTrail[i].Update();
            }
        }
    }

    /// <summary>
    /// Shows the trail only when the neighbour cell on that side is free on both this block's layer
    /// and the player layer. It relies on _createCircleTrails having built a trail for each
    /// transform side.
    /// </summary>
    private void _updateTrailVisibility(eDirection _dir)
    {
        if (null == m_level.GetActorAround(m_layer, this, _dir) &&
            null == m_level.GetActorAround(BtmLayer.eBtmLayerType.BLT_Player, this, _dir))
        {
            m_circleTrail[(int)_dir].Show();
        }
        else
        {
            m_circleTrail[(int)_dir].Hide();
        }
    }

    /// <summary>
    /// Only queues the actor. The real attraction happens in _checkAttract during the next
    /// TacLateUpdate, which lets all contacts of the frame be handled first.
    /// </summary>
    private void _attract(ActorBase _actor)
    {
        if (m_level.IsInEditMode())
        {
            return;
        }
        if (BtmBlockSlimeRecycler.eRecyclerState.Empty != m_recyclerState)
        {
            return;
        }
        if (SlimeID != _actor.ID && !_actor.IsPlayerCollectable())
        {
            return;
        }
        if (m_attractDeferred == _actor)
        {
            return;
        }

        // With two distinct sides, an actor arriving on one side leaves through the other. For
        // example, with dir1=West and dir2=East, a slime one column to the left gives dirOfActor
        // West, so the reject side becomes East and the attract offset is West's. With equal
        // sides, the actor leaves the way it came.
        int dirx = _actor.GlobalCoID - GlobalCoID;
        int diry = _actor.GlobalLiID - GlobalLiID;
        eDirection dirOfActor = m_transformDir1;
        if (m_transformDir1 != m_transformDir2)
        {
            dirOfActor = (eDirection)ActorBase.DirIdFromDirxDiry(dirx, diry);
            if (dirOfActor == m_transformDir1)
            {
                dirOfActor = m_transformDir2;
                ActorBase.DxDyFromDirId((int)m_transformDir1, out m_attractDirOffset.x, out m_attractDirOffset.y);
            }
            else if (dirOfActor == m_transformDir2)
            {
                dirOfActor = m_transformDir1;
                ActorBase.DxDyFromDirId((int)m_transformDir2, out m_attractDirOffset.x, out m_attractDirOffset.y);
            }
        }
        else
        {
            ActorBase.DxDyFromDirId((int)dirOfActor, out m_attractDirOffset.x, out m_attractDirOffset.y);
        }
        _setRejectDir(dirOfActor);
        // For a vertical exit, a slime block keeps its own Dirx as the later walking direction. A
        // horizontal exit walks +1 toward East and -1 toward West.
        if (eDirection.North == dirOfActor || eDirection.South == dirOfActor)
        {
            if (_actor.ID == SlimeBlockID)
            {
                BtmBlockBase blockSlime = _actor as BtmBlockBase;
                m_rejectWalkingDir = blockSlime.Dirx;
            }
        }
        else
        {
            m_rejectWalkingDir = (eDirection.East == dirOfActor) ? 1 : -1;
        }
        m_attractDeferred = _actor;
    }

    /// <summary>
    /// A slime block is moved onto the cell of its entry side before DirectAttrack. The state
    /// becomes Attracting and the actor is recorded only if DirectAttrack returns true.
    /// </summary>
    protected void _realAttract(ActorBase _actor)
    {
        if (SlimeBlockID == _actor.ID)
        {
            BtmBlockSlime blockSlime = _actor as BtmBlockSlime;
            blockSlime.x = this.x + m_attractDirOffset.x;
            blockSlime.y = this.y + m_attractDirOffset.y;
            m_rejectWalkingDir = blockSlime.Dirx;
            if (blockSlime.DirectAttrack(this))
            {
                _goToState(BtmBlockSlimeRecycler.eRecyclerState.Attracting);
                _setActorInside(_actor);
            }
        }
        else if (SlimeID == _actor.ID)
        {
            Slime slime = _actor as Slime;
            if (slime.DirectAttrack(this))
            {
                _goToState(BtmBlockSlimeRecycler.eRecyclerState.Attracting);
                _setActorInside(_actor);
            }
        }
        (this as IAttractor).SetAttractionSource(_actor.x, _actor.y);
    }

    /// <summary>
    /// The queue is cleared even when DirectAttrack refused, so a failed attraction is not retried
    /// automatically.
    /// </summary>
    private void _checkAttract()
    {
        if (null != m_attractDeferred)
        {
            _realAttract(m_attractDeferred);
            m_attractDeferred = null;
        }
    }

    /// <summary>
    /// A recently rejected actor stays blocked from attraction until it no longer occupies the
    /// neighbour cell on that side. Neighbour[dir,1] is the line offset and [dir,0] the column
    /// offset.
    /// </summary>
    private void _checkAvoid()
    {
        for (int dir = 0; dir < 4; ++dir)
        {
            if (null != m_avoidActor[dir] && m_avoidActor[dir] != _getActorAt(ActorBase.Neighbour[dir, 1], ActorBase.Neighbour[dir, 0]))
            {
                m_avoidActor[dir] = null;
            }
        }
    }

    /// <summary>
    /// Each state subtracts frame time from m_coolDownRemaining and moves on once it drops below
    /// zero. Full goes to ReadyToReject with its scale reset, and Cooldown goes to Empty.
    /// </summary>
    private void _updateDependingState()
    {
        switch (m_recyclerState)
        {
            case BtmBlockSlimeRecycler.eRecyclerState.Cooldown:
                {
                    m_coolDownRemaining -= UnityEngine.Time.deltaTime;
                    if (m_coolDownRemaining < 0)
                    {
                        _goToState(BtmBlockSlimeRecycler.eRecyclerState.Empty);
                    }
                }
                break;
            case BtmBlockSlimeRecycler.eRecyclerState.Full:
                {
                    m_coolDownRemaining -= UnityEngine.Time.deltaTime;
                    updateScale();
                    if (m_coolDownRemaining < 0)
                    {
                        _goToState(BtmBlockSlimeRecycler.eRecyclerState.ReadyToReject);
                        updateScale(true);
                    }
                }
                break;
        }       
    }

    /// <summary>
    /// A sine of time times the shake speed squashes the two axes in opposition. With s=1 the scale
    /// is x=1+ax and y=1, with s=0 it is x=1 and y=1+ay, and with s=-1 it is x=1-ax and y=1+2·ay.
    /// Forcing or the Empty state restores unit scale.
    /// </summary>
    private void updateScale(bool _bForceReinit = false)
    {
        if (_bForceReinit || BtmBlockSlimeRecycler.eRecyclerState.Empty == m_recyclerState)
        {
            VisualBase.transform.localScale = UnityEngine.Vector3.one;
        }
        else
        {
            float shakeValue = UnityEngine.Mathf.Sin(UnityEngine.Time.time * BtmGameplayTable.Current.BlockRecyclerShakeSpeed);
            float shakeValueInv = 1f - shakeValue;
            UnityEngine.Vector2 amplitude = BtmGameplayTable.Current.BlockRecyclerShakeAmplitudeXY;
            shakeValue *= amplitude.x;
            shakeValueInv *= amplitude.y;
            VisualBase.transform.localScale = new UnityEngine.Vector3(1.0f + shakeValue, 1.0f + shakeValueInv, 1.0f);       
        }
    }

    /// <summary>
    /// Rejection waits while anything occupies the exit cell on the physics or player layer, so
    /// ReadyToReject can last for several frames.
    /// </summary>
    private void _checkReject()
    {        
        if (eDirection.Unknown != m_rejectDir && BtmBlockSlimeRecycler.eRecyclerState.ReadyToReject == m_recyclerState)
        {
            if (null != _getActorAt(m_rejectDirOffset.y, m_rejectDirOffset.x))
            {
                return;
            }
            _reject();
        }
    }

    /// <summary>
    /// The physics layer is checked first, and the player layer is checked only when no physics
    /// actor is found.
    /// </summary>
    private ActorBase _getActorAt(int _liOffset, int _coOffset)
    {
        ActorBase actor = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, this.GlobalLiID + _liOffset, GlobalCoID + _coOffset);
        if (null == actor)
        {
            actor = Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Player, GlobalLiID + _liOffset, GlobalCoID + _coOffset);
        }
        return actor;
    }

    /// <summary>
    /// Does nothing, and stays in ReadyToReject, when no actor is inside.
    /// </summary>
    private void _reject()
    {
        if (null != m_actorInside)
        {
            float x = m_rejectDirOffset.x + this.x;
            float y = m_rejectDirOffset.y + this.y;
            if (SlimeBlockID == m_actorInside.ID)
            {
                BtmBlockSlime blockSlime = m_actorInside as BtmBlockSlime;
                // For a slime block the walking direction is the exit's column step when the exit
                // is horizontal. For example, an East exit gives 1, while North or South uses
                // m_rejectWalkingDir.
                int dirx = (0 != m_rejectDirOffset.x) ? m_rejectDirOffset.x : m_rejectWalkingDir;
                blockSlime.TransformIntoSlime(x, y, dirx);
                // The newly formed actor is put on the avoid list for the exit side so that its
                // contact there does not pull it straight back in.
                m_avoidActor[(int)m_rejectDir] = blockSlime.AssociatedSlime;
            }
            else if (SlimeID == m_actorInside.ID)
            {
                Slime slime = m_actorInside as Slime;
                slime.TransformIntoSlimeBlock(x, y);
                m_avoidActor[(int)m_rejectDir] = slime.AssociatedBlockSlime;
            }
            Manager.feedback.play(FeedbackBank.block.slimeRecyclerReject, this.getScreen(), this.position, this);
            // Cooldown is entered while the actor is still recorded, and the actor is cleared
            // afterwards. The slime texture is refreshed to hidden only later, on entering Empty.
            _goToState(BtmBlockSlimeRecycler.eRecyclerState.Cooldown);
            _setActorInside(null);
            _setRejectDir(eDirection.Unknown);
        }
    }

    /// <summary>
    /// The offset is re-derived from the Neighbour table for any direction passed, including
    /// Unknown.
    /// </summary>
    private void _setRejectDir(eDirection _dir)
    {
        m_rejectDir = _dir;
        m_rejectDirOffset.x = ActorBase.Neighbour[(int)_dir, 0];
        m_rejectDirOffset.y = ActorBase.Neighbour[(int)_dir, 1];
    }

    private void _setActorInside(ActorBase _actor)
    {
        m_actorInside = _actor;
    }

    /// <summary>
    /// Leaves exactly one trail on each transform side by creating the missing ones and destroying
    /// those on sides that are no longer used. This makes it safe to call again after a direction
    /// change.
    /// </summary>
    private void _createCircleTrails()
    {
        int dir1 = (int)TransformDir1;
        int dir2 = (int)TransformDir2;
        for (int i = 0; i < 4; ++i)
        {
            bool createCircleTrail = (i == dir1) || (i == dir2);
            if (null == m_circleTrail[i] && createCircleTrail)
            {
                CircleTrail circleTrail = new CircleTrail(this, CircleTrailItemPrefab);
                circleTrail.SetTarget(this, ActorBase.Neighbour[i, 1], ActorBase.Neighbour[i, 0], 0,0);
                circleTrail.Show();
                m_circleTrail[i] = circleTrail;
                _updateCircleTrailParams(i);
            }
            else if (null != m_circleTrail[i] && !createCircleTrail)
            {
                m_circleTrail[i].Destroy();
                m_circleTrail[i] = null;
            }         
        }
    }

    /// <summary>
    /// Trail parameters and end offset come from the current gameplay table.
    /// </summary>
    private void _updateCircleTrailParams(int i)
    {
        if (null != m_circleTrail[i])
        {
            m_circleTrail[i].SetParams(BtmGameplayTable.Current.SlimeRecyclerNumTrailItemPerCell
                , BtmGameplayTable.Current.SlimeRecyclerShiftSpeed
                , BtmGameplayTable.Current.SlimeRecyclerMinMaxScale
                , BtmGameplayTable.Current.SlimeRecyclerMinMaxScaleOffset
                , BtmGameplayTable.Current.SlimeRecyclerMinMaxScaleOffsetSpeeds
                , BtmGameplayTable.Current.SlimeRecyclerFadeCurve
                );
            m_circleTrail[i].EndOffset = BtmGameplayTable.Current.SlimeRecyclerCircleTrailEndOffset;
        }
    }

    /// <summary>
    /// Requesting the current state does nothing, so no enter or leave callbacks run. The new state
    /// is stored before the callbacks, so updateScale and the other handlers see it.
    /// </summary>
    protected void _goToState(BtmBlockSlimeRecycler.eRecyclerState _state)
    {
        if (_state != m_recyclerState)
        {
            BtmBlockSlimeRecycler.eRecyclerState oldState = m_recyclerState;
            m_recyclerState = _state;
            _onLeaveState(oldState);
            _onEnterState(_state);
        }
    }

    /// <summary>
    /// Leaving Full always restores unit scale, whichever state comes next.
    /// </summary>
    protected void _onLeaveState(BtmBlockSlimeRecycler.eRecyclerState _state)
    {
        switch (_state)
        { 
            case BtmBlockSlimeRecycler.eRecyclerState.Full:
                {
                    updateScale(true);
                }
                break;
        }
    }

    /// <summary>
    /// Every non-Empty state hides all trails. Entering Full starts the transform timer from the
    /// gameplay table, and entering Full or Empty refreshes the inside sprite from m_actorInside.
    /// </summary>
    protected void _onEnterState(BtmBlockSlimeRecycler.eRecyclerState _state)
    {
        if (BtmBlockSlimeRecycler.eRecyclerState.Empty != _state)
        {        
            for (int i = 0; i < 4; ++i)
            {
                if (null != m_circleTrail[i])
                {
                    m_circleTrail[i].Hide();
                }
            }
        }
        switch (_state)
        {
            case BtmBlockSlimeRecycler.eRecyclerState.Attracting:
                {
                    Manager.feedback.play(FeedbackBank.block.slimeRecyclerStartAttract, this.getScreen(), this.position, this);
                }
                break;
            case BtmBlockSlimeRecycler.eRecyclerState.Full:
                {
                    Manager.feedback.play(FeedbackBank.block.slimeRecyclerAbsord, this.getScreen(), this.position, this);
                    m_coolDownRemaining = BtmGameplayTable.Current.BlockRecyclerTransformTime;
                    _checkSlimeInsideTexture();
                }
                break;
            case BtmBlockSlimeRecycler.eRecyclerState.Empty:
                {
                    _checkSlimeInsideTexture();
                }
                break;
        }
    }

    /// <summary>
    /// Elements other than the three handled leave the previously playing animations in place.
    /// </summary>
    private void _checkSlimeInsideTexture()
    {
        if (null == m_actorInside)
        {
            SlimeInside.gameObject.SetActive(false);
            return;
        }
        SlimeInside.gameObject.SetActive(true);
        eElement element = eElement.Neutral;
        if (SlimeID == m_actorInside.ID)
        {
            element = (m_actorInside as Slime).SlimeElement;
        }
        else if (SlimeBlockID == m_actorInside.ID)
        {
            element = (m_actorInside as BtmBlockSlime).SlimeElem;
        }

        switch (element)
        {
            case eElement.Neutral:
                {
                    SlimeInside.Play("slime_neutral");
                    SlimeInsideEye.Play("slime_eye_neutral");
                }
                break;
            case eElement.Fire:
                {
                    SlimeInside.Play("slime_fire");
                    SlimeInsideEye.Play("slime_eye_fire");
                }
                break;
            case eElement.HighVoltageBeam:
                {
                    SlimeInside.Play("slime_elec");
                    SlimeInsideEye.Play("slime_eye_elec");
                }
                break;
        }
    }

    private void _onTransformDirchanged()
    {
        EntranceTop.gameObject.SetActive((eDirection.North == m_transformDir1) || (eDirection.North == m_transformDir2));
        EntranceLeft.gameObject.SetActive((eDirection.West == m_transformDir1) || (eDirection.West == m_transformDir2));
        if (null != m_level)
        {
            if (m_level.IsInEditMode())
            {
                _createCircleTrails();
            }
        }
    }

    #region Action Handling Override
    public override void OnMoveContinue(ActorBase _actor, int _dirx, int _diry)
    {
    }

    /// <summary>
    /// A slime block triggers on any contact, while a free slime triggers only while pivoting.
    /// Grid-aligned contacts trigger for any actor, and _canAttract filters them.
    /// </summary>
    public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        if (_actorContact.ID == SlimeBlockID)
        {
            _onContact(_actorContact, _dirx, _diry);
        }
        else if (_actorContact.ID == SlimeID)
        {
            Slime slime = (_actorContact as Slime);
            if (Character.eMoveState.Pivoting == slime.MoveState)
            {
                _onContact(_actorContact, _dirx, _diry);
            }
        }
    }

    public override void OnContactGridAlign(ActorBase _actorContact, int _dirx, int _diry)
    {
        _onContact(_actorContact, _dirx, _diry);
    }

    public override void OnContactGridAlignEnd(ActorBase _actorContact, int _dirx, int _diry)
    {
    }

    protected void _onContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        if (_canAttract(_actorContact))
        {
            _attract(_actorContact);
        }
    }

    /// <summary>
    /// Accepts only when Empty, when the actor is not avoided on any side, and when it is a slime
    /// or slime block on an orthogonal neighbour cell facing a transform side.
    /// </summary>
    private bool _canAttract(ActorBase _actorContact)
    {
        if (BtmBlockSlimeRecycler.eRecyclerState.Empty != m_recyclerState)
        {
            return false;
        }
        for (int i = 0; i < 4; ++i)
        {
            if (m_avoidActor[i] == _actorContact)
            {
                return false;
            }
        }
        // Solid actors are SlimeBlock and Slime.
        if (_actorContact.ID == SlimeBlockID || _actorContact.ID == SlimeID)
        {
            int dirx = (_actorContact.GlobalCoID - GlobalCoID);
            int diry = (_actorContact.GlobalLiID - GlobalLiID);
            // The zero product rules out diagonals and the squares limit each step to one cell.
            // For example, (1,0) passes, (1,1) fails on the product and (2,0) fails on the square.
            if (0 == dirx * diry && dirx * dirx <= 1 && diry * diry <= 1)
            {
                eDirection dirOfActor = (eDirection)ActorBase.DirIdFromDirxDiry(dirx, diry);
                if (dirOfActor == m_transformDir1 || dirOfActor == m_transformDir2)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void OnContactEnd(ActorBase _actorContactEnd)
    {
    }

    /// <summary>
    /// Accepted in any state except Full and ReadyToReject, and it always ends in Full with a true
    /// result. A non-null actor is told that handling has begun and is hidden, while a null actor
    /// still switches to Full with nothing inside.
    /// </summary>
    public override bool HandleEnter(ActorBase _actor)
	{
        if (eRecyclerState.ReadyToReject != m_recyclerState && eRecyclerState.Full != m_recyclerState)
        {
            _setActorInside(_actor);
            if (null != _actor)
            {
                IActorHandler actorHandler = _actor.GetIActorHandler();
                actorHandler.OnHandlingBegin();
                actorHandler.OnHandlingHide();
            }
            this._goToState(eRecyclerState.Full);
            return true;
        }
		return false;
	}
    #endregion

    /// <summary>
    /// Per-frame snapshot of the gameplay state. The derived offsets are not stored because Load
    /// rebuilds them from m_rejectDir.
    /// </summary>
    public class FrameArchive
    {
        public ActorBase m_attractDeferred;
        public ActorBase m_actorInside;
        public eRecyclerState m_recyclerState;
        public eDirection m_rejectDir;
        // Cooldown before going back to empty state
        public float m_coolDownRemaining;
        public int m_rejectWalkingDir;
        /// <summary>
        /// Counts two references at pointer size and the enums as ints. On a 64-bit runtime this
        /// gives 8+8+4+4+4+4 = 32 bytes.
        /// </summary>
        public static int sizeOf
        {
            get
            {
                int value = 0;
                value += System.IntPtr.Size;
                value += System.IntPtr.Size;
                value += sizeof(int);
                value += sizeof(int);
                value += sizeof(float);
                value += sizeof(int);
                return value;
            }
        }
    }

    /// <summary>
    /// Only blocks that are not AlwaysStatic take part in frame archiving.
    /// </summary>
    public override bool useArchive
    {
        get
        {
            return !AlwaysStatic;
        }
    }
    public override System.Type archiveType
    {
        get
        {
            return typeof(FrameArchive);
        }
    }
    public override int sizeOf
    {
        get { return FrameArchive.sizeOf; }
    }

    /// <summary>
    /// The archive holds references to the same actor objects rather than copies of them.
    /// </summary>
    public override object Save()
    {
        FrameArchive frameArchive = new FrameArchive();
        frameArchive.m_attractDeferred = m_attractDeferred;
        frameArchive.m_actorInside = m_actorInside;
        frameArchive.m_recyclerState = m_recyclerState;
        frameArchive.m_rejectDir = m_rejectDir;
        frameArchive.m_coolDownRemaining = m_coolDownRemaining;
        frameArchive.m_rejectWalkingDir = m_rejectWalkingDir;
        return frameArchive;
    }

    /// <summary>
    /// The state is restored through _goToState so that its enter and leave callbacks run. Entering
    /// Full resets the timer, so the archived cooldown is written afterwards to take precedence.
    /// </summary>
    public override void Load(object _frame)
    {
        FrameArchive frameArchive = (FrameArchive)_frame;
        m_attractDeferred = frameArchive.m_attractDeferred;
        m_actorInside = frameArchive.m_actorInside;
        m_rejectWalkingDir = frameArchive.m_rejectWalkingDir;
        _setRejectDir(frameArchive.m_rejectDir);
        _goToState(frameArchive.m_recyclerState);
        m_coolDownRemaining = frameArchive.m_coolDownRemaining;
    }

	#endregion
}
