/*
 * Runs a walking slime actor on a block grid. Each TacUpdate first applies any deferred element
 * change, then lets the base class run the current move-state delegate, then eases the visual's
 * pipe offset and checks whether a block now sits on the slime. Most state delegates call _move,
 * which integrates velocity, collides with the physics layer, and keeps two per-frame contact
 * lists so element contact begin/end events fire once per touch. The slime is registered as a
 * block-move handler only while it is visible and not destroyed, so moving blocks can crush it. It
 * also owns a companion slime block and saves and restores its state through the rewind archive
 * interface.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Slime : Character, IBlockMoveHandler, IArchivable
{
	/// <summary>
	/// Serves two roles in _updateOffset. It is the target sink depth when the slime stands only on
	/// pipes, and it is the easing factor applied each tick.
	/// </summary>
	private const float PipeOffset = 0.1f;
	/// <summary>
	/// Actor ID passed to BtmFactory.CreateActor when the companion slime block is spawned.
	/// </summary>
	private const int SlimeBlockID = 3;
	
	/// <summary>
	/// Snapshot that Save fills and Load applies. The fixed sizeOf value is what the archive system
	/// receives through this class's sizeOf property.
	/// </summary>
	public class FrameArchive
	{
		public bool isAlive;
		public Vector3 position;
		public float x, y;
		public Vector2 m_factorDirectionMoves;
		public eElement slimeElement;
		public Character.eMoveState moveState;
		
		static public int sizeOf
		{
			get
			{
				return 37;
			}
		}
	}
	
	/// <summary>
	/// Current eased vertical offset of VisualBase; it moves a tenth of the way toward targetOffset
	/// per tick.
	/// </summary>
	private float offset;
	private float targetOffset;
	/// <summary>
	/// VisualBase's local y captured at the end of Start; the offset is always subtracted from this
	/// base, never from the current position.
	/// </summary>
	private float offsetBase;
	public Transform Visual;
	
	public DecalShadow DecalShadowPrefab;

    /// <summary>
    /// Optional transform whose x scale sign is flipped to face the walking direction; when null,
    /// _updateSpecialScale does nothing.
    /// </summary>
    public Transform WalkingScaleTrOrNil = null;
	public bool WalkingScaleRightFactorPositive = true;

	protected SlimeTextureChanger	m_slimeTexturechanger	= null;
	protected SlimeAnimationPlayer	m_slimeAnimationPlayer	= null;
	
	/// <summary>
	/// Element queued by SetNextAutoElement. It is applied through the SlimeElement setter at the
	/// start of the next TacUpdate, not during the other slime's _move.
	/// </summary>
	protected eElement				m_nextAutoElement		= eElement.Neutral;
	protected bool					m_bautoChangeElement	= false;

#region FEEDBACKS
	private FeedbackManager.LoopInstance feedbackH = null;
#endregion FEEDBACKS
	
	/// <summary>
	/// Moving block the slime rides on. It is set by _onCollideY and released by _move once the
	/// block stops.
	/// </summary>
	protected BtmBlockBase			m_transportingBlock		= null;
	
	/// <summary>
	/// Frames left before Teleport works again. Teleport sets it to 3 and each TacUpdate lowers it
	/// by one.
	/// </summary>
	protected int					m_teleportCoolDownFrame	= 0;
	
	/// <summary>
	/// Keeps AddBlockMoveHandler and RemoveBlockMoveHandler paired, since visibility changes,
	/// destroy and undestroy can each ask for registration more than once.
	/// </summary>
	protected bool					m_bRegisteredBlockMove	= false;
	
	protected DecalShadow			m_shadowInstance		= null;
	
	protected BtmBlockSlime			m_associatedSlimeBlock  = null;

	/// <summary>
	/// Contacts are collected into m_contactThisFrame by _overlapCallback, diffed against
	/// m_contactLastFrame in _resolveContactBeginEnd, and then the two lists are swapped.
	/// </summary>
	protected List<ActorBase>		m_contactLastFrame		= new List<ActorBase>();
	protected List<ActorBase>		m_contactThisFrame		= new List<ActorBase>();

	
	/// <summary>
	/// Block ID that _allowOverlapFilter lets overlap the slime even while the block is standing.
	/// </summary>
	static private int DoorItem = 13;
	
	
	void IBlockMoveHandler.UpdateHandleBlockMoveArea()
	{
		;
	}
	bool IBlockMoveHandler.CanTriggerMaterialChange(BtmBlockBase _block)
	{
		// Material change handled manually
		return false;
	}
	
	/// <summary>
	/// Never claims the block move: it returns false with zero directions. It uses the callback to
	/// crush the visible slime when the moving block is within one cell on both axes and overlaps
	/// it at 90% size. Squaring the deltas tests the range -1..1: a column delta of 1 gives 1 &lt;
	/// 2 and passes, while 2 gives 4 and fails.
	/// </summary>
	bool IBlockMoveHandler.CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
	{
		_dirx = 0;
		_diry = 0;
		if(Visible)
		{
			int dist_co = _block.GlobalCoID - GlobalCoID;
			int dist_li = _block.GlobalLiID - GlobalLiID;
			if (dist_co*dist_co < 2 && dist_li*dist_li < 2 && _block.Overlap(this, 0.9f, 0.9f))
			{
				_crushByActor(_block, _moveInfo);
			}
		}
		return false;
	}
	
	void IBlockMoveHandler.HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
	{
		;
	}
	
	/// <summary>
	/// Serialized backing field. Writing through SlimeElement runs _onElementChanged only when the
	/// value actually differs.
	/// </summary>
	[SerializeField] [HideInInspector] protected eElement m_element = eElement.Neutral;
	[BtmEditorData("SlimeElement","The elemental slime property", typeof(ActorBase.GenericSlimeElemEnumFilter))]
	public eElement SlimeElement
	{
		get { return m_element; }
		set
		{
			if(m_element != value)
			{
				m_element = value;
				_onElementChanged();
			}
		}
	}

	/// <summary>
	/// Starts the elemental particle loop only inside a level, only when none is running, and only
	/// for a non-neutral element. Fire uses its own loop with a small x/y shift; every other
	/// element uses the electrifying loop. The loop is attached to VisualBase at a local z of -0.08
	/// when it has a particle.
	/// </summary>
	private void checkElementalFeedbackCreation (){

		if(m_level == null)
			return;
		
		if (feedbackH == null){
			if(m_element != eElement.Neutral){
				FeedbackLoop fl;
				Vector3 inPos = new Vector3(0.0f, 0.0f, -0.08f);
				switch(m_element){
					default:
						fl = FeedbackBank.block.slimeElectrifying;
						break;
					case eElement.HighVoltageBeam:
						fl = FeedbackBank.block.slimeElectrifying;
						break;
					case eElement.Fire:
						fl = FeedbackBank.block.slimeFiring;
						inPos.x += -0.03807425f;
					    inPos.y += 0.1599119f;
						break;
				}
				feedbackH = Manager.feedback.play(fl, getScreen(), Vector3.zero, this);
				if(feedbackH.particle != null){
					feedbackH.AttachTo(VisualBase, inPos);
				}
			}
		}
	}

	/// <summary>
	/// Stops the loop when forced or when the element is back to Neutral. The particle is detached
	/// from the visual before the handle is stopped and nulled through ref.
	/// </summary>
	private void checkElementalFeedbackDestruction (bool _bForceDestruction){
		if (feedbackH != null){
			if(_bForceDestruction || m_element == eElement.Neutral){
				if(feedbackH.particle != null){
					feedbackH.Unattach();
				}
				Manager.feedback.stop(ref feedbackH);
			}
		}
	}
	public BtmBlockSlime AssociatedBlockSlime
	{
		get
		{
			return m_associatedSlimeBlock;
		}
	}

	// Debug stuff related
	[BtmEditorLiveDebugViewData("Tranporting block", null)]
	public string DebugTransportingBlock
	{
		get
		{
			if(m_transportingBlock != null)
			{
				return m_transportingBlock.name;
			}
			return "none";
		}
	}
	
	/// <summary>
	/// Tuning values read and written straight through the shared gameplay table, so setting one
	/// here changes it for every slime.
	/// </summary>
	public float TimePivoting 				{ get { return BtmMain.Instance.GameplayTable.SlimeTimePivoting; }		set { BtmMain.Instance.GameplayTable.SlimeTimePivoting	= value; } }
	public float AnimSpeedPivoting			{ get { return BtmMain.Instance.GameplayTable.SlimeAnimSpeedPivoting; }	set { BtmMain.Instance.GameplayTable.SlimeAnimSpeedPivoting = value; } }
	public float AnimSpeedReception					{ get { return BtmMain.Instance.GameplayTable.SlimeAnimSpeedReception; } }
	public float AnimSpeedWalking			{ get { return BtmMain.Instance.GameplayTable.SlimeAnimSpeedWalking; }	set { BtmMain.Instance.GameplayTable.SlimeAnimSpeedWalking = value; } }
	public Vector2 MaxVelocity				{ get { return BtmMain.Instance.GameplayTable.SlimeMaxVelocity; }		set { BtmMain.Instance.GameplayTable.SlimeMaxVelocity = value; } }
	public Vector2 Drag						{ get { return BtmMain.Instance.GameplayTable.SlimeDrag; }				set { BtmMain.Instance.GameplayTable.SlimeDrag = value; } }
	public Vector2 Acceleration				{ get { return BtmMain.Instance.GameplayTable.SlimeAcceleration; }		set { BtmMain.Instance.GameplayTable.SlimeAcceleration = value; } }
	
	
	/// <summary>
	/// Order matters here. The Walking state is entered first, then the companion block is created
	/// and block-move registration is done. The shadow decal is parented under VisualBase only
	/// inside a level. offsetBase is read last, from the unshifted VisualBase position.
	/// </summary>
	public override void Start()
	{
		base.Start();
		
		_goToState(eMoveState.Walking);
		
		_checkBlockSlimeCreated();
		
		_registerBlockMove();
		
		// Shadow
		if(m_level != null)
		{
			m_shadowInstance = UnityEngine.Object.Instantiate(DecalShadowPrefab, Vector3.zero, Quaternion.identity) as DecalShadow;
			m_shadowInstance.transform.parent = VisualBase.transform;
			m_shadowInstance.transform.localPosition = new Vector3(0, 0, -0.1f);
			m_shadowInstance.owner = this;
			m_shadowInstance.ScaleFactor = new Vector3(1.81f, 2.44f, 1);
		}
		
		offsetBase = VisualBase.localPosition.y;
	}
	
	/// <summary>
	/// Registers only in play mode (a level that is not in edit mode); the flag stops a second add.
	/// </summary>
	protected void _registerBlockMove()
	{
		if(!m_bRegisteredBlockMove && m_level != null && !m_level.IsInEditMode())
		{
			m_bRegisteredBlockMove = true;
			m_level.BlockManager.AddBlockMoveHandler(this);
		}
	}
	
	protected void _unregisterBlockMove()
	{
		if(m_bRegisteredBlockMove)
		{
			m_bRegisteredBlockMove = false;
			m_level.BlockManager.RemoveBlockMoveHandler(this);
		}
	}
	
	/// <summary>
	/// Lazily creates the companion slime block once, in play mode only. The block is immediately
	/// passed through GppDestroy and linked back to this slime. It is also added to the rewind
	/// archive so its state rewinds together with the slime. TransformIntoSlimeBlock relies on it
	/// existing.
	/// </summary>
	protected void _checkBlockSlimeCreated()
	{
		if(m_level == null || m_level.IsInEditMode())
		{
			return;
		}
		if(m_associatedSlimeBlock != null)
		{
			return;
		}
		if(m_associatedSlimeBlock != null)
		{
			return;
		}
		m_associatedSlimeBlock = BtmFactory.CreateActor(SlimeBlockID, x, y, m_level, BtmLayer.eBtmLayerType.BLT_Physics, false, true) as BtmBlockSlime;
		m_associatedSlimeBlock.GppDestroy();
		m_associatedSlimeBlock.SetAssociatedSlime(this);
		BtmRewind.instance.ManuallyAddArchive(m_associatedSlimeBlock);
	}

	private FeedbackManager.LoopInstance feedbackFallH = null;
	private void _stopAllFeedback()
	{
		checkElementalFeedbackDestruction(true);
		Manager.feedback.stopIfNotNil(ref feedbackFallH);
	}
	
	/// <summary>
	/// The deferred element is applied before base.TacUpdate, so this tick's move and contact
	/// events already use it. The offset and crush checks run after movement, so they see this
	/// tick's contacts and position.
	/// </summary>
	protected override void TacUpdate()
	{
		if(m_teleportCoolDownFrame > 0)
		{
			m_teleportCoolDownFrame--;
		}
		
		if (m_bautoChangeElement){
			m_bautoChangeElement = false;
			SlimeElement = m_nextAutoElement;
		}

		base.TacUpdate();
		
		_updateOffset();
		
		_updateDeath();
	}
	
	public void SetAssociatedSlimeBlock(BtmBlockSlime _slimeBlock)
	{
		m_associatedSlimeBlock = _slimeBlock;
	}
	
	/// <summary>
	/// Destroying first runs OnGppDestroy: contact-end events fire and block-move registration is
	/// dropped. The companion block then takes over at the given position.
	/// </summary>
	public void TransformIntoSlimeBlock(float _x, float _y)
	{
		GppDestroy();
		m_associatedSlimeBlock.CreateFromSlime(this,_x,_y);
	}

	/// <summary>
	/// Contact begin is sent to the physics layer only when the base allowed registration;
	/// _unregister always sends contact end.
	/// </summary>
	protected override void _register()
	{
		base._register();
		if (m_bAllowRegister)
		{
			// "Contact" with items
			PropagateContactBeginMessage(BtmLayer.eBtmLayerType.BLT_Physics);
		}
	}
	
	protected override void _unregister()
	{
		base._unregister();
		PropagateContactEndMessage(BtmLayer.eBtmLayerType.BLT_Physics);
	}
	
	public override void  DestroyImmediate()
	{
		_stopAllFeedback();
		base.DestroyImmediate();
	}
	
	/// <summary>
	/// Block-move registration follows visibility, so hidden slimes cannot be crushed through
	/// CanHandleBlockMove; the shadow follows visibility too.
	/// </summary>
	protected override void _onVisibilityChanged(bool _newVisibility)
	{
		base._onVisibilityChanged(_newVisibility);
		
		if(_newVisibility)
		{
			_registerBlockMove();
		}
		else
		{
			_unregisterBlockMove();
		}
		
		if(m_shadowInstance != null)
		{
			m_shadowInstance.visible = _newVisibility;
		}
	}
	
	/// <summary>
	/// Clearing the current list before resolving turns every previous contact into a contact-end
	/// event; then both lists are empty. slimeKillCount is raised here and lowered again in
	/// OnGppUndestroy, so a rewound death does not stay counted.
	/// </summary>
	protected override void OnGppDestroy()
	{
		m_contactThisFrame.Clear();
		_resolveContactBeginEnd();
		m_contactLastFrame.Clear();
		_unregisterBlockMove();
		Level.slimeKillCount++;

		_stopAllFeedback();

		base.OnGppDestroy();
	}
	
	protected override void OnGppUndestroy()
	{
		base.OnGppUndestroy();
		_registerBlockMove();
		Level.slimeKillCount--;
		
		if(m_shadowInstance != null)
		{
			m_shadowInstance.visible = Visible;
		}

		checkElementalFeedbackCreation();
	}
	
	// Items
	public override bool IsPlayerCanPassThrough()
	{
		return false;
	}
	
	/// <summary>
	/// Acts only while Walking or Pivoting, and only for a purely horizontal repulse. The slime is
	/// first placed one cell past the colliding actor. If that cell already holds a physics actor,
	/// or the cell at the row index one lower holds none, the slime takes the actor's x and the
	/// actor is pushed one cell the other way. Example: actor at x=5 and dirx=1: the slime tries
	/// x=6; if refused, the slime goes to 5 and the actor to 4. The slime pivots when its facing
	/// matches dirx.
	/// </summary>
	public override void BreakMoveReaction(ActorBase _actorColliding, int _repulseDirx, int _repulseDiry)
	{
		// Pivot
		if(m_moveState == eMoveState.Walking || m_moveState == eMoveState.Pivoting)
		{
			if(_repulseDiry == 0 && _repulseDirx != 0)
			{
				x = _actorColliding.x + _repulseDirx * 1;
				
				// Check free space behind, using dirx
				int liOrNil, coOrNil;
				BtmGridUtil.GetCellID(x, y, out liOrNil, out coOrNil);
				if(m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, liOrNil, coOrNil, null) != null || m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, liOrNil-1, coOrNil, null) == null)
				{
					x -= _repulseDirx*1;
					_actorColliding.x = x - _repulseDirx * 1;
				}
				
				if(m_factorDirectionMoves.x * _repulseDirx > 0)
				{
					_goToState(eMoveState.Pivoting);
				}
			}
		}
	}
	
	/// <summary>
	/// A TNT blow kills the slime at end of frame; every other element goes through the
	/// element-change rules.
	/// </summary>
	public override void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
	{
		if(_element == eElement.TNTBlow)
		{
			GppDestroyEndFrame();
		}
		else
		{
			_tryChangeElement(_element, _dirx, _diry);
		}
	}
	
	public override void OnElementContactReaction(ActorBase _sourceOrNil, eElement _element)
	{
		_tryChangeElement(_element, 0, 0);
	}
	
	protected override void _recomputeDepthPositionning()
	{
		if(Visual != null && m_level != null)
		{
			Vector3 pos = Visual.position;
			DepthSorter.ComputeDepth(0, ref pos, -0.5f, -0.5f);
			Visual.position = pos;
		}
	}
	
	protected override void _checkOrientationScale()
	{
		// No scale for this actor (slime)
	}
	
	protected override void _transportedDelegate(float _dt)
	{
		_move(_dt);
	}
	
	protected override void _idleDelegate(float _dt)
	{
		_move(_dt);
		_checkFall();
	}
	
	protected override void _walkDelegate(float _dt)
	{
		_move(_dt);
		_checkFall();
	}
	
	protected override void _jumpDelegate(float _dt)
	{
		_move(_dt);
		_checkFall();
	}
	
	private float startShakePosX;
	/// <summary>
	/// Oscillates x around the position saved on entering ShakeFalling, as sin(freq*t)*amplitude.
	/// Once SlimeTimeShake has elapsed, x is restored exactly and the slime switches to Falling. No
	/// _move runs while shaking.
	/// </summary>
	protected override void _shakeFallDelegate(float _dt)
	{
		if(m_helperTimeState >= BtmGameplayTable.Current.SlimeTimeShake)
		{
			x = startShakePosX;
			_goToState(eMoveState.Falling);
		}
		else
		{
			x = startShakePosX + Mathf.Sin(BtmGameplayTable.Current.SlimeFreqShake*m_helperTimeState) * BtmGameplayTable.Current.SlimeAmplitudeShake;
		}
	}
	
	protected override void _fallDelegate(float _dt)
	{
		_move(_dt);
		_checkReception();
	}
	
	protected override void _fallReceptionDelegate(float _dt)
	{
		_move(_dt);
		_checkReceptionWalk();
	}
	
	/// <summary>
	/// Walking is not resumed while the landing rise animation is still playing.
	/// </summary>
	protected override void _checkReceptionWalk()
	{
		if(m_slimeAnimationPlayer.IsPlaying(m_slimeAnimationPlayer.nodeRise))
		{
			return;
		}
		base._checkReceptionWalk();
	}
	
	/// <summary>
	/// After moving, returns to Walking once the state timer reaches TimePivoting.
	/// </summary>
	protected override void _pivotingDelegate(float _dt)
	{
		_move(_dt);
		
		if(m_helperTimeState >= TimePivoting)
		{
			m_helperTimeState = TimePivoting;
		}
		if(m_helperTimeState >= TimePivoting)
		{
			_goToState(eMoveState.Walking);
		}
	}
	
	/// <summary>
	/// Falling feedback keeps running from ShakeFalling into Falling: it is not stopped there, and
	/// startFallingFeedback does nothing while its handle is set. Leaving either state for anything
	/// else stops it. Entering Walking uses any deferred direction to set the facing before the
	/// left or right walk animation is chosen. Entering Falling sets the vertical velocity to the
	/// negated maximum.
	/// </summary>
	protected override void _onStateChange(eMoveState _previousState, eMoveState _nextState)
	{
		switch (_previousState) {
		case eMoveState.ShakeFalling:
			if (_nextState != eMoveState.Falling) {
					stopFallingFeedback();
			}
			break;
		case eMoveState.Falling:
			stopFallingFeedback();
			break;
		}

		switch(_nextState)
		{
			case eMoveState.Pivoting:
				m_slimeAnimationPlayer.nodeTurn.speed = AnimSpeedPivoting;
				m_slimeAnimationPlayer.Play(m_slimeAnimationPlayer.nodeTurn);
				Manager.feedback.play(FeedbackBank.block.slimeStartMove, getScreen(), position, this);
				break;
			case eMoveState.Walking:
				
				if(WalkingDirDeffered != 0)
				{
					m_factorDirectionMoves.x = WalkingDirDeffered > 0 ? 1 : -1;
					WalkingDirDeffered = 0;	
				}
				AnimationPlayerBase.AnimationNode anim =
						m_factorDirectionMoves.x > 0 ?
						m_slimeAnimationPlayer.nodeWalkRight :
						m_slimeAnimationPlayer.nodeWalkLeft;
				anim.speed = AnimSpeedWalking;
				m_slimeAnimationPlayer.Play(anim);
				Manager.feedback.play(FeedbackBank.block.slimeStartMove, getScreen(), position, this);
				break;
			case eMoveState.ShakeFalling:
				startShakePosX = x;
				m_slimeAnimationPlayer.Play(m_slimeAnimationPlayer.nodeFall);
				startFallingFeedback();
				break;
			case eMoveState.Falling:
				m_velocity.y = -MaxVelocity.y;
				startFallingFeedback();
				break;
			case eMoveState.FallingReception:
				m_slimeAnimationPlayer.nodeRise.speed = AnimSpeedReception;
				m_slimeAnimationPlayer.Play(m_slimeAnimationPlayer.nodeRise);
				Manager.feedback.play(FeedbackBank.block.slimeLand, getScreen(), position, this);
				break;
		}
		
		_updateSpecialScale(_previousState, _nextState);
	}
	
	/// <summary>
	/// Normalises the scale to positive and uniform (y = x = |x|). The x sign is flipped for
	/// Walking according to facing and WalkingScaleRightFactorPositive. The scale is written only
	/// when the previous state was not Walking.
	/// </summary>
	private void _updateSpecialScale(eMoveState _previousState, eMoveState _nextState)
	{
		if(WalkingScaleTrOrNil != null)
		{
			Vector3 scale = WalkingScaleTrOrNil.localScale;
			scale.x = Mathf.Abs(scale.x);
			scale.y = scale.x;
			if(_nextState == eMoveState.Walking)
			{
				if(m_factorDirectionMoves.x > 0)
				{
					scale.x *= WalkingScaleRightFactorPositive ? 1 : -1;
				}
				else
				{
					scale.x *= WalkingScaleRightFactorPositive ? -1 : 1;
				}
			}
			if(_previousState != eMoveState.Walking)
			{
				WalkingScaleTrOrNil.localScale = scale;
			}
		}
	}

	private void startFallingFeedback()
	{
		if (feedbackFallH == null) {
			feedbackFallH = Manager.feedback.play						(
						FeedbackBank.block.slimeFall,
						getScreen(),
						position,
						this
						);
		}
	}

	private void stopFallingFeedback()
	{
		if (feedbackFallH != null) {
			Manager.feedback.stop (ref feedbackFallH);
		}
	}

	/// <summary>
	/// Fetches the texture changer and animation player that element changes and state changes use,
	/// so this must have run before either happens.
	/// </summary>
	protected override void _onAnimatedModelInstanciated()
	{
		// The slime has its own hardcoded scale
		m_animatedModelInstance.transform.localScale = new Vector3(2f,2f, 0.001f);
		m_slimeTexturechanger	= m_animatedModelInstance.GetComponent<SlimeTextureChanger>();
		m_slimeAnimationPlayer	= m_slimeTexturechanger.AnimationPlayer;
	}
	
	/// <summary>
	/// After movement, a physics block at the slime's own position kills it, unless the block is
	/// the carrier. The block must overlap at 80% size. A splash is made only if the block is
	/// moving.
	/// </summary>
	private void _updateDeath()
	{
		if(isAlive && m_level != null)
		{
			BtmBlockBase block = (BtmBlockBase)m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, x, y, null);
			if(block && block != m_transportingBlock && block.Overlap(this, 0.8f, 0.8f))
			{
				_crushByActor(block, null, block.Dirx != 0 || block.Diry != 0);
			}
		}
	}
	
	/// <summary>
	/// The target is PipeOffset only when at least one contact lies below the slime (actor.y &lt;
	/// y) and every such contact has Pipe material; otherwise it is 0. Easing example from 0 toward
	/// 0.1: 0.01, then 0.019, then 0.0271. VisualBase is lowered by the offset.
	/// </summary>
	protected void _updateOffset()
	{
		if(m_level == null)
		{
			return;
		}
		targetOffset = 0.0f;
		
		bool bSickAllPipe = true;
		bool bOneBlockContaining = false;
		for(int i=0; i < m_contactThisFrame.Count; i++)
		{
			ActorBase actor = m_contactThisFrame[i];
			if(actor.y < y)
			{
				if(actor.Material != eMaterial.Pipe)
				{
					bSickAllPipe = false;
				}
				bOneBlockContaining = true;
			}
		}
		
		if(bOneBlockContaining && bSickAllPipe)
		{
			targetOffset = PipeOffset;
		}
		
		if(targetOffset != offset)
		{
			offset	+= (targetOffset - offset) * PipeOffset;
			Vector3 pos = VisualBase.localPosition;
			pos.y = offsetBase - offset;
			VisualBase.localPosition = pos;
		}
	}
	
	protected void _onPivotComplete()
	{
	}

	/// <summary>
	/// Only Fire and HighVoltageBeam have textures; every other element shows as Neutral. The
	/// particle loop is then forcibly restarted for the new element.
	/// </summary>
	protected void _onElementChanged()
	{
		switch(m_element)
		{
			case eElement.Fire:
				m_slimeTexturechanger.ToElement(eElement.Fire);
				break;
			case eElement.HighVoltageBeam:
				m_slimeTexturechanger.ToElement(eElement.HighVoltageBeam);
				break;
			default:
				m_slimeTexturechanger.ToElement(eElement.Neutral);
				break;
		}

		checkElementalFeedbackDestruction(true);
		checkElementalFeedbackCreation();	
	}
	
	/// <summary>
	/// HighVoltageBeam, and LaserBeam or Fire (which both give Fire), take effect only on a Neutral
	/// slime. Air turns a Fire slime back to Neutral. Any other element leaves the slime as it is.
	/// </summary>
	protected void _tryChangeElement(eElement _element, int _dirx, int _diry)
	{
		if(m_element != _element)
		{
			if(_element == eElement.HighVoltageBeam)
			{
				if(SlimeElement == eElement.Neutral)
				{
					SlimeElement = eElement.HighVoltageBeam;
				}
			}
			else if (_element == eElement.LaserBeam || _element == eElement.Fire)
			{
				if(SlimeElement == eElement.Neutral)
				{
					SlimeElement = eElement.Fire;
				}
			}
			else if (_element == eElement.Air)
			{
				if(SlimeElement == eElement.Fire)
				{
					SlimeElement = eElement.Neutral;
				}
			}
		}	
	}
	
	/// <summary>
	/// Position before this move's displacement, or the carrier's position while riding.
	/// _resolveContactGridAlign measures cell crossings from it.
	/// </summary>
	protected Vector2 m_oldPos = Vector2.zero;
	/// <summary>
	/// A non-positive dt skips the whole step. While the carrier moves, the slime copies its x and
	/// sits 1.01 above it; once the carrier stops, it is released. Velocity is integrated per axis;
	/// facing applies only to x. Collision can shorten the displacement and fires the collide
	/// callbacks. Vertical displacement is applied only while Falling.
	/// </summary>
	protected void _move(float _dt)
	{
		if(_dt <= 0)
		{
			return;
		}

		if(m_transportingBlock != null)
		{
			// Slime is being transported by something
			// Simply copy its moving tranform
			if(m_transportingBlock.IsMoving())
			{
				x = m_transportingBlock.x;
				y = m_transportingBlock.y + 1.01f;
				if(m_moveState != eMoveState.Transported)
				{
					_goToState(eMoveState.Transported);
				}
			}
			else
			{
				_setTransportingBlock(null);
			}
		}

		m_velocity.x = _computeVelocity(_dt, m_velocity.x, Acceleration.x, Drag.x, MaxVelocity.x);
		m_velocity.y = _computeVelocity(_dt, m_velocity.y, Acceleration.y, Drag.y, MaxVelocity.y);
		
		m_velocityMove = m_velocity * _dt;
		m_velocityMove.x *= m_factorMoves.x * m_factorDirectionMoves.x;
		m_velocityMove.y *= m_factorMoves.y;
		
		m_level.CollideWithLayer(BtmLayer.eBtmLayerType.BLT_Physics, this, ref m_velocityMove.x, ref m_velocityMove.y, _onCollideX, _onCollideY, true, false, _collideAgainstAllowed);

		if(m_transportingBlock != null)
		{
			m_oldPos.x = m_transportingBlock.x;
			m_oldPos.y = m_transportingBlock.y;
		}
		else
		{
			m_oldPos.x = x;
			m_oldPos.y = y;
		}
		
		if(m_velocityMove.x != 0.0f || m_velocityMove.y != 0.0f)
		{
			x += m_velocityMove.x;

			if(m_moveState == eMoveState.Falling)
			{
				y += m_velocityMove.y;
			}
		}

		// Contacts resolved here are the ones gathered by the overlap passes at the end of the
		// previous _move.
		_resolveContactBeginEnd();
		_resolveContactGridAlign();

		// Check if crushed
		ActorBase overlappingActor = m_level.GetOverlappingActor(this, BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID, GlobalCoID, 3, 0.8f, _allowOverlapFilter);
		if(overlappingActor != null)
		{
			_crushByActor(overlappingActor);
		}
		else
		{
			m_level.OverlapActor(this, BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID, GlobalCoID, 3, 1.05f, 0.95f, null, _overlapCallback);
			m_level.OverlapActor(this, BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID, GlobalCoID, 3, 0.95f, 1.05f, null, _overlapCallback);
		}

		if(m_moveState != eMoveState.Falling)
		{
			// Overlap with the player layer: bump slimes and psychobots
			overlappingActor = m_level.GetOverlappingActor(this, BtmLayer.eBtmLayerType.BLT_Player, GlobalLiID, GlobalCoID, 3, 1.0f, _allowOverlapFilter);
			if(overlappingActor != null)
			{
				Slime slime		= overlappingActor as Slime;
				if(slime != null)
				{
					Bump(slime);
					slime.Bump(this);
				}
				else
				{
					Psychobot psychobot = overlappingActor as Psychobot;
					if(psychobot != null)
					{
						BumpActor(psychobot);
					}
				}
			}
		}
	}

	public void TriggerExternalCrush(ActorBase _actor)
	{
		_crushByActor(_actor);
	}

	/// <summary>
	/// Only these states allow crushing; Transported, and any state not listed, make the slime
	/// immune.
	/// </summary>
	private bool crushCompatibleState()
	{
		switch(MoveState)
		{
			case eMoveState.Walking:
			case eMoveState.Jumping:
			case eMoveState.ShakeFalling:
			case eMoveState.Falling:
			case eMoveState.FallingReception:
			case eMoveState.Pivoting:
				return true;
			default:
				return false;
		}
	}

	private int curshByActorFrame = 0;

	/// <summary>
	/// The frame stamp allows one crush per rendered frame, so detections from CanHandleBlockMove,
	/// _updateDeath and _move kill only once. The stamp is taken before the visibility check. The
	/// crush direction comes from the block's move info, else from the crusher's own movement, else
	/// from relative position. The splash is placed in the neighbour cell in that direction. The
	/// crusher then gets an element contact, and the slime dies at end of frame.
	/// </summary>
	protected void _crushByActor(ActorBase overlappingActor, MoveInfo _blockMoveInfoOrNil = null, bool _bMakeSplash = true)
	{
		if (!crushCompatibleState ()) {
			return;
		}
		if (curshByActorFrame == Time.frameCount) {
			return;
		}
		curshByActorFrame = Time.frameCount;
		if (Visible && isAlive)
		{
			// Check against slime being transported
			if(m_transportingBlock == overlappingActor)
			{
				return;
			}
			
			// Kill slime
			int dirID;
			if(_blockMoveInfoOrNil != null)
			{
				dirID = ActorBase.DirIdFromDirxDiry(_blockMoveInfoOrNil.dirx, _blockMoveInfoOrNil.diry);
			}
			else if(overlappingActor.MoveDx != 0 || overlappingActor.MoveDy != 0)
			{
				dirID = ActorBase.DirIdFromMove(overlappingActor.MoveDx, overlappingActor.MoveDy);
			}
			else
			{
				float deltaXRight	= overlappingActor.x - x;
				float deltaXLeft	= overlappingActor.x - x;
				if(Math.Abs(deltaXRight) > Math.Abs(deltaXLeft))
				{
					dirID				= deltaXRight > 0 ? E : W;
				}
				else
				{
					dirID				= deltaXLeft > 0 ? N : S;
				}
			}
			
			if(_bMakeSplash)
			{
				overlappingActor.StickSplashFrom(x + ActorBase.Neighbour[dirID,0], y + ActorBase.Neighbour[dirID,1], true);
			}
			
			_triggerMaterialContact(overlappingActor, true);
			GppDestroyEndFrame();

			Manager.feedback.play(FeedbackBank.block.slimeDeath, getScreen(), transform.position, this);
			
			//to unlock psyBig ahcievement
			if ( overlappingActor is Psychobot){
				Manager.achievement.checkKillBigMamarinaAchievement(Level);
			}
		}
	}
	
	/// <summary>
	/// Setting a new carrier first releases any old one. The slime enters Transported only if the
	/// new block is already moving. Releasing puts the slime 1.01 above the carrier and back to
	/// Walking.
	/// </summary>
	protected void _setTransportingBlock(BtmBlockBase _block)
	{
		if(_block != null)
		{
			if(m_transportingBlock != null)
			{
				_setTransportingBlock(null);
			}
			m_transportingBlock = _block;
			
			if(_block.IsMoving())
			{
				_goToState(eMoveState.Transported);
			}
		}
		else if(m_transportingBlock != null)
		{
			y = m_transportingBlock.y + 1.01f;
			m_transportingBlock = null;
			_goToState(eMoveState.Walking);
		}
	}
	
	/// <summary>
	/// Reacts only when the actor is ahead in the direction of travel. Example: facing -1 with the
	/// actor at x-1 gives deltaX=-1, and -1*-1 &gt; 0, so the slime pivots and the actor is
	/// notified.
	/// </summary>
	public void BumpActor(ActorBase _actor)
	{
		float deltaX = _actor.x - x;
		if(deltaX != 0 && deltaX * m_factorDirectionMoves.x > 0)
		{
			_goToState(eMoveState.Pivoting);
			_actor.OnContact(this, 0,0);
		}
	}

	/// <summary>
	/// Uses the same ahead-of-travel test. A Neutral slime ahead is given this slime's Fire or
	/// HighVoltageBeam, which applies at the start of its next TacUpdate.
	/// </summary>
	public void Bump(Slime _other)
	{
		float deltaX = _other.x - x;
		if(deltaX != 0 && deltaX * m_factorDirectionMoves.x > 0)
		{
			if(_other.SlimeElement == eElement.Neutral && SlimeElement != eElement.Neutral)
			{
				if(SlimeElement == eElement.Fire)
				{
					_other.SetNextAutoElement(eElement.Fire);
				}
				else if(SlimeElement == eElement.HighVoltageBeam)
				{
					_other.SetNextAutoElement(eElement.HighVoltageBeam);
				}
			}

			_goToState(eMoveState.Pivoting);
		}
	}

	/// <summary>
	/// Snaps to the cell centre and drops any carrier. m_oldPos is set to the target so grid
	/// alignment sees no crossing from the jump. Teleport calls during the next three TacUpdates
	/// are ignored.
	/// </summary>
	public void Teleport(int _globalLi, int _globalCo)
	{
		if(m_teleportCoolDownFrame <= 0)
		{
			float targetX, targetY;
			BtmGridUtil.SnapToGrid(_globalLi, _globalCo, out targetX, out targetY);

			_detachTransportingBlock();
			
			m_oldPos.x = targetX;
			m_oldPos.y = targetY;

			x = targetX;
			y = targetY;

			m_teleportCoolDownFrame = 3;
			
			_syncTransform(true);
		}
	}
	
	/// <summary>
	/// A carrier moving horizontally passes its direction through WalkingDirDeffered, which the
	/// Walking entry turns into the new facing.
	/// </summary>
	private void _detachTransportingBlock()
	{
		if(m_transportingBlock != null)
		{
			if(m_transportingBlock.MoveDx != 0)
			{
				WalkingDirDeffered = m_transportingBlock.MoveDx > 0 ? 1 : -1;
				GoToState(eMoveState.Walking);
			}
			else if(m_transportingBlock.MoveDy != 0)
			{
				GoToState(eMoveState.Walking);
			}
			else
			{
				GoToState(eMoveState.Walking);
			}
			_setTransportingBlock(null);
		}
	}
	
	public void SetNextAutoElement(eElement _nextElement){
		m_bautoChangeElement = true;
		m_nextAutoElement = _nextElement;
	}
	
	
	
	/// <summary>
	/// Adds each actor at most once per frame. An actor is kept if it was already a contact last
	/// frame or reports CollisionCompatibleState. The cast expects every physics-layer overlap to
	/// be a BtmBlockBase.
	/// </summary>
	protected void _overlapCallback(ActorBase _overlappingActor)
	{
		// Ignoring block transported
		// Adding blocks with its position "locked" (because we are inside while checking for CollisionCompatibleState)
		if(!m_contactThisFrame.Contains(_overlappingActor))
		{
			if(m_contactLastFrame.Contains(_overlappingActor) || ((BtmBlockBase)_overlappingActor).CollisionCompatibleState)
			{
				m_contactThisFrame.Add(_overlappingActor);
			}
		}
	}
	
	/// <summary>
	/// Decides which actors may crush or bump the slime. AlwaysStatic actors and the carrier never
	/// count. A non-standing block counts. A standing block counts while the slime rides something,
	/// or when it moves (the cannon ID excepted), or when it is the door item. Non-block actors
	/// always count.
	/// </summary>
	protected bool _allowOverlapFilter(ActorBase _other)
	{
		if(_other.AlwaysStatic)
		{
			return false;
		}
		BtmBlockBase blockOrNull = _other as BtmBlockBase;
		if(blockOrNull != null)
		{
			if(m_transportingBlock == blockOrNull)
			{
				return false;
			}
			if(!blockOrNull.Standing)
			{
				return true;
			}
			if(m_transportingBlock != null)
			{
				return true;
			}
			if(blockOrNull.ID != BtmBlockPalette.CanonID && blockOrNull.IsMoving())
			{
				return true;
			}
			if(blockOrNull.ID == DoorItem)
			{
				return true;
			}

			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Compares the cell of the point half a cell ahead in the movement direction before and after
	/// the move. A change means a cell boundary was crossed. Horizontal movement is checked first;
	/// vertical is checked only when x did not move. While riding, movement is measured from the
	/// carrier's stored position.
	/// </summary>
	protected void _resolveContactGridAlign()
	{
		float movex = x - m_oldPos.x;
		float movey = y - m_oldPos.y;
		
		if(m_transportingBlock != null)
		{
			movex = m_transportingBlock.x - m_oldPos.x;
			movey = m_transportingBlock.y - m_oldPos.y + 1;
		}

		if(movex * movex > 0)
		{
			// --> X
			float deltaWithOffset = 1.0f * (movex > 0 ? 0.5f : -0.5f);
			int sign = deltaWithOffset > 0 ? 1 : -1;
			
			int newLi, newCo;
			BtmGridUtil.GetCellID(x + deltaWithOffset, y, out newLi, out newCo);

			int oldLi, oldCo;
			BtmGridUtil.GetCellID(m_oldPos.x + deltaWithOffset, m_oldPos.y, out oldLi, out oldCo);
			
			if(oldCo != newCo)
			{
				BtmGridUtil.GetCellID(x, y, out newLi, out newCo);
				oldCo = newCo + sign;

				_onGridAlign(oldLi, oldCo, newLi, newCo, true, false);
			}
		}
		else if(movey * movey > 0)
		{
			// --> Y
			float deltaWithOffset = 1f * (movey > 0 ? 0.5f : -0.5f);
			int sign = deltaWithOffset > 0 ? 1 : -1;
			
			int newLi, newCo;
			BtmGridUtil.GetCellID(x, y + deltaWithOffset, out newLi, out newCo);
			
			int oldLi, oldCo;
			BtmGridUtil.GetCellID(m_oldPos.x, m_oldPos.y + deltaWithOffset, out oldLi, out oldCo);
			
			if(oldLi != newLi)
			{
				BtmGridUtil.GetCellID(x, y, out newLi, out newCo);
				oldLi = newLi + sign;
				_onGridAlign(oldLi, oldCo, newLi, newCo, false, true);
			}
		}
	}

	/// <summary>
	/// For a horizontal crossing, contact-end goes to the three rows at the old column and
	/// contact-begin to the three rows at the new column, with direction (0,-ite). A vertical
	/// crossing does the same over three columns, with direction (-ite,0). The slime is then
	/// recorded as grid-aligned this frame.
	/// </summary>
	protected void _onGridAlign(int _oldLi, int _oldCo, int _li, int _co, bool _bHorizontal, bool _bVertical)
	{
		// Horizontal
		if(_bHorizontal)
		{
			for(int ite = -1; ite <= 1; ite++)
			{
				if(_oldLi != _li || _oldCo != _co)
				{
					ActorBase actor = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _oldLi + ite, _oldCo, null);
					if(actor != null)
					{
						actor.OnContactGridAlignEnd(this, 0, -ite);
					}
				}
				
				ActorBase actorBehind = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _li + ite, _co, null);
				if(actorBehind != null)
				{
					actorBehind.OnContactGridAlign(this, 0, -ite);
				}
			}
		}
		
		// Vertical
		if(_bVertical)
		{
			for(int ite = -1; ite <= 1; ite++)
			{
				if(_oldLi != _li || _oldCo != _co)
				{
					ActorBase actor = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _oldLi, _oldCo + ite, null);
					if(actor != null)
					{
						actor.OnContactGridAlignEnd(this, -ite, 0);
					}
				}

				ActorBase actorBehind = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _li, _co + ite, null);
				if(actorBehind != null)
				{
					actorBehind.OnContactGridAlign(this, -ite, 0);
				}
			}
		}
		
		m_level.AddActorGridAlignedThisFrame(this, 0, 0, BtmBlockBase.eBlockState.BS_Unkown);
	}
	
	/// <summary>
	/// Actors new this frame get a begin event and actors that disappeared get an end event. The
	/// lists are swapped so last frame's list is reused and cleared, not reallocated. Nothing runs
	/// while both lists are empty.
	/// </summary>
	protected void _resolveContactBeginEnd()
	{
		if(m_contactThisFrame.Count > 0 || m_contactLastFrame.Count > 0)
		{
			if(m_contactThisFrame.Count > 0)
			{
				foreach(ActorBase actor in m_contactThisFrame)
				{
					if(!m_contactLastFrame.Contains(actor))
					{
						_triggerMaterialContact(actor, true);
					}
				}
			}
			
			if(m_contactLastFrame.Count > 0)
			{
				foreach(ActorBase actor in m_contactLastFrame)
				{
					if(!m_contactThisFrame.Contains(actor))
					{
						_triggerMaterialContact(actor, false);
					}
				}
			}
			
			// Swap lists
			List<ActorBase> tmp = m_contactLastFrame;
			m_contactLastFrame = m_contactThisFrame;
			m_contactThisFrame = tmp;
			m_contactThisFrame.Clear();
		}
	}
	
	/// <summary>
	/// Hitting another slime sideways makes this one pivot and bumps the other against it.
	/// </summary>
	protected void _onCollidePlayerX(ActorBase _actor)
	{
		if(_actor != null && _actor != this)
		{
			Slime slime = _actor as Slime;
			if(slime != null)
			{
				_goToState(eMoveState.Pivoting);
				slime.Bump(this);
			}
		}
	}
	
	protected void _onCollidePlayerY(ActorBase _actor)
	{
		;
	}
	
	/// <summary>
	/// Actors touched last frame always stay solid. Otherwise shaking or attracting blocks are
	/// passed through. The cast expects a BtmBlockBase.
	/// </summary>
	protected bool _collideAgainstAllowed(ActorBase _actor)
	{
		if(m_contactLastFrame.Contains(_actor))
		{
			return true;
		}
		
		BtmBlockBase block = (BtmBlockBase)_actor;
		if(block.State == BtmBlockBase.eBlockState.BS_Shaking || block.IsAttracting())
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Hitting something sideways turns the slime around unless it is falling, and notifies the
	/// obstacle.
	/// </summary>
	protected void _onCollideX(ActorBase _actor)
	{
		if(m_moveState != eMoveState.Falling)
		{
			_goToState(eMoveState.Pivoting);
			if(_actor != null)
			{
				_actor.OnContact(this, 0,0);
			}
		}
	}
	
	/// <summary>
	/// Landing on a moving block below makes it the new carrier.
	/// </summary>
	protected void _onCollideY(ActorBase _actor)
	{
		if(_actor != null && _actor.y < y)
		{
			BtmBlockBase block = _actor as BtmBlockBase;
			if(block != null && block.IsMoving() && m_transportingBlock != block)
			{
				_setTransportingBlock(block);
			}
		}
	}
	
	/// <summary>
	/// Only a non-neutral slime spreads its element. The direction is the cell delta to the actor;
	/// when both deltas share a sign, x is zeroed. Example: delta (1,1) becomes (0,1), while (1,-1)
	/// is kept.
	/// </summary>
	protected void _triggerMaterialContact(ActorBase _actor, bool _bBegin)
	{
		if(_actor != null && m_element != eElement.Neutral)
		{
			if(_bBegin)
			{
				int dirx = _actor.GlobalCoID - GlobalCoID;
				int diry = _actor.GlobalLiID - GlobalLiID;
				if(dirx * diry > 0)
				{
					dirx = 0;
				}

				_actor.OnElementContact(this, m_element, dirx, diry);
			}
			else
			{
				_actor.OnElementContactEnd(this, m_element);
			}
		}
	}

	#region IArchivable
	public bool useArchive
	{
		get { return true; }
	}
	public Type archiveType
	{
		get { return typeof(FrameArchive); }
	}
	public int sizeOf
	{
		get { return FrameArchive.sizeOf; }
	}
	public object Save()
	{
		return new FrameArchive()
		{
			isAlive = this.isAlive,
			position = this.transform.position,
			x = this.x,
			y = this.y,
			m_factorDirectionMoves = this.m_factorDirectionMoves,
			slimeElement = this.SlimeElement,
			moveState = this.MoveState,
		};
	}
	/// <summary>
	/// Unregisters before Load overwrites the position, so registration is not left at the old
	/// place.
	/// </summary>
	public void PreLoad()
	{
		this.Unregister();
	}
	/// <summary>
	/// The element is restored through the setter, so the texture and particle loop refresh only if
	/// the element changed. GoToState replays the state's entry effects, and the special scale is
	/// recomputed with the same state as previous and next.
	/// </summary>
	public void Load(object _frame)
	{
		FrameArchive fa = (FrameArchive)_frame;
		this.isAlive = fa.isAlive;
		this.transform.position = fa.position;
		this.x = fa.x;
		this.y = fa.y;
		this.m_factorDirectionMoves = fa.m_factorDirectionMoves;
		this.SlimeElement = fa.slimeElement;
		this.GoToState(fa.moveState);
		this._updateSpecialScale(fa.moveState, fa.moveState);
	}
	public void Pause()
	{
		this.enabled = false;
	}
	public void Unpause()
	{
		this.enabled = true;
	}
	#endregion

	/// <summary>
	/// Adds the slime to the rewind archive and ensures the companion block exists; a newly created
	/// block registers itself there too.
	/// </summary>
	internal void RewindRegisterSelfAndBlock()
	{
		BtmRewind.instance.ManuallyAddArchive(this);
		_checkBlockSlimeCreated();
	}

	/// <summary>
	/// A pending walking direction: positive means right, negative means left, and 0 means none.
	/// Entering Walking consumes it and resets it to 0.
	/// </summary>
	private int m_walkingDirDeffered;
	public int WalkingDirDeffered
	{
		get { return m_walkingDirDeffered; }
		set { m_walkingDirDeffered = value; }
	}

	/// <summary>
	/// Detaches only when the given block is the current carrier.
	/// </summary>
	public void DetachTransportingBlock(BtmBlockBase btmBlockBase)
	{
		if(m_transportingBlock == btmBlockBase)
		{
			_detachTransportingBlock();
		}
	}
}
