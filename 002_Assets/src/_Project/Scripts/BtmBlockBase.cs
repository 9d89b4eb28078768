/*
 * Drives one grid block through a state machine of standing, shaking, falling, sliding, magnet
 * flight, mouth attraction and canon rejection, asking the level's material palette what the
 * block's material allows. Every transition goes through _goToState, which runs _onLeaveState,
 * _onEnterState, then contact and shield bookkeeping; _onEnterState installs the per-frame handler
 * that TacUpdate calls. _onMoveGridAlign judges each cell crossed: stick, enter an actor, stop, or
 * fly into the void, while the block manager owns the falling, sliding and flying lists.
 * BtmBlockGroup shares membership and syncs states. Save and Load round-trip the block through
 * FrameArchive and _goToStateForced.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Besides its actor role, the block takes part in frame archiving through useArchive, archiveType,
/// sizeOf, Save, PreLoad and Load near the end of the class.
/// </summary>
public class BtmBlockBase : ActorBase, IArchivable {

	// ------------------------------------------------------------------------- Types

    public enum eBlockState {
        BS_Unkown,

		// normal
		BS_Standing,

		// balance test level
		BS_Teleporting,

		// falling
		BS_Falling,

		// attractor related
		BS_ShakeAttracting,
		BS_MouthAttracting,
		BS_MouthAttracted,
		BS_RejectAppearing,
        BS_CanonRejectAppearing,

		// revert states
		BS_Rejecting,
		BS_Shaking,

		// others
        BS_Electrified,
        BS_Destroying,
        BS_InsideActor,

        BS_CanonRejecting,

        BS_RejectingInVoid,

        BS_MagnetFlying,
        BS_MagnetStanding,
        BS_MagnetGroupFlying
    }

	/// <summary>
	/// Only passed to SetPathCreatedDir, which does nothing in this class, so the value matters
	/// only to subclasses that override it.
	/// </summary>
	public enum ePathCreatedDir
	{
		None,
		LeftTop,
		LeftBottom,
		RightTop,
		RightBottom
	}

	/// <summary>
	/// Signature of the per-frame handler stored in m_updateDelegate and run by TacUpdate.
	/// </summary>
	public delegate void UpdateStateDelegate();


    // ------------------------------------------------------------------------- Fields

    private const int PsychobotID = BtmBlockPalette.PsychobotID;

    /// <summary>
    /// Written through the Group setter, so OnGroupChanged fires and a freed standing block re-arms
    /// its fall check.
    /// </summary>
    protected BtmBlockGroup m_group;
    /// <summary>
    /// Changed only in _goToState and _goToStateForced; AlwaysStatic blocks take the new value
    /// without any enter or leave handling.
    /// </summary>
    protected eBlockState m_state;
    /// <summary>
    /// Holds the state left by the last _goToState, and is already updated when _onLeaveState runs,
    /// so in that handler StateOld equals the state being left. _goToStateForced resets it to
    /// BS_Unkown.
    /// </summary>
    protected eBlockState m_oldState;
    /// <summary>
    /// Countdown in seconds for shaking and the two attraction states, reduced by
    /// BtmTime.frozenDeltaTime each frame; the flying states store their flight time here when
    /// entered.
    /// </summary>
    protected float m_helperTimeLeft;
    /// <summary>
    /// Grid direction of travel, one of -1, 0 or 1 per axis in the paths shown; entering Standing,
    /// MagnetStanding, Shaking or either attraction state zeroes both axes.
    /// </summary>
    protected int m_dirx;
    protected int m_diry;
    /// <summary>
    /// The attractor for ShakeAttracting and MouthAttracting; _updateMouthAttracting casts it to
    /// IAttractor, so it must implement that interface while mouth attraction runs.
    /// </summary>
    protected ActorBase m_actorHelper;
    /// <summary>
    /// _onEnterState clears this on every state entry and then sets the handler that the new state
    /// needs; null means no per-frame state work.
    /// </summary>
    protected UpdateStateDelegate m_updateDelegate;


    // ------------------------------------------------------------------------- Public

    public bool IsCollectable {
        get {
            return IsCollectableOverride() && m_level.ActorPalette.m_materialPalette.CanBeCollected( Material );
        }
    }

    public bool IsBeamCollectable {
        get {
            return m_level.ActorPalette.m_materialPalette.CanBeBeamCollected( Material );
        }
    }

	/// <summary>
	/// Reported to the base class through _canStickSplash; without a level it answers true instead
	/// of reading the palette.
	/// </summary>
	public bool CanReceiveStickSplash {
		get {
			if (m_level == null) {
				// temp 
				return true;
			}
			return m_level.ActorPalette.m_materialPalette.CanReceiveStickSplash( Material );
		}
	}

    public bool CanFall {
        get {
            return CanFallOverride() && m_level.ActorPalette.m_materialPalette.CanFall( Material );
        }
    }

    public bool CanFly {
        get {
            return m_level.ActorPalette.m_materialPalette.CanFly( Material );
        }
    }

	/// <summary>
	/// A block still appearing from a normal reject refuses magnet attraction before the subclass
	/// hook or palette are asked.
	/// </summary>
	public bool CanMagnetAttract( eDirection _fromDir ) {
		if (m_state == eBlockState.BS_RejectAppearing) {
			return false;
		}
        return CanMagnetAttractOverride( _fromDir ) && m_level.ActorPalette.m_materialPalette.CanBeMagnetAttracted( Material );
    }

    public bool CanStickWithOtherThings {
        get {
            return m_level.ActorPalette.m_materialPalette.CanStickWithOtherMaterial( Material );
        }
    }

    public bool CanStickThings {
        get {
            return m_level.ActorPalette.m_materialPalette.CanStickOtherMaterials( Material );
        }
    }

    public bool CanLaserBurn {
        get {
            return m_level.ActorPalette.m_materialPalette.CanBurn( Material );
        }
    }


    /// <summary>
    /// Reads and writes go through m_group; GetGroup exposes the same value to ActorBase callers.
    /// </summary>
    public BtmBlockGroup Group {
        get {
            return m_group;
        }
		// Acts only on a real change. When a standing block leaves a group for no group and has no
		// pending handler, _updateStanding is re-armed, because _checkFall skips grouped blocks
		// and a freed block would otherwise never test for falling.
		set {
			if (m_group != value) {
                BtmBlockGroup oldGroup = m_group;
				m_group = value;
				OnGroupChanged( oldGroup, m_group );
                if (Standing && oldGroup != null && value == null && m_updateDelegate == null) {
                    m_updateDelegate = _updateStanding;
                }
			}
		}
    }
    
    public override BtmBlockGroup GetGroup() {
        return Group;
    }

    // BEGIN SETTINGS
    public float TimeFall {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeFall;
        }
    }

    public float TimeMagnetFly {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeMagnetFly;
        }
    }

    public float TimeWindFly {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeWindFly;
        }
    }

    public float TimeShake {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeShake;
        }
    }

    public float TimeShakeAttracting {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeShakeAttracting;
        }
    }

    public float TimeReject {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeReject;
        }
    }

	public float CanonTimeReject {
		get {
			return BtmMain.Instance.GameplayTable.CanonTimeReject;
		}
	}

    public float TimeAttrackMouth {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeAttrackMouth;
        }
    }

    public float TimeRejectAppearing {
        get {
            return BtmMain.Instance.GameplayTable.BlockTimeRejectAppearing;
        }
    }

    public float FreqShake {
        get {
            return BtmMain.Instance.GameplayTable.BlockFreqShake;
        }
    }

    public float AmplitudeShake {
        get {
            return BtmMain.Instance.GameplayTable.BlockAmplitudeShake;
        }
    }
    // END SETTINGS


    public bool CanPlayerPassThrough {
        get {
            return m_level.ActorPalette.m_materialPalette.CanPlayerPassThrough( Material );
        }
    }

    /// <summary>
    /// Picks the canon-slide palette rule when the sliding block is in a canon state, and the
    /// normal slide rule otherwise.
    /// </summary>
    public bool CanBeDestroyedBySlide( bool _bCanonSlide) {
		if (_bCanonSlide) {
			return CanBeDestroyedByCanonSlideInternal;
		}
		return CanBeDestroyedBySlideInternal;
    }

    public bool CanBeDestroyedBySlideInternal {
        get {
            return m_level.ActorPalette.m_materialPalette.CanBeDestroyedBySlide( Material );
        }
    }

    public bool CanBeDestroyedByCanonSlideInternal {
        get {
            return m_level.ActorPalette.m_materialPalette.CanBeDestroyedByCanonSlide( Material );
        }
    }

    public int Dirx {
        get {
            return m_dirx;
        }
        protected set {
			m_dirx = value;
        }
    }

    public int Diry {
        get {
            return m_diry;
        }
        protected set {
			m_diry = value;
        }
    }

    [BtmEditorLiveDebugViewDataAttribute( "State" )]
    public eBlockState State {
        get {
            return m_state;
        }
    }

    public eBlockState StateOld {
        get {
            return m_oldState;
        }
    }

    [BtmEditorLiveDebugViewDataAttribute( "GroupID" )]
    public string GroupID {
        get {
            return m_group != null ? m_group.ID.ToString() : "none";
        }
    }

    [BtmEditorLiveTweakDataAttribute( "GroupHighlighted" )]
    public bool GroupHighlighted {
        get {
            return m_group != null && m_group.Highlighted;
        }
        set {
            if (m_group != null) {
                m_group.StartHighlight( this );
            }
        }
    }

    public virtual void OnTrySlideInDir( int _dirx ) {
    }

	public virtual void SetCustomStickOffset( SlimeStick _visuals, int _dir ) {
	}

	public virtual bool CanBeGrouped() {
		return true;
	}

	/// <summary>
	/// Only Mirror, Iron and Cloud blocks report true here.
	/// </summary>
	public bool CanBeMoveHandled() {
		return Material == eMaterial.Mirror || Material == eMaterial.Iron || Material == eMaterial.Cloud;
	}

	public virtual void SetPathCreatedDir( BtmBlockBase.ePathCreatedDir _direction ) {
	}


	public virtual void LateUpdateManaged() {
	}

    public virtual void OnGroupChanged( BtmBlockGroup _oldGroup, BtmBlockGroup _newGroup ) {
    }

    public override bool UseIsometricPicking() {
        return true;
    }

    /// <summary>
    /// Void slime placed in the editor sends OnContact to each of its four neighbours; since such a
    /// block takes the AlwaysStatic path of OnContact, this spawns the stick decorators for
    /// neighbours that can stick. Neighbour[i, 1] offsets the row and Neighbour[i, 0] the column.
    /// </summary>
    public override void OnEditiorInstanciated() {
        base.OnEditiorInstanciated();
        if (Material == eMaterial.VoidSlime) {
            for (int i = 0; i < 4; ++i) {
                BtmBlockBase neighbour = (BtmBlockBase)m_level.GetActorAt( m_layer, GlobalLiID + Neighbour[i, 1], GlobalCoID + Neighbour[i, 0] );
                if (neighbour != null) {
                    OnContact( neighbour, 0, 0 );
                }
            }
        }
    }

    /// <summary>
    /// Ends every contact on this layer and removes the slime decorators on all four sides, casting
    /// 0 to 3 straight to eDirection.
    /// </summary>
    public override void OnEditiorDestroyed() {
        base.OnEditiorDestroyed();
        PropagateContactEndMessage( m_layer );
        if (Material == eMaterial.VoidSlime) {
            for (int i = 0; i < 4; ++i) {
                m_level.SlimeGroundManager.UnspawnStickDecorator( this, (eDirection)i );
            }
        }
    }

    /// <summary>
    /// The material behaviour sees the continuing move first, then the moving actor is told that
    /// this block lets it continue.
    /// </summary>
    public override void HandleMoveContinue( ActorBase _actor, int _dirx, int _diry ) {
        if (m_materialBehavior != null) {
            m_materialBehavior.HandleMoveContinue( _actor );
        }
        _actor.OnMoveContinue( this, _dirx, _diry );
    }

    /// <summary>
    /// Redraws the block's visual mesh shifted by _highlightOffset with the highlight material;
    /// Graphics.DrawMesh draws for one frame only, so callers must repeat it every frame the
    /// highlight should show.
    /// </summary>
    public virtual void DrawGroupStickHilight( Vector3 _highlightOffset, UnityEngine.Material _hilightMaterial ) {
        _drawGroupHilight( VisualBase.gameObject, _highlightOffset, _hilightMaterial );
    }

    public virtual void HandleSubSpriteMaterialChange( eMaterial _nextMaterial ) {
    }

    public virtual void ScaleSubSprites( float _sx, float _sy ) {
    }

    /// <summary>
    /// The object must carry a MeshFilter, as its shared mesh is drawn on layer 0 at the object's
    /// world position plus the offset and its rotation.
    /// </summary>
    protected void _drawGroupHilight( GameObject _object, Vector3 _highlightOffset, UnityEngine.Material _hilightMaterial ) {
        MeshFilter meshFilter = _object.GetComponent<MeshFilter>();
        Transform objectTransform = _object.transform;
        Graphics.DrawMesh( meshFilter.sharedMesh, objectTransform.position + _highlightOffset, objectTransform.rotation, _hilightMaterial, 0 );
    }

    /// <summary>
    /// Asks the group of each of the four neighbours to recheck sticking this frame; neighbours
    /// without a group are skipped, and nothing happens without a level.
    /// </summary>
    public void TriggerCheckStickThisFrameAround() {
        if (m_level == null) {
            return;
        }
        for (int i = 0; i < 4; ++i) {
            BtmBlockBase neighbour = (BtmBlockBase)m_level.GetActorAt( m_layer, GlobalLiID + Neighbour[i, 1], GlobalCoID + Neighbour[i, 0] );
            if (neighbour != null && neighbour.Group != null) {
                neighbour.Group.CheckStickingThisFrame();
            }
        }
    }

    public void ContinueMove( int _dirx, int _diry ) {
        // Because && binds tighter than ||, the slide-destroy check runs for any horizontal
        // direction, and for purely vertical motion only when this block itself can't be destroyed
        // by sliding.
        if (_dirx != 0 || _diry != 0 && !CanBeDestroyedBySlide( IsCanonState( State ) )) {
            _checkSlideDestroy( _dirx, _diry );
        }
    }

    /// <summary>
    /// Reads the group's synced state, not this block's own state.
    /// </summary>
    public bool StandingGroup {
        get {
            return m_group != null && m_group.SyncedState == eBlockState.BS_Standing;
        }
    }

    public bool Shaking {
        get {
            return IsShakingState( m_state );
        }
    }

    public bool GrabableState {
        get {
            return IsGrabableState( m_state );
        }
    }

    public bool Magnet {
        get {
            return IsMagnetState( m_state );
        }
    }

    public bool Standing {
        get {
            return IsStandingState( m_state );
        }
    }

    public bool RejectAppearing {
        get {
            return State == eBlockState.BS_RejectAppearing || State == eBlockState.BS_CanonRejectAppearing;
        }
    }

    /// <summary>
    /// Standing states minus Shaking and ShakeAttracting, since IsShakingState covers both.
    /// </summary>
    public bool CollisionCompatibleState {
        get {
            return !Shaking && Standing;
        }
    }

    public bool CanonRejecting {
        get {
            return IsCanonState( m_state );
        }
    }

    public bool ShouldRegister {
        get {
            return StateShouldRegister( m_state ) && m_level != null;
        }
    }

    /// <summary>
    /// Returns false for states in which the block is removed, inside another actor or still
    /// appearing; Load passes this result to _syncTransform for the saved state.
    /// </summary>
    public static bool StateShouldRegister( eBlockState _state ) {
        switch (_state) {
            case eBlockState.BS_Unkown:
            case eBlockState.BS_MouthAttracting:
            case eBlockState.BS_MouthAttracted:
            case eBlockState.BS_RejectAppearing:
            case eBlockState.BS_CanonRejectAppearing:
            case eBlockState.BS_Destroying:
            case eBlockState.BS_InsideActor:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// RejectingInVoid counts as a canon state, so canon rules such as slide destruction and the
    /// shield keep applying while the shot crosses the void.
    /// </summary>
    public static bool IsCanonState( eBlockState _state ) {
        return _state == eBlockState.BS_CanonRejecting || _state == eBlockState.BS_CanonRejectAppearing || _state == eBlockState.BS_RejectingInVoid;
    }

    public static bool IsRemovingState( eBlockState _state ) {
        return _state == eBlockState.BS_MouthAttracting || _state == eBlockState.BS_Destroying;
    }

    public static bool IsShakingState( eBlockState _state ) {
        return _state == eBlockState.BS_Shaking || _state == eBlockState.BS_ShakeAttracting;
    }

    /// <summary>
    /// Only BS_Shaking is excluded, so a block in BS_ShakeAttracting still counts as grabbable.
    /// </summary>
    public static bool IsGrabableState( eBlockState _state ) {
        return IsStandingState( _state ) && _state != eBlockState.BS_Shaking;
    }

    public static bool IsMagnetState( eBlockState _state ) {
        return _state == eBlockState.BS_MagnetStanding || _state == eBlockState.BS_MagnetFlying;
    }

    /// <summary>
    /// Adds BS_MagnetGroupFlying to the two states IsMagnetState accepts.
    /// </summary>
    public static bool IsMagnetForceMoveState( eBlockState _state ) {
        return _state == eBlockState.BS_MagnetStanding || _state == eBlockState.BS_MagnetFlying || _state == eBlockState.BS_MagnetGroupFlying;
    }

    public static bool IsStandingState( eBlockState _state ) {
        return _state == eBlockState.BS_Standing || _state == eBlockState.BS_Electrified || _state == eBlockState.BS_Shaking || _state == eBlockState.BS_ShakeAttracting || _state == eBlockState.BS_InsideActor || _state == eBlockState.BS_MagnetStanding;
    }

    /// <summary>
    /// BS_RejectAppearing is not a sliding state, while BS_CanonRejectAppearing is.
    /// </summary>
    public static bool IsSlidingState( eBlockState _state ) {
        return _state == eBlockState.BS_CanonRejecting || _state == eBlockState.BS_Rejecting || _state == eBlockState.BS_CanonRejectAppearing || _state == eBlockState.BS_RejectingInVoid;
    }

    public static bool IsFallingState( eBlockState _state ) {
        return _state == eBlockState.BS_CanonRejecting || _state == eBlockState.BS_CanonRejectAppearing || _state == eBlockState.BS_RejectingInVoid || _state == eBlockState.BS_Falling;
    }

    public static bool IsRejectingState( eBlockState _state ) {
        return _state == eBlockState.BS_RejectAppearing || _state == eBlockState.BS_Rejecting || _state == eBlockState.BS_CanonRejecting || _state == eBlockState.BS_CanonRejectAppearing || _state == eBlockState.BS_RejectingInVoid;
    }

    public static bool IsAttractingState( eBlockState _state ) {
        return _state == eBlockState.BS_MouthAttracting;
    }

    /// <summary>
    /// _goToStateForced uses this to stop an attraction shield when a load replaces one of these
    /// states.
    /// </summary>
    public static bool IsAttractionShieldState( eBlockState _state ) {
        switch (_state) {
            case eBlockState.BS_ShakeAttracting:
            case eBlockState.BS_MouthAttracting:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// AlwaysStatic blocks, blocks without a level and blocks in edit mode disable the component.
    /// Non-static blocks join neighbouring groups, and only a still-enabled standing block tests
    /// for falling at once.
    /// </summary>
    public override void Start() {
        base.Start();
        if (AlwaysStatic || m_level == null || m_level.IsInEditMode()) {
            base.enabled = false;
        }
        if (!AlwaysStatic) {
            CheckGroupAffect();
        }
        if (base.enabled && Standing) {
            _checkFall();
        }
    }

    /// <summary>
    /// Order each frame: state handler, then material behaviour, then transform sync with false.
    /// </summary>
    protected override void TacUpdate() {
        if (m_updateDelegate != null) {
            m_updateDelegate();
        }
        if (m_materialBehavior != null) {
            m_materialBehavior.Update();
        }
        _syncTransform( false );
    }

    protected virtual bool IsCollectableOverride() {
        return true;
    }

    protected virtual bool CanFallOverride() {
        return true;
    }

    protected virtual bool CanMagnetAttractOverride( eDirection _direction ) {
        return true;
    }

    /// <summary>
    /// Only the magnet flying states count as moving, and only with a nonzero direction; falling
    /// and rejecting blocks report false here.
    /// </summary>
    public override bool IsMoving() {
        return (Dirx != 0 || Diry != 0) && (State == eBlockState.BS_MagnetFlying || State == eBlockState.BS_MagnetGroupFlying);
    }

    protected override bool _canBeElectric() {
        return true;
    }

    protected override bool _canStickSplash() {
        return CanReceiveStickSplash;
    }

    /// <summary>
    /// The cell is released before the block enters BS_InsideActor. Since both the old standing
    /// state and InsideActor are standing states, _goToState sends no contact end or begin
    /// messages.
    /// </summary>
    protected override void _OnHandlingBegin() {
        Unregister();
        _goToState( eBlockState.BS_InsideActor );
    }

    /// <summary>
    /// Entering BS_Standing already registers the block and resets its direction before Register
    /// runs.
    /// </summary>
    protected override void _OnHandlingEnd( int _dirx, int _diry ) {
        _goToState( eBlockState.BS_Standing );
        Register();
    }

    /// <summary>
    /// Reject only acts on a BS_Standing block, so the state is forced first. North maps to (0, 1),
    /// South to (0, -1), East to (1, 0) and West to (-1, 0); the canon flag sends the block to
    /// BS_CanonRejectAppearing, and the shield starts only if that state was reached.
    /// </summary>
    protected override void _OnHandlingImpulse( eDirection _direction, float _speed ) {
        _goToState( eBlockState.BS_Standing );
        switch (_direction) {
            case eDirection.North:
                Reject( x, y, 0, 1, true );
                break;
            case eDirection.South:
                Reject( x, y, 0, -1, true );
                break;
            case eDirection.East:
                Reject( x, y, 1, 0, true );
                break;
            case eDirection.West:
                Reject( x, y, -1, 0, true );
                break;
        }
        if (IsCanonState( m_state )) {
            BtmMain.Instance.RejectCanonShieldManager.StartCanonShield( this, _direction );
        }
    }

    /// <summary>
    /// Only standing blocks react. A grouped block asks its group to recheck splitting and
    /// sticking; an ungrouped one looks for new groups, but only when neither material is None, and
    /// the same guard gates the zero-direction grid check.
    /// </summary>
    protected override void _onMaterialChanged( eMaterial _oldMaterial, eMaterial _newMaterial ) {
        if (!Standing) {
            return;
        }
        if (m_group != null) {
            m_group.CheckGroupSplitThisFrame( this, true );
            m_group.CheckStickingThisFrame();
        }
        else if (_oldMaterial != eMaterial.None && _newMaterial != eMaterial.None) {
            CheckGroupAffect();
        }
        if (m_level != null && _oldMaterial != eMaterial.None && _newMaterial != eMaterial.None) {
            OnGridAlignMoveCheck( 0, 0, true );
        }
    }

    /// <summary>
    /// The material behaviour always sees the element; a TNT blast also destroys the block when its
    /// TNTBlow rule allows.
    /// </summary>
    public override void OnElementContact( ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry ) {
        if (m_materialBehavior != null) {
            m_materialBehavior.OnElementContact( _sourceOrNil, _element, _dirx, _diry );
        }
        if (_element == eElement.TNTBlow && CanBeDestroyedByTNT) {
            GppDestroy();
        }
    }

    public void _checkSlimeGroundContact( ActorBase _actor, bool _bBeginContact ) {
        // A decorator change needs a void-slime ground block and a block on the same layer that is
        // neither static nor considered static, can stick things, and is not at a border void. The
        // contact actor is cast to BtmBlockBase before any type check, so same-layer contacts must
        // be blocks.
        if (Material == eMaterial.VoidSlime && _actor.LayerID == LayerID && !((BtmBlockBase)_actor).AlwaysStatic && !_actor.IsConsideredAsStatic() && ((BtmBlockBase)_actor).CanStickThings && !BtmGridUtil.IsBorderVoidAt( _actor )) {
            if (_bBeginContact) {
                // The side is taken from the offset toward the contact actor, so a block one
                // column to the right gets the decorator on that side.
                m_level.SlimeGroundManager.SpawnStickDecorator( this, (eDirection)DirIdFromMove( _actor.x - x, _actor.y - y ) );
            }
            else {
                m_level.SlimeGroundManager.UnspawnStickDecorator( this, (eDirection)DirIdFromMove( _actor.x - x, _actor.y - y ) );
            }
        }
    }

    /// <summary>
    /// AlwaysStatic blocks only manage slime decorators and skip the material behaviour; the
    /// direction arguments are not used here.
    /// </summary>
    public override void OnContact( ActorBase _actorContact, int _dirx, int _diry ) {
        if (AlwaysStatic) {
            _checkSlimeGroundContact( _actorContact, true );
            return;
        }
        if (m_materialBehavior != null) {
            m_materialBehavior.OnContact( _actorContact );
        }
    }

    /// <summary>
    /// Static blocks drop the decorator. A standing grouped block checks for a group split when a
    /// member of its own group leaves contact, and rechecks sticking when any block or the
    /// PsychobotID actor leaves.
    /// </summary>
    public override void OnContactEnd( ActorBase _actorContactEnd ) {
        if (AlwaysStatic) {
            _checkSlimeGroundContact( _actorContactEnd, false );
            return;
        }
        if (Standing) {
            if (m_group != null) {
                BtmBlockBase blockContactEnd = _actorContactEnd as BtmBlockBase;
                if (blockContactEnd != null && blockContactEnd.Group == Group) {
                    m_group.CheckGroupSplitThisFrame( blockContactEnd );
                }
                if (blockContactEnd != null || _actorContactEnd.ID == PsychobotID) {
                    m_group.CheckStickingThisFrame();
                }
            }
            else if (_actorContactEnd.y < y) {
                // An ungrouped standing block tests for falling only when the actor that left had
                // a lower y than this block.
                _checkFall();
            }
        }
    }

    /// <summary>
    /// Entering BS_Destroying removes the block from its group before the base destruction runs.
    /// </summary>
    protected override void OnGppDestroy() {
        _goToState( eBlockState.BS_Destroying );
        base.OnGppDestroy();
    }

    protected override void _recomputeDepthPositionning() {
        if (VisualBase != null) {
            if (m_level != null) {
                Vector3 depthPosition = m_position;
                // Blocks shooting through the void use a fixed depth; others get depth from
                // DepthSorter. Only z is replaced, so the shake offset in x and y survives;
                // without a level, z comes straight from the position.
                if (m_state == eBlockState.BS_RejectingInVoid) {
                    depthPosition.z = 21f;
                }
                else {
                    DepthSorter.ComputeDepth( 0, ref depthPosition, -0.6f, -0.6f );
                }
                m_shakePosition.z = depthPosition.z;
                VisualBase.localPosition = m_shakePosition;
            }
            else {
                m_shakePosition.z = m_position.z;
                VisualBase.localPosition = m_shakePosition;
            }
        }
    }

    /// <summary>
    /// While registration is disallowed, as during BS_RejectingInVoid, the block is only reparented
    /// under the level root; m_bRegistered prevents a second RegisterActor.
    /// </summary>
    protected override void _register() {
        if (m_bAllowRegister) {
            if (!m_bRegistered) {
                m_level.RegisterActor( this );
                m_bRegistered = true;
            }
        }
        else if (m_level != null) {
            m_transform.parent = m_level.Root;
        }
    }

    protected override void _unregister() {
        if (m_bAllowRegister && m_bRegistered) {
            m_level.UnregisterActor( this );
            m_bRegistered = false;
        }
    }

    /// <summary>
    /// Only a block still in BS_Unkown is initialised; from BS_Unkown, entering Standing registers
    /// it and sends a zero-direction contact begin to its neighbours.
    /// </summary>
    public override void Init() {
        if (m_state == eBlockState.BS_Unkown) {
            _syncTransform( true );
            _goToState( eBlockState.BS_Standing );
        }
    }

    public override bool IsInCanonState() {
        return IsCanonState( m_state );
    }

    /// <summary>
    /// A block of the same material as the slider is never destroyed. Cloud blocks play their
    /// explode feedback before GppDestroy; the return value tells the slider whether the cell was
    /// cleared.
    /// </summary>
    public override bool SlideDestroy( ActorBase _from ) {
        if (CanBeDestroyedBySlide( IsCanonState( State ) ) && _from.Material != Material) {
            if (Material == eMaterial.Cloud) {
                Manager.feedback.play( FeedbackBank.block.cloudExplode, getScreen(), position + new Vector3( 0f, 0f, -10f ), this );
            }
            GppDestroy();
            return true;
        }
        return false;
    }

    /// <summary>
    /// _unregister runs before m_level is cleared, because it reaches the level through m_level.
    /// </summary>
    public override void Collect() {
        base.Collect();
        _unregister();
        m_level = null;
        base.enabled = false;
    }

    /// <summary>
    /// The level reference is restored and scale reset to 1 in every case. Only with _restorePos
    /// does the block come back at (_x, _y), enabled, and go Standing, unless the level will
    /// destroy it; the -1 defaults are never applied otherwise.
    /// </summary>
    public override void Uncollect( bool _restorePos = false, float _x = -1, float _y = -1 ) {
        base.Uncollect( _restorePos, _x, _y );
        m_level = BtmMain.Instance.Level;
        sx = 1f;
        sy = 1f;
        transform.localScale = Vector2.one;
        if (_restorePos) {
            base.enabled = true;
            x = _x;
            y = _y;
            z = 0f;
            _syncTransform( true );
            if (!m_level.WillBeGppDestroy( this )) {
                _goToState( eBlockState.BS_Standing );
            }
        }
    }

    public override bool IsPlayerCanPassThrough() {
        return CanPlayerPassThrough;
    }

    /// <summary>
    /// Both the material rules and the material behaviour, when present, must allow player
    /// collection.
    /// </summary>
    public override bool IsPlayerCollectable() {
        return IsCollectable && (m_materialBehavior == null || m_materialBehavior.IsPlayerCollectable());
    }

    public override bool IsAttracted() {
        return State == eBlockState.BS_MouthAttracted;
    }

    /// <summary>
    /// Unlike the static IsAttractingState, which accepts only MouthAttracting, this also counts
    /// ShakeAttracting.
    /// </summary>
    public override bool IsAttracting() {
        return State == eBlockState.BS_MouthAttracting || State == eBlockState.BS_ShakeAttracting;
    }

    /// <summary>
    /// Not forced, so it succeeds only from Standing, Electrified or MagnetStanding via
    /// _canAttract.
    /// </summary>
    public override bool ShakeAttrack( ActorBase _attractor ) {
        return _initiateAttract( _attractor, eBlockState.BS_ShakeAttracting, false );
    }

    /// <summary>
    /// Forced attraction skips the state test; any running shield is stopped before an attraction
    /// shield toward the attractor starts.
    /// </summary>
    public override bool DirectAttrack( ActorBase _attractor ) {
        if (_initiateAttract( _attractor, eBlockState.BS_MouthAttracting, true )) {
            BtmMain.Instance.RejectCanonShieldManager.StopShield( this );
            m_actorHelper = _attractor;
            BtmMain.Instance.RejectCanonShieldManager.StartAttractionShield( 0.1f, this, m_actorHelper );
            return true;
        }
        return false;
    }

    protected bool _initiateAttract( ActorBase _attractor, eBlockState _state, bool _forceAttract = false ) {
        if (IsCollectable) {
            if (_forceAttract || _canAttract()) {
                // Each axis becomes the sign of the cell offset toward the attractor: an attractor
                // 3 columns right and 2 rows lower in row index gives Dirx 1 and Diry -1.
                // Attraction entry then zeroes both again.
                Dirx = Mathf.Clamp( _attractor.GlobalCoID - GlobalCoID, -1, 1 );
                Diry = Mathf.Clamp( _attractor.GlobalLiID - GlobalLiID, -1, 1 );
                m_actorHelper = _attractor;
                _goToState( _state, _forceAttract ? m_state : eBlockState.BS_Unkown, true );
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The attractor is cleared only when the block is in BS_ShakeAttracting.
    /// </summary>
    public override void CancelShakeAttrack() {
        if (m_state == eBlockState.BS_ShakeAttracting) {
            m_actorHelper = null;
            _goToState( eBlockState.BS_Standing );
        }
    }

    /// <summary>
    /// Returns false outright while rejecting into the void, destroying or appearing from a normal
    /// reject. A moving block uses its own direction over the passed one; the cell straight ahead
    /// is tried first and the cell behind is always skipped.
    /// </summary>
    protected bool CanStickAround( int _moveDirx, int _moveDiry ) {

        if (m_state == BtmBlockBase.eBlockState.BS_RejectingInVoid) {
            return false;
        }

        if( m_state == eBlockState.BS_Destroying )
            return false;

		if (m_state == eBlockState.BS_RejectAppearing) {
			return false;
		}

        bool bCanStick = false;

        // Example: Dirx 1 and Diry 0 override any passed direction, so east is tried first, then
        // north and south, and west, being behind, is never tried.
        if( Dirx != 0 || Diry != 0 ) {
            _moveDirx = Dirx;
            _moveDiry = Diry;
        }

        int moveDirId = DirIdFromDirxDiry( _moveDirx, _moveDiry );
        int moveDirIdOpposite = OppositeDirId( moveDirId );

        // |= keeps evaluating, so every side that can stick is processed, not just the first.
        bCanStick |= _canStickAroundHelper(_moveDirx, _moveDiry, moveDirIdOpposite, moveDirId);
        
        for (int d = 0; d < 4; ++d) {
            if (d == moveDirId) {
                continue;
            }
            bCanStick |= _canStickAroundHelper(_moveDirx, _moveDiry, moveDirIdOpposite, d);
        }

        return bCanStick;
    }

    /// <summary>
    /// Sticks only to a standing neighbour not already in this block's group. On success it
    /// notifies the neighbour, merges groups through the block manager, plays stick feedback,
    /// highlights the neighbour's group and launches a contact splash.
    /// </summary>
    bool _canStickAroundHelper( int _moveDirx, int _moveDiry, int dirToAvoid, int _dirId ) {

        if (dirToAvoid == _dirId) {
            return false;
        }

        BtmBlockBase otherActor = _canStickAround( _dirId );
        if( otherActor == null ) {
            return false;
        }
        if( otherActor.Standing ) {
            if( otherActor.Group == null || Group == null ||
                otherActor.Group != Group ) {
                otherActor.OnContact( this, m_dirx, m_diry );
                m_level.BlockManager.AffectGroup( this, otherActor );
                FeedbackBank.block.blockStick.runtimeParams( this, otherActor );
                Manager.feedback.play( FeedbackBank.block.blockStick, getScreen(), transform.position, this );

                if (otherActor.Group != null) {
                    otherActor.Group.StartHighlight( this );
                }

                // When either block is sticking on the touching side, the splash is chosen as if
                // the neighbour were Grass; otherwise None lets _launchContactSplashFeedback use
                // the neighbour's real material.
                _launchContactSplashFeedback( otherActor, _moveDirx, _moveDiry, 
                    IsStickingInDir( _dirId ) ||
                    otherActor.IsStickingInDir( OppositeDirId( _dirId ) ) ? eMaterial.Grass : eMaterial.None/*Automatic*/ );                

                // Collide sounds play only for the neighbour straight ahead in the move direction,
                // and only while the object is active, since coroutines can't start on an inactive
                // object.
                if( DirIdFromDirxDiry( _moveDirx, _moveDiry ) == _dirId && gameObject.activeSelf ) {
                    StartCoroutine(playCollideSounds(Material,otherActor.Material));
                }

                return true;
            }
        }
        return false;
    }

	public virtual void OnStickMiss( BtmBlockBase _block ) {
	}

    public void SyncDir( int _dirx, int _diry ) {
        Dirx = _dirx;
        Diry = _diry;
    }

    /// <summary>
    /// Magnet blocks ignore group state syncs, as the existing note says; others go through
    /// GoToState and its ShakeAttracting guard.
    /// </summary>
    public void GroupSyncState( eBlockState _state ) {
		if (Magnet) {
			// magnet block are synced using commands and not state
			return;
		}
        GoToState( _state );
    }

	/// <summary>
	/// The public entry refuses every change while the block is in BS_ShakeAttracting.
	/// </summary>
	public void GoToState( eBlockState _state ) {
        if (m_state != eBlockState.BS_ShakeAttracting)
		    _goToState( _state );
	}

    /// <summary>
    /// Goes to _goToState directly, bypassing the ShakeAttracting guard of GoToState, though
    /// _transitionExist still applies.
    /// </summary>
    public void CopyState( BtmBlockBase _other ) {
        _goToState( _other.State );
    }

    protected BtmBlockBase _canStickAround( int _dirId ) {
        if (m_level != null) {
            // m_globalCellID.y is the row and .x the column, matching the GlobalLiID and
            // GlobalCoID lookups elsewhere.
            BtmBlockBase actor = m_level.GetActorAt( m_layer, m_globalCellID.y + ActorBase.Neighbour[_dirId, 1], m_globalCellID.x + ActorBase.Neighbour[_dirId, 0] ) as BtmBlockBase;
            if (actor != null) {
                // Two static blocks never stick, and a block with no material never sticks to a
                // static one.
                if( AlwaysStatic && actor.AlwaysStatic ) {
                    return null;
                }
                if( Material == eMaterial.None && actor.AlwaysStatic ) {
                    return null;
                }
                // Either side agreeing is enough, each judged from its own side with the opposite
                // direction for the other; a neighbour that refuses both ways is told through
                // OnStickMiss.
                if( CanStick( actor, _dirId ) || actor.CanStick( this, OppositeDirId( _dirId ) ) ) {
                    return actor;
                }
                actor.OnStickMiss( this );
            }
        }
        return null;
    }

    /// <summary>
    /// Rules are tried in order: universal stickers when neither block is canon-moving, then the
    /// stick behaviour, then the same-material palette and direction rule, else the
    /// different-material hook, which refuses in this class.
    /// </summary>
    protected bool CanStick( BtmBlockBase _other, int _dirId ) {
        
		if (CanStickThings && _other.CanStickWithOtherThings && !_other.CanonRejecting && !CanonRejecting) {
			return true;
		}

		if (m_stickBehavior != null && m_stickBehavior.CanStick(_other)) {
			return true;
		}

        if( _other.Material == Material ) {
            // same block material
            if( m_level.ActorPalette.m_materialPalette.CanStick( Material ) ) {
                if( _canSameMaterialStickInDir( _other, _dirId ) ) {
                    return true;
                }
            }
        }
        else if( _canDifferentMaterialStickInDir( _other, _dirId ) ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Probes a point half a cell past the offset position in the move direction. Example: y 4.0,
    /// _movey -0.25, _diry -1 probes y 3.25; whichever cell GetCellID returns decides whether any
    /// check runs at all.
    /// </summary>
    protected bool _canMove( int _dirx, int _diry, float _movex, float _movey ) {
        BtmCellID nextCell;
        BtmGridUtil.GetCellID( x + _movex + _dirx * (0.5f), y + _movey + _diry * (0.5f), out nextCell );

        // only check glue/collection if we are moving in a different cell
        // since glue and collection are position dependent and not speed
        if (nextCell != m_globalCellID) {
            // do collection + glue
            if (_diry == -1 && _dirx == 0) {
                // Moving straight down onto a block that this block's slide may destroy counts as
                // free, so falling proceeds and the slide check destroys it.
                BtmBlockBase eatableBlockBelow = (BtmBlockBase)m_level.GetActorAt( m_layer, GlobalLiID + _diry, GlobalCoID + _dirx );
                if (eatableBlockBelow != null && eatableBlockBelow.CanBeDestroyedBySlide( IsCanonState( State ))) {
                    // cheat and let move go normally
                    return true;
                }
            }

            // _onMoveGridAlign is not a pure test: it may stick, hand the block to an actor or
            // change state. The move is allowed only when it reports no state change.
            return !_onMoveGridAlign( _dirx, _diry, true );
        }
        // else
        return true;
    }

    protected virtual bool _canDifferentMaterialStickInDir( ActorBase _other, int _dirId ) {
        return false;
    }

    /// <summary>
    /// When either block is canon-rejecting, a same-material pair refuses if either has sticking on
    /// the facing side; otherwise same material sticks in every direction.
    /// </summary>
    protected virtual bool _canSameMaterialStickInDir( BtmBlockBase _other, int _dirId ) {
		if( CanonRejecting || _other.CanonRejecting ) {
			if( IsStickingInDir( _dirId ) || _other.IsStickingInDir( OppositeDirId( _dirId ) ) ) {
                return false;
            }
		}
        return true;
    }

    
    /// <summary>
    /// Returns true when the block's state changed while crossing into a cell, and also when an
    /// actor took the block in; callers treat false as free to keep moving.
    /// </summary>
    protected virtual bool _onMoveGridAlign( int _dirx, int _diry, bool _bDeferredGroupHandling ) {
		eBlockState previousState = State;

        // A shot in the void first snaps to its cell. With nothing under it, it has left the void:
        // feedback plays against the block behind it and flight continues as BS_CanonRejecting.
        if (m_state == BtmBlockBase.eBlockState.BS_RejectingInVoid) {
            _syncTransform( true );
            ActorBase actorUnder = m_level.GetActorAt( m_layer, GlobalLiID, GlobalCoID );
            if (actorUnder == null) {
                BtmBlockBase actorBehind = (BtmBlockBase)m_level.GetActorAt( m_layer, GlobalLiID - _diry, GlobalCoID - _dirx );
                if (actorBehind != null) {
                    PlayRejectInVoidFeedbacks( actorBehind, Dirx, Diry, false );
                }

                _goToState( BtmBlockBase.eBlockState.BS_CanonRejecting );
                return previousState != State;
            }
            else {
                // check if something is in front that is not a block
                ActorBase actorInFront = m_level.GetActorAt( m_layer, GlobalLiID + Diry, GlobalCoID + Dirx );
                if (actorInFront == null) {
                    actorInFront = m_level.GetPlayerAt( GlobalLiID + Diry, GlobalCoID + Dirx );
                }

                // Something ahead, block or player, that retains canon projectiles swallows the
                // shot: ground slime or water picks the disappear feedback, the catcher gets
                // OnContact, and the block is destroyed.
                if (actorInFront != null && actorInFront.RetainCanonProjectile()) {
                    // destroyed

                    // play disappeared in water/slime feedback here

                    ActorBase groundActor = m_level.GetActorAt( m_layer, GlobalLiID, GlobalCoID );
                    if (groundActor != null) {
                        if (groundActor.Material == eMaterial.VoidSlime) {
                            Manager.feedback.play( FeedbackBank.block.disappearInSlime, getScreen(), new Vector3( position.x, position.y, -6 ), this );

                        } else if (groundActor.Material == eMaterial.VoidWater) {
                            Manager.feedback.play( FeedbackBank.block.disappearInWater, getScreen(), new Vector3( position.x, position.y, -6 ), this );
                        }
                    }

                    actorInFront.OnContact( this, m_dirx, m_diry );
                    GppDestroy();
                    return previousState != State;
                }
            }
        }

        // Sticking to any neighbour ends the move at once.
        if( CanStickAround( _dirx, _diry ) ) {
            _goToState( eBlockState.BS_Standing );
        }
        // else look if something is there
        else {
            // check if something is in front that is not a block
            ActorBase actorInFront = GetSomethingInDir( _dirx, _diry );
            if (actorInFront != null) {
                // An actor that accepts entry takes the block, which first leaves its group; true
                // is returned with no further state handling.
                if (actorInFront.IsActorCanEnter( this, DirIdFromDirxDiry( _dirx, _diry ) )) {
					_removeFromAnyGroup();

                    actorInFront.HandleEnter( this );
                    return true;
                }
                else {
                    BtmBlockBase actorInFrontAsBlock = actorInFront as BtmBlockBase;
                    if (actorInFrontAsBlock != null) {
						// A block ahead that this slide may destroy does not stop the move; the
						// slide-destroy check handles it.
						if (actorInFrontAsBlock.CanBeDestroyedBySlide( IsCanonState( State ) )) {
                            return previousState != State;
                        }
                        else if( CanonRejecting && !actorInFrontAsBlock.RetainCanonProjectile() ) {

                            // A canon shot blocked by a block that won't retain it flies on over
                            // it as BS_RejectingInVoid; feedback plays only when not already in
                            // that state.
                            if (State != BtmBlockBase.eBlockState.BS_RejectingInVoid) {
                                PlayRejectInVoidFeedbacks( actorInFrontAsBlock, Dirx, Diry, true );
                            }

                            _goToState( eBlockState.BS_RejectingInVoid );
                            return previousState != State;
                        }
                        else {
                            _goToState( eBlockState.BS_Standing );
                        }
                    }
                    else {
                        // Non-block actors, in practice the player from GetSomethingInDir, are
                        // told they stopped the block.
                        actorInFront.OnStopBlock( this, _dirx, _diry );
                        _goToState( eBlockState.BS_Standing );
                    }
                }
            }
        }

        // Sticking is checked again after any stop; entering Standing zeroed Dirx and Diry, so
        // this pass uses the passed move direction.
        if (CanStickAround( _dirx, _diry )) {
            _goToState( eBlockState.BS_Standing );
        }

		if (m_materialBehavior != null) {
			m_materialBehavior.OnMoveAcrossGridCell();
		}

        // sync group state to block
        if (previousState != State && State == BtmBlockBase.eBlockState.BS_Standing) {
            _syncGroupState( _bDeferredGroupHandling );
        }

		// A group with a pending synced state pulls this member into it, so all members end the
		// cell in the same state.
		if (m_group != null && m_group.NextSyncedState != eBlockState.BS_Unkown && State != m_group.NextSyncedState) {
			_goToState( m_group.NextSyncedState );
		}


        return previousState != State;
    }

    protected void _syncGroupState( bool _bDeferredGroupHandling ) {
        if( m_group != null ) {
            m_group.CheckStateSyncThisFrame( State, _bDeferredGroupHandling );
        }
    }

    /// <summary>
    /// Falls only when ungrouped, the material allows it, nothing retains it above, and a
    /// quarter-cell step downward is allowed. It enters BS_Shaking, whose timer later starts the
    /// fall.
    /// </summary>
    protected void _checkFall() {
        // test if block should fall
        if( m_group == null && CanFall && !_isSomethingRetainingAbove() && _canMove( 0, -1, 0.0f, -0.25f ) ) {
            // start falling: shake before fall
            _goToState( eBlockState.BS_Shaking );
        }
    }

    /// <summary>
    /// Reads the physics layer and casts directly, so that cell must hold a block or nothing.
    /// </summary>
    public BtmBlockBase GetBlockInDir( int _dirx, int _diry ) {
        return (BtmBlockBase)m_level.GetActorAt( BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID + _diry, GlobalCoID + _dirx );
    }

    /// Returns either a Block, a Player(set as ActorBase)
    /// Returned object can be null
    public ActorBase GetSomethingInDir( int _dirx, int _diry, bool _bNoPreFiltering = false ) {
        if (_dirx == 0 && _diry == 0) {
            return null;
        }

        BtmBlockBase actorInFront = (BtmBlockBase)m_level.GetActorAt( BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID + _diry, GlobalCoID + _dirx );
        if( actorInFront == null || actorInFront == this ) {
            ActorBase playerInFront = m_level.GetPlayerAt( GlobalLiID + _diry, GlobalCoID + _dirx );
            if( playerInFront != null ) {
                return playerInFront;
            }
        }
        else if( _bNoPreFiltering || actorInFront.AlwaysStatic || actorInFront.Group != Group || actorInFront.Group == null ) {
            return actorInFront;
        }

        return null;
    }
    
    /// <summary>
    /// Magnet-standing blocks always count as retained. A player in the cell above is told it
    /// stopped the block and retains it.
    /// </summary>
    protected bool _isSomethingRetainingAbove() {
        if (State == eBlockState.BS_MagnetStanding) {
            return true;
        }
        BtmBlockBase actorAbove = m_level.GetActorAt( BtmLayer.eBtmLayerType.BLT_Physics, m_globalCellID.y + -1, m_globalCellID.x ) as BtmBlockBase;
        if (actorAbove == null || actorAbove == this) {
            // check if there is a player
            ActorBase playerAbove = m_level.GetPlayerAt( m_globalCellID.y + -1, m_globalCellID.x );
            if (playerAbove != null) {
                playerAbove.OnStopBlock( this, 0, -1 );
                return true;
            }
        }
        else if (!actorAbove.CanBeDestroyedBySlide( IsCanonState( State )) && actorAbove.Standing) {
            // A standing, non-destroyable block above retains unless both blocks share a group;
            // the null test means an ungrouped block above retains even when this block is
            // ungrouped too.
            if (actorAbove.Group == null || actorAbove.Group != Group) {
                return true;
            }
        }

        return false;
    }

    protected void _repositionnateOnGrid() {
        float gridx, gridy;
        // Snaps the position to the current cell's grid point, then syncs the transform.
        BtmGridUtil.SnapToGrid( ref m_globalCellID, out gridx, out gridy );
        base.x = gridx;
        base.y = gridy;
        _syncTransform( true );
    }

    /// <summary>
    /// Magnet-standing blocks accept at once, as the existing note says. Otherwise a standing block
    /// of another group or the level's player above anchors the group; failing that, the first
    /// stickable neighbour of another group is merged in.
    /// </summary>
    public bool SafeStickingAnchor( BtmBlockGroup _group ) {
        // if magnet block just return true, if it is not used a default anchor it will 
        // have to search one itself
		if (State == eBlockState.BS_MagnetStanding) {
			return true;
		}

        ActorBase actorAbove = GetSomethingInDir( 0, -1 );
        if (actorAbove != null) {
            BtmBlockBase aboveBlock = actorAbove as BtmBlockBase;
            if (aboveBlock != null) {
                return aboveBlock.Group != _group && aboveBlock.Standing;
            }
            // A non-block actor above counts only when it is the level's player.
            return actorAbove.ID == m_level.Player.ID;
        }

        for (int i = 0; i < 4; ++i) {
            // must be retaining

            BtmBlockBase block = m_level.GetActorAt( m_layer, GlobalLiID + Neighbour[i, 1], GlobalCoID + Neighbour[i, 0] ) as BtmBlockBase;
            if (block != null && block.Group != Group && block.CanStick( this, i )) {
                // Not a pure query: finding such a neighbour merges it into this block's group
                // before returning true.
                m_level.BlockManager.AffectGroup( this, block );
                return true;
            }
        }

        return false;
    }
	
    /// <summary>
    /// Returns true when crossing the cell changed nothing, after letting the material behaviour
    /// react; false tells the caller the state changed.
    /// </summary>
    public bool OnGridAlignMoveCheck( int _dirx, int _diry, bool _bDeferredGroupHandling ) {
        _syncTransform( true );
        if( !_onMoveGridAlign( _dirx, _diry, _bDeferredGroupHandling ) ) {
			if (m_materialBehavior != null) {
				m_materialBehavior.OnGridAlignMove( _dirx, _diry );
			}
            return true;
        }

        return false;
    }

    public void Teleport( int _globalLi, int _globalCo, int _dirx, int _diry, eBlockState _state ) {
        // exit group if any
        if( m_group != null ) {
            // The block leaves its group first, so grouped blocks teleport alone.
            m_group.RemoveFromGroup( this );
        }

        // Unless rejecting, a slime at the row index just past this block's cell lets go of the
        // block it was carrying.
        if (State != BtmBlockBase.eBlockState.BS_Rejecting) {
            Slime slime = m_level.GetSlimeAt( GlobalLiID + 1, GlobalCoID );
            if (slime) {
                slime.DetachTransportingBlock( this );
            }
        }

        eBlockState previousState = State;
        // Passing through BS_Teleporting runs the leave handler of the old state, taking the block
        // off any falling, sliding or flying list before it is moved.
        _goToState( eBlockState.BS_Teleporting );

        float px, py;
        BtmGridUtil.SnapToGrid( _globalLi, _globalCo, out px, out py );

        x = px;
        y = py;
        _syncTransform( true );

        // check if another block is after
        ActorBase actorInFront = GetSomethingInDir( _dirx, _diry );
        // With a free cell ahead, the block resumes its old state in the new direction;
        // re-entering that state puts it back on the manager's lists and a canon state gets its
        // shield again. Otherwise it stands.
        if (actorInFront == null) {
            Dirx = _dirx;
            Diry = _diry;
            _goToState( previousState );

            if (IsCanonState( m_state ))
            {
                BtmMain.Instance.RejectCanonShieldManager.StartCanonShield(this, (eDirection)ActorBase.DirIdFromDirxDiry(m_dirx, m_diry));
            }
            
        }
        else {
            _goToState( eBlockState.BS_Standing );
        }
    }

	/// <summary>
	/// The move is queued on the block manager, which later calls MagnetMoveDeffered.
	/// </summary>
	public void MagnetMove( int _dirx, int _diry, bool _bPriorityToChangeDir ) {
		m_level.BlockManager.MagnetMoveDeffered( this, _dirx, _diry, _bPriorityToChangeDir );
	}

    public void MagnetMoveDeffered( int _dirx, int _diry ) {
		if (IsAttracting()) {
			// could be attracted before magnetic command is executed
			return;
		}
        // first find block groups attached together
        if (m_level.BlockManager.PropagateGroupForMove( this, eBlockState.BS_MagnetFlying, _dirx, _diry, false )) {

			// A block already magnet-flying that must change direction passes through
			// BS_MagnetStanding so its group is unpropagated before it flies again, as the
			// existing note says.
			if (State == eBlockState.BS_MagnetFlying) {
				// go to standing first so that group is unpropagated
				if (m_dirx != _dirx || m_diry != _diry) {
					_goToState( eBlockState.BS_MagnetStanding );
				}
			}

            Dirx = _dirx;
            Diry = _diry;

			// A zero direction parks the block in BS_MagnetStanding; a nonzero one starts flight
			// and forces the rest of the group into BS_MagnetGroupFlying in the same direction.
			// When propagation fails, the block stays in BS_MagnetStanding.
			if (m_dirx != 0 || m_diry != 0) {
                _goToState( eBlockState.BS_MagnetFlying );

                if (Group != null) {
                    Group.ForceMoveState( this, eBlockState.BS_MagnetGroupFlying, _dirx, _diry );
                }
            }
            else {
                _goToState( eBlockState.BS_MagnetStanding );
            }

        }
        else {
            // could be retained by another block directly
            _goToState( eBlockState.BS_MagnetStanding );
        }
    }

    /// <summary>
    /// False for null and for non-block actors; otherwise state and both direction axes must all
    /// match.
    /// </summary>
    public static bool SameDirAndState( ActorBase _actor, eBlockState _state, int _dirx, int _diry ) {
        if (_actor != null) {
            BtmBlockBase actor = _actor as BtmBlockBase;
            if (actor != null) {
                return (actor.State == _state && actor.Dirx == _dirx && actor.Diry == _diry);
            }
        }
        return false;
    }

    protected bool _mouthRelatedState() {
        return m_state == eBlockState.BS_ShakeAttracting || m_state == eBlockState.BS_MouthAttracting || m_state == eBlockState.BS_MouthAttracted;
    }

    /// <summary>
    /// Only Standing, Electrified and MagnetStanding blocks accept an unforced attraction.
    /// </summary>
    protected bool _canAttract() {
        switch (m_state) {
            case eBlockState.BS_Standing:
            case eBlockState.BS_Electrified:
            case eBlockState.BS_MagnetStanding:
                return true;
            default:
                return false;
        }
    }

	
	/// <summary>
	/// Re-arms the one-shot fall check for a block already in BS_Standing.
	/// </summary>
	public void ReinitStandingDelegate() {
		if (m_state == eBlockState.BS_Standing) {
			m_updateDelegate = _updateStanding;
		}
	}

	/// <summary>
	/// Direction is set before the state so _onEnterState registers flight or sliding with the new
	/// direction.
	/// </summary>
	public void ForceMoveState( eBlockState _state, int _dirx, int _diry ) {
		Dirx = _dirx;
		Diry = _diry;
		GoToState( _state );
	}
    
    /// <summary>
    /// Only a BS_Standing block can be rejected. Direction is stored before the appear animation
    /// starts and the state is entered; leaving either appearing state queues a grid-aligned move
    /// into BS_Rejecting or BS_CanonRejecting.
    /// </summary>
    public override void Reject( float _startx, float _starty, int _dirx, int _diry, bool _bCanonReject ) {
        if (m_state == eBlockState.BS_Standing) {
            Dirx = _dirx;
            Diry = _diry;
            m_level.BlockManager.StartRejectAppeaing(_startx, _starty, this, TimeRejectAppearing, m_dirx, m_diry);
			if (_bCanonReject) {
				_goToState( eBlockState.BS_CanonRejectAppearing );
			}
			else {
				_goToState( eBlockState.BS_RejectAppearing );
			}
        }
    }

    public void DebugGrab( IAttractor _attractor ) {
        GoToState( eBlockState.BS_MouthAttracted );
        RemoveFromAnyGroup();
        // Collected with direction 1 when the attractor's anchor lies left of the block, and -1
        // otherwise.
        _attractor.Collect( this, _attractor.GetAnchorX( this ) < x ? 1 : -1, 0 );
    }

    public bool IsRegistered() {
        return m_bRegistered;
    }

    /// <summary>
    /// Does nothing for unregistered blocks. Each stickable neighbour joins this block's group, and
    /// static neighbours also receive OnContact, which lets void slime spawn its decorators.
    /// </summary>
    public void CheckGroupAffect() {
		if (!Registered) {
			return;
		}

        for( int i = 0; i < 4; ++i ) {
            BtmBlockBase other = _canStickAround( i );
            if( other != null ) {
                m_level.BlockManager.AffectGroup( this, other );
                if( other.AlwaysStatic ) {
                    other.OnContact( this, m_dirx, m_diry );
                }
            }
        }
    }

	public void RemoveFromAnyGroup() {
		_removeFromAnyGroup();
	}

    protected void _removeFromAnyGroup() {
        if( m_level != null && m_group != null ) {
            m_level.BlockManager.UnaffectGroup( this );
        }
    }

    /// <summary>
    /// The canon shield survives moves between BS_CanonRejecting and BS_RejectingInVoid and stops
    /// on any other exit: CanonRejecting to Standing stops it, CanonRejecting to RejectingInVoid
    /// keeps it.
    /// </summary>
    protected void _onStateJustChanged(eBlockState _previousState, eBlockState _nextState) {
        if (_previousState == eBlockState.BS_CanonRejecting || _previousState == eBlockState.BS_RejectingInVoid) {
            if (_nextState != eBlockState.BS_RejectingInVoid && _nextState != eBlockState.BS_CanonRejecting) {
                BtmMain.Instance.RejectCanonShieldManager.StopShield(this);
            }
        }
    }

	protected virtual void _onStateChange(eBlockState _previousState, eBlockState _nextState) {
		if (m_materialBehavior != null) {
			m_materialBehavior.OnStateChange( _previousState, _nextState );
		}
	}

	/// <summary>
	/// Out of BS_ShakeAttracting only BS_MouthAttracting is allowed; every other transition is
	/// allowed.
	/// </summary>
	protected bool _transitionExist( eBlockState _fromState, eBlockState _toState ) {
		if ( _fromState == eBlockState.BS_ShakeAttracting && _toState != eBlockState.BS_MouthAttracting ) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Static blocks only take the new state value, with no handlers, feedback or contacts.
    /// Entering the current state again or a forbidden transition does nothing.
    /// </summary>
    protected void _goToState( eBlockState _state, eBlockState _stateToRestore = eBlockState.BS_Unkown, bool _bAvoidRestore = false ) {

        if (AlwaysStatic) {
            m_state = _state;
            return;
        }

		if (m_state == _state) {
			return;
		}

		if (!_transitionExist( m_state, _state)) {
			return;
        }

        // save last dirx and diry
        int lastDirx = m_dirx;
        // The direction is saved because entering Standing zeroes it, and the contact begin
        // message needs the direction the block arrived from.
        int lastDiry = m_diry;

        eBlockState previous = m_state;

		// Landing feedback runs while m_state is still the old state and before _onEnterState can
		// clear the direction it reads.
		playCollisionFeedback( previous, _state );

        // m_state already holds the new state when the leave handler runs, so handlers that read
        // State see the destination.
        m_state = _state;
        m_oldState = previous;
        
        // before new state
        _onLeaveState( previous );

		_onEnterState( _state );

        _onStateJustChanged( previous, _state );

        // Example: Falling to Standing with saved Diry -1 sends contact begin (0, -1); Unkown to
        // Standing sends (0, 0); Standing to Falling sends contact end to the neighbours.
        if (m_level != null) {
            if (IsStandingState( previous ) && !IsStandingState( _state )) {
                // lose contact
                PropagateContactEndMessage( 0, 0 );
            }
            else if (IsStandingState( _state )) {
                if (!IsStandingState( previous ) && (lastDirx != 0 || lastDiry != 0)) {
                    PropagateContactBeginMessage( lastDirx, lastDiry );
                }
                else if (previous == eBlockState.BS_Unkown) {
                    PropagateContactBeginMessage( 0, 0 );
                }
            }

            // unparent if group and attraction
            if (_state == eBlockState.BS_MouthAttracting) {
                // A block starting mouth attraction leaves its group.
                _removeFromAnyGroup();
            }
        }

        // Every entry except BS_Rejecting tries the slide-destroy check with the direction left
        // after _onEnterState, which is zero for states that reset it.
        if( _state != eBlockState.BS_Rejecting ) {
            // first check if we shouldn't destroy if something is breakable
            if( m_dirx != 0 || m_diry != 0 && !CanBeDestroyedBySlide( IsCanonState( State ))) {
                _checkSlideDestroy( m_dirx, m_diry );
            }
        }

        // The enter handlers can change state again, for instance when the block manager redirects
        // a canon shot, so the behaviour hook only reports a transition that still stands.
        if (m_state == _state) {
			_onStateChange( previous, _state );
        }
    }

    /// <summary>
    /// Used by Load. Skips the transition rules, landing feedback, contact messages, slide checks
    /// and the behaviour hook; leave handlers run only when the state really changes and a level
    /// exists.
    /// </summary>
    protected void _goToStateForced( eBlockState _state ) {
        DebugExt.AssertError( !AlwaysStatic, "AlwaysStatic blocks shouldn't be archived!" );

            // Old state and per-frame handler are reset, so the loaded state starts with only what
            // _onEnterState installs.
            m_oldState = eBlockState.BS_Unkown;

            m_updateDelegate = null;

            eBlockState stateBackup = m_state;
            m_state = _state;

            if (m_state != stateBackup && m_level != null) {
                _onLeaveState( stateBackup );
            }

            _onEnterState( _state );

            _onStateJustChanged( stateBackup, _state );

            // When the replaced state carried an attraction shield, that shield is stopped.
            if (IsAttractionShieldState( stateBackup )) {
                BtmMain.Instance.RejectCanonShieldManager.StopAttractionShield( this, true );
            }
    }

    /// <summary>
    /// After a forced change into a canon state, the canon shield restarts in the stored direction.
    /// </summary>
    protected void _feedbackDependingOnForcedStateCheck( eBlockState _oldForcedState, eBlockState _newForcedState ) {
        if (_oldForcedState != _newForcedState) {
            if (IsCanonState( _newForcedState )) {
                BtmMain.Instance.RejectCanonShieldManager.StartCanonShield( this, (eDirection)DirIdFromDirxDiry( m_dirx, m_diry ) );
            }
        }
    }

    /// <summary>
    /// Only a landing from Falling, Rejecting or CanonRejecting into Standing plays feedback.
    /// </summary>
    void playCollisionFeedback( eBlockState oldState, eBlockState newState )
    {

        switch (oldState) {
            case eBlockState.BS_Falling:
            case eBlockState.BS_Rejecting:
            case eBlockState.BS_CanonRejecting:

                switch (newState) {
                    case eBlockState.BS_Standing:
                        // The cell one step along Dirx and Diry is searched on the block's layer,
                        // then on the player layer; the tests use Unity's object-to-bool
                        // conversion.
                        ActorBase obstruct = m_level.GetActorAt( m_layer, GlobalLiID + Diry, GlobalCoID + Dirx );
                        if (!obstruct)
                            obstruct = m_level.GetActorAt( BtmLayer.eBtmLayerType.BLT_Player, GlobalLiID + Diry, GlobalCoID + Dirx );
                        if (obstruct) {
                            // Members of this block's own group make no splash or sound.
                            if ((Group == null) || obstruct.GetGroup() != Group) {
                                _launchContactSplashFeedback( obstruct, m_dirx, m_diry,
                                    eMaterial.None /*Automatic*/ );

                                // play bump
                                // do the coroutine here so that feedbacks are not played with a 1 frame a long

                                if (gameObject.activeSelf) {
                                    StartCoroutine( playCollideSounds( Material, obstruct.Material ) );
                                }
                            }
                        }
                        break;
                }

                break;
        }

    }

	/// <summary>
	/// Nothing plays unless the other actor allows a contact splash with this block. The splash is
	/// picked from the override material when given, else the other actor's material.
	/// </summary>
	protected void _launchContactSplashFeedback( ActorBase _other, int _moveDirx, int _moveDiry, eMaterial _otherMaterialContactOverride ) {
        FeedbackOneshot splash = null;
        if( !_other.AllowContactSplashWith( this ) ) {
            return;
        }


		eMaterial otherMat = (_otherMaterialContactOverride != eMaterial.None) ? _otherMaterialContactOverride : _other.Material;

        // prevent playing contact slime with ground slime (no-move)
        if( otherMat == eMaterial.VoidSlime || otherMat == eMaterial.Slime || Material == eMaterial.Slime ) {
            // Any slime on either side, or ground void slime, picks the slime splash.
            splash = FeedbackBank.block.slimeGroundSplash;
        }
        // prevent playing contact water with ground water (no-move)
        else if( otherMat == eMaterial.VoidWater ) {
            splash = FeedbackBank.block.waterGroundSplash;
        }
        else if( otherMat != Material ) {
            // different material
            splash = FeedbackBank.block.defaultBlockContactSplash;
        }
        // special case pipe with different pipe type
        else if( otherMat == eMaterial.Pipe && _other != null) {
            // Two pipes of the same material splash only when they can't connect; other
            // same-material pairs make no splash.
            BtmBlockPipe pipe = (BtmBlockPipe)this;
            if( !pipe.CanConnectWith( (BtmBlockPipe)_other ) ) {
                splash = FeedbackBank.block.defaultBlockContactSplash;
            }
        }

        if (splash != null) {
            // The splash is placed half a unit along the contact normal from this block, moved 10
            // units lower in z, and rotated from the reversed normal's direction.
            Vector3 normalDir = _other.ContactSplashDir( this );
            normalDir.z = 0;

            int dirId = ActorBase.DirIdFromMove( -normalDir.x, -normalDir.y );

            Vector3 pos = position + normalDir * 0.5f;
            pos.z -= 10;
            Manager.feedback.play( splash, getScreen(), pos, getRotationBis( dirId ), this, 0 );
        }
    }

	bool isSoftPlaygroundMaterial(eMaterial mat) {
		return mat == eMaterial.VoidSlime || mat == eMaterial.VoidWater || mat == eMaterial.BigMama;
	}

    /// <summary>
    /// Runs as a coroutine; the screen and position are captured first, so a delayed second sound
    /// plays where the first one did.
    /// </summary>
    System.Collections.IEnumerator playCollideSounds( eMaterial a, eMaterial b ) {
		bool fb1Soft = isSoftPlaygroundMaterial(a);
		bool fb2Soft = isSoftPlaygroundMaterial(b);	
		BtmLevelScreen screen = getScreen();
		Vector3 pos = transform.position;
		
		// When either material is soft, only that material's sound plays, preferring this block's.
		// Otherwise both sounds play, separated by the bank's delay.
		if (fb1Soft || fb2Soft) {
			FeedbackOneshot fb = fb1Soft ? FeedbackBank.block.materials[a] : FeedbackBank.block.materials[b];
			Manager.feedback.play(fb, screen, pos, this);
		} else {
			FeedbackOneshot fb1 = FeedbackBank.block.materials[a];
			Manager.feedback.play(fb1, screen, pos, this);
			yield return new WaitForSeconds(FeedbackBank.block.materials.delayBetweenTwoSounds);
			FeedbackOneshot fb2 = FeedbackBank.block.materials[b];
			Manager.feedback.play(fb2, screen, pos, this);
		}
	}


    /// <summary>
    /// Cloud blocks use the wind flight time; every other material uses the magnet flight time.
    /// </summary>
    public float GetFlyingTime() {
        return ( Material == eMaterial.Cloud ? TimeWindFly : TimeMagnetFly);
    }
	
    /// <summary>
    /// A group flight time above zero overrides the block's own.
    /// </summary>
    protected float _getFlyingTimeForStateInit() {
        if (Group != null && Group.TimeFlySpeed > 0) {
            return Group.TimeFlySpeed;
        }
		return GetFlyingTime();        
    }

    /// <summary>
    /// Each case configures registration, timers, block manager lists and the per-frame handler;
    /// the transform is synced at the end whichever case ran.
    /// </summary>
    protected void _onEnterState( eBlockState _state ) {
        m_updateDelegate = null;
        switch( _state ) {
            
			case eBlockState.BS_MagnetGroupFlying:
                m_helperTimeLeft = _getFlyingTimeForStateInit();
                _repositionnateOnGrid();
                _register();
                m_level.BlockManager.AddToFlyingBlocks( this, m_dirx, m_diry, m_helperTimeLeft, false );
                m_updateDelegate = null;
                break;

			case eBlockState.BS_MagnetFlying:
                m_helperTimeLeft = _getFlyingTimeForStateInit();
                _repositionnateOnGrid();
                _register();
                m_level.BlockManager.AddToFlyingBlocks( this, m_dirx, m_diry, m_helperTimeLeft, false );
                m_updateDelegate = null;

                if (m_group != null) {
                    m_group.ForceMoveState( this, eBlockState.BS_MagnetGroupFlying, m_dirx, m_diry );
                }
                break;

            // The shot leaves the grid: it is unregistered and registration is disallowed until it
            // leaves this state. Horizontal direction puts it on the sliding list, otherwise on
            // the falling list, both with the canon timing.
            case eBlockState.BS_RejectingInVoid:
                // become a projectile so unregister;
                _unregister();
                AllowRegister( false );

                m_updateDelegate = null;
                if (m_dirx != 0) {
                    m_level.BlockManager.AddBlockToSliding( this, m_dirx, CanonTimeReject, false, false);
                }
                else {
                    m_level.BlockManager.AddBlockToFalling( this, m_diry, CanonTimeReject, false, false );
                }
                break;

            // The block snaps to its cell and registers; its group is forced back to standing with
            // no direction.
            case eBlockState.BS_MagnetStanding:
                Dirx = 0;
                Diry = 0;
                _repositionnateOnGrid();
                _syncTransform( true );
                _register();

                m_updateDelegate = null;

                if (m_group != null) {
                    m_group.ForceMoveState( this, eBlockState.BS_Standing, 0, 0 );
                }
                break;

			// _updateStanding is armed so the next frame checks for a fall once.
			case eBlockState.BS_Standing:
                Dirx = 0;
                Diry = 0;
				_repositionnateOnGrid();
				_syncTransform( true );
				_register();
				m_updateDelegate = _updateStanding;

                if (m_group != null) {
                    m_group.CheckStickingThisFrame();
                }
				break;
			    
            // A breakable block below is checked before the block joins the falling list with the
            // fall time.
            case eBlockState.BS_Falling:
                _checkSlideDestroy( m_dirx, m_diry );
                m_updateDelegate = _updateFalling;
                m_level.BlockManager.AddBlockToFalling( this, m_diry, TimeFall, false, false );
                break;
            
            // Shaking starts a TimeShake countdown with no direction; _updateShaking drops the
            // block once it runs out.
            case eBlockState.BS_Shaking:
                Dirx = 0;
                Diry = 0;
                m_helperTimeLeft = TimeShake;
                m_updateDelegate = _updateShaking;
                break;

			case eBlockState.BS_ShakeAttracting:
                Dirx = 0;
                Diry = 0;
                m_helperTimeLeft = TimeShakeAttracting;
                m_updateDelegate = _updateShakeAttracting;
                BtmMain.Instance.RejectCanonShieldManager.StartAttractionShield( TimeShakeAttracting, this, m_actorHelper );
                break;

            // The block joins the attraction list and is unregistered so the mouth's collect
            // routine doesn't pick it up early.
            case eBlockState.BS_MouthAttracting:
                Dirx = 0;
                Diry = 0;
                m_helperTimeLeft = TimeAttrackMouth;
                m_updateDelegate = _updateMouthAttracting;
                m_level.BlockManager.AddBlockToAttraction( this, m_actorHelper );

                // unregistered to prevent mouth to detect it and perform a collect routine
                Unregister();
                break;

            case eBlockState.BS_MouthAttracted:
                BtmMain.Instance.RejectCanonShieldManager.StopAttractionShield( this, false );
                break;

            case eBlockState.BS_RejectAppearing:

                m_updateDelegate = _updateRejectAppearing;

                Register();
                break;

            case eBlockState.BS_CanonRejectAppearing:

                m_updateDelegate = _updateCanonRejectAppearing;

                Unregister();
                break;

			case eBlockState.BS_CanonRejecting:
				m_helperTimeLeft = TimeReject;
				m_updateDelegate = null;

				// Direction is saved before the manager call because the shot may stop or enter
				// BS_RejectingInVoid during it. If it ends up in any other state, one move step in
				// the saved direction is replayed and the move deltas are cleared again.
				int previousDirx = m_dirx;
				int previousDiry = m_diry;


				if (m_dirx != 0) {
					m_level.BlockManager.AddBlockToSliding( this, m_dirx, CanonTimeReject, true, true );
				}
				else {
					m_level.BlockManager.AddBlockToFalling( this, m_diry, CanonTimeReject, true, true );
				}

				// do a trick to keep track of _dirx and _diry that may have changed going to BS_RejectingInVoid
				if (State != BtmBlockBase.eBlockState.BS_CanonRejecting && State != BtmBlockBase.eBlockState.BS_RejectingInVoid) {
					// move order/direction was cancelled by the state change but it moved.
					m_moveDx = previousDirx * 1f;
					m_moveDy = previousDiry * 1f;

					m_level.BlockManager.ForceCheckHandleMove( this );

					m_moveDx = 0;
					m_moveDy = 0;
				}
				break;

            case eBlockState.BS_Rejecting:
                m_helperTimeLeft = TimeReject;
                m_updateDelegate = null;

                // The move deltas are filled with the reject direction before the forced move
                // check, then cleared, so the first step is handled before grid alignment kicks
                // in.
                int tempDirx = m_dirx;
                int tempDiry = m_diry;
                m_level.BlockManager.AddBlockToSliding( this, m_dirx, TimeReject, true, true );

                // fill move dirs before auto align kicks in
                m_moveDx = tempDirx * 1f;
                m_moveDy = tempDiry * 1f;

                m_level.BlockManager.ForceCheckHandleMove( this );

                m_moveDx = 0;
                m_moveDy = 0;

                break;

            case eBlockState.BS_Electrified:
                _repositionnateOnGrid();
                Register();
                m_updateDelegate = _updateElectrified;
                break;

            case eBlockState.BS_Destroying:
                _removeFromAnyGroup();
                break;

            default:
                m_updateDelegate = null;
                break;
        }

        _syncTransform( true );
    }

    /// <summary>
    /// Undoes what _onEnterState set up for the state being left.
    /// </summary>
    protected void _onLeaveState( eBlockState _state ) {
        switch( _state ) {
            
            case eBlockState.BS_RejectingInVoid:
                AllowRegister( true );
                m_level.BlockManager.RemoveBlockFromSliding( this );
                break;

			// Leaving either appearing state queues a grid-aligned move into the matching
			// rejecting state, and the appear scale is reset to 1.
			case eBlockState.BS_CanonRejectAppearing:
				m_level.AddActorGridAlignedThisFrame( this, m_dirx, m_diry, eBlockState.BS_CanonRejecting );

				sx = 1;
				sy = 1;
				break;

            case eBlockState.BS_RejectAppearing:
                m_level.AddActorGridAlignedThisFrame( this, m_dirx, m_diry, eBlockState.BS_Rejecting );

                sx = 1;
                sy = 1;
                break;
                
            // StateOld equals BS_MagnetFlying here, so a group split is checked only when no other
            // member is still magnet-flying.
            case eBlockState.BS_MagnetFlying:
                m_level.BlockManager.RemoveFromFlyingBlocks( this );
                _checkUnpropagateGroup( StateOld );
                break;

            case eBlockState.BS_MagnetGroupFlying:
                m_level.BlockManager.RemoveFromFlyingBlocks( this );
                break;
            
            case eBlockState.BS_Falling:
                m_level.BlockManager.RemoveBlockFromFalling( this );
                break;

            case eBlockState.BS_Rejecting:
                m_level.BlockManager.RemoveBlockFromSliding( this );
                break;

			case eBlockState.BS_CanonRejecting:
				m_level.BlockManager.RemoveBlockFromSliding( this );
				break;

            case eBlockState.BS_MouthAttracting:
                m_level.BlockManager.RemoveBlockFromAttraction( this, m_actorHelper );
                break;

            case eBlockState.BS_ShakeAttracting:
                _reinitOffset();
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// One-shot fall check; the handler clears itself only if the block is still standing, since a
    /// fall start has already installed _updateShaking.
    /// </summary>
    protected virtual void _updateStanding() {
        _checkFall();

        if (m_state == eBlockState.BS_Standing) {
            m_updateDelegate = null;
        }
    }

    protected virtual void _updateFlying() {
    }

    protected virtual void _updateFalling() {
    }

    /// <summary>
    /// Asks the group to check for a split only when no other member is in _referenceState.
    /// </summary>
    protected void _checkUnpropagateGroup( eBlockState _referenceState ) {
        // check the resting group
        if (m_group != null) {
            bool toRestNeedToCheck = true;
            for (int i = 0; i < m_group.Count; ++i) {
                BtmBlockBase toRest = m_group.GetBlock( i );
                if (toRest != this && toRest.State == _referenceState) {
                    toRestNeedToCheck = false;
                    break;
                }
            }

            if (toRestNeedToCheck) {
                m_group.CheckGroupSplitThisFrame( this, true );
            }
        }

    }

    /// <summary>
    /// Both appearing handlers wait for the block manager to report the appear animation finished,
    /// then start the matching reject.
    /// </summary>
    protected void _updateCanonRejectAppearing() {
        if (m_level.BlockManager.UpdateRejectAppearing()) {
            _goToState( eBlockState.BS_CanonRejecting );
        }
    }

    protected void _updateRejectAppearing() {
        if( m_level.BlockManager.UpdateRejectAppearing() ) {
            _goToState( eBlockState.BS_Rejecting );
        }
    }

	/// <summary>
	/// The countdown is clamped at zero, so factorTTL goes from 1 at the start to 0 at the end.
	/// </summary>
	protected void _updateMouthAttracting() {
		m_helperTimeLeft -= BtmTime.frozenDeltaTime;

		if( m_helperTimeLeft < 0 ) {
			m_helperTimeLeft = 0;
		}

		IAttractor attractor = (IAttractor)m_actorHelper;
		float factorTTL = Mathf.Clamp( m_helperTimeLeft / TimeAttrackMouth, 0, 1 );
        float anchorDeltaX = attractor.GetAnchorX( this ) - x;
        float anchorDeltaY = attractor.GetAnchorY( this ) - y;

		float sizeFactor;
		// Animation
		if (m_level.Main.GameplayTable.UseMouthAttractionCurves)
		{
			// With curves, the block is placed between the attraction source and the anchor by the
			// speed curve evaluated at 1 - factorTTL, and the shield scale comes from the scale
			// curve.
			float curveSpeedFactor = m_level.Main.GameplayTable.MouthAttractionSpeedCurve.Evaluate(1-factorTTL);
            x = Mathf.Lerp(attractor.GetAttractionSourceX(), attractor.GetAnchorX(this), curveSpeedFactor);
            y = Mathf.Lerp(attractor.GetAttractionSourceY(), attractor.GetAnchorY(this), curveSpeedFactor);

			sizeFactor = m_level.Main.GameplayTable.MouthAttractionScaleCurve.Evaluate(1-factorTTL);
		}
		else
		{
			// Without curves, each frame closes a share of the remaining gap. Example:
			// TimeAttrackMouth 0.5 and 0.2 s left give factorTTL 0.4, so the block moves 60% of
			// the gap and sizeFactor is Lerp(0.2, 1, 0.4) = 0.52.
			x += anchorDeltaX * (1 - factorTTL);
			y += anchorDeltaY * (1 - factorTTL);

			sizeFactor = Mathf.Lerp(0.2f, 1f, factorTTL);
		}
		
        BtmMain.Instance.RejectCanonShieldManager.UpdateAttractionShield( this, sizeFactor, anchorDeltaX, anchorDeltaY );
		
		// The state switches to BS_MouthAttracted before Collect, which also stops the attraction
		// shield.
		if( m_helperTimeLeft <= 0 ) {
			_goToState( eBlockState.BS_MouthAttracted );
			attractor.Collect( this, m_dirx, m_diry );
		}
	}

    /// <summary>
    /// When the timer runs out the block moves on to BS_MouthAttracting, the only transition
    /// _transitionExist allows out of ShakeAttracting.
    /// </summary>
    protected void _updateShakeAttracting() {
        m_helperTimeLeft -= BtmTime.frozenDeltaTime;

        if (m_helperTimeLeft <= 0) {
            _goToState( eBlockState.BS_MouthAttracting );
        }
    }

    protected void _updateShaking() {
        // check if still needs shaking
        if (_isSomethingRetainingAbove()) {
            // If something now retains the block, the shake is cancelled: the offset is cleared
            // and the block or its whole group returns to standing.
            _reinitOffset();

            if (m_group != null) {
                m_group.PropagateState( eBlockState.BS_Standing );
            }
            else {
                _goToState( eBlockState.BS_Standing );
            }
            return;
        }

        // move
        if( VisualBase != null ) {
            // The offset is amplitude times sin(frequency times elapsed time), so it starts at 0
            // when the timer is full. Once the timer is spent, the offset is reset and the block
            // falls with Diry -1.
            if( m_helperTimeLeft <= 0 ) {
                _reinitOffset();
                _fall( -1 );
            }
            else {
                _offsetize( AmplitudeShake * Mathf.Sin( FreqShake * (TimeShake - m_helperTimeLeft) ), 0 );

                m_helperTimeLeft -= BtmTime.frozenDeltaTime;
            }
        }
        else {
            // Without a visual, only the timer runs before the fall.
            if( m_helperTimeLeft <= 0 ) {
                _fall( -1 );
            }
            else {
                m_helperTimeLeft -= BtmTime.frozenDeltaTime;
            }
        }
    }

    /// <summary>
    /// A grouped block passes its direction and the falling state to the whole group, so members
    /// fall together.
    /// </summary>
    protected void _fall( int _diry ) {
        Dirx = 0;
        Diry = _diry;

        if( m_group != null ) {
			m_group.PropagateDir( m_dirx, m_diry );
            m_group.PropagateState( eBlockState.BS_Falling );
        }
        else {
            _goToState( eBlockState.BS_Falling );
        }
    }

    /// <summary>
    /// Looks in the next cell on the block's layer; it never destroys itself or a member of its own
    /// group, and returns what SlideDestroy reports.
    /// </summary>
    protected bool _checkSlideDestroy( int _dirx, int _diry ) {
        BtmBlockBase actorInFront = (BtmBlockBase)m_level.GetActorAt( m_layer, GlobalLiID + _diry, GlobalCoID + _dirx );
        if( actorInFront != null && actorInFront.CanBeDestroyedBySlide( IsCanonState( State ) ) && actorInFront != this ) {
            if (actorInFront.Group == null || actorInFront.Group != Group) {
                return actorInFront.SlideDestroy( this );
            }
        }

        return false;
    }

    /// <summary>
    /// Only x and y of the visual's local position change; z keeps the depth from
    /// _recomputeDepthPositionning.
    /// </summary>
    protected void _offsetize( float _dx, float _dy ) {
        if( VisualBase != null ) {
            Vector3 newLocalPosition = VisualBase.transform.localPosition;
            newLocalPosition.x = _dx;
            newLocalPosition.y = _dy;
            VisualBase.transform.localPosition = newLocalPosition;
        }
    }
    public void ReinitShakeOffset() {
        _reinitOffset();
    }

    public void SetShakeOffset( float _dx, float _dy ) {
        _offsetize( _dx, _dy );
    }

    protected void _reinitOffset() {
        if( VisualBase != null ) {
            Vector3 newLocalPosition = VisualBase.transform.localPosition;
            newLocalPosition.x = 0;
            newLocalPosition.y = 0;
            VisualBase.transform.localPosition = newLocalPosition;
        }
    }
    
    protected virtual void _updateElectrified() {
    }
	
    protected void _updateSticking() {
    }

	public virtual UnityEngine.Texture GetMainTexture(){
		return VisualBase.renderer.material.mainTexture;	
	}

	public virtual UnityEngine.Texture GetMainAlphaTexture(){
		return VisualBase.renderer.material.mainAlphaTexture();
	}

    /// <summary>
    /// Refuses only while the block is canon-moving in the same direction the canon faces.
    /// </summary>
    public bool CanBeAttractedBy(BtmBlockCanon btmBlockCanon)
    {
        if ((IsCanonState(State) && btmBlockCanon.OrientationDirX == Dirx && btmBlockCanon.OrientationDirY == Diry))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Canon-moving blocks always block input. A block on a screen other than the main player's
    /// shows the centre camera button on every call and blocks input.
    /// </summary>
    public override bool IsBlockingInput() {
        if (m_level == null) {
            return false;
        }

        BtmLevelScreen levelScreen = getScreen();
        if (levelScreen == null) {
            return false;
        }

        if (IsCanonState( m_state )) {
            return true;
        }

        // special case with unplayable screen
        if (m_level.Main.MainPlayer.getScreen() != levelScreen) {
            m_level.ShowCenterCamButton();

            return true;
        }


        return false;
    }

    /// <summary>
    /// Any state other than BS_Standing reports the attenuation source as dirty.
    /// </summary>
    public override bool IsAttenuationSourceDirty() {
        return m_state != eBlockState.BS_Standing;
    }
    
    /// <summary>
    /// Static blocks are not archived, matching the assert in _goToStateForced.
    /// </summary>
    public virtual bool useArchive {
        get { return !AlwaysStatic; }
    }
    public virtual System.Type archiveType {
        get { return typeof( FrameArchive ); }
    }
    public virtual int sizeOf {
        get { return FrameArchive.sizeOf; }
    }

    /// <summary>
    /// One snapshot of a block, filled by Save and applied by Load.
    /// </summary>
    public class FrameArchive {

        public static int sizeOf {
            // A fixed byte count plus the platform pointer size.
            get { return 43 + System.IntPtr.Size; }
        }

        /// <summary>
        /// One bit per side, so flags combine: North and South together store 5.
        /// </summary>
        [System.FlagsAttribute]
        public enum StickFlags : byte {
            North = 1,
            East = 2,
            South = 4,
            West = 8
        }

        /// <summary>   Gets or sets a value indicating whether the stick flags contains North pole. </summary>
        ///
        /// <value> true if stick North, false if not. </value>

        public bool StickN {
            // Each Stick property reads one bit, and setting it true or false sets or clears only
            // that bit.
            get { return ( (stickFlags) & StickFlags.North ) == StickFlags.North; }
            set { if( value ) { stickFlags |= StickFlags.North; } else { stickFlags &= ~StickFlags.North; } }
        }

        /// <summary>   Gets or sets a value indicating whether the stick flags South pole. </summary>
        ///
        /// <value> true if stick south, false if not. </value>

        public bool StickS {
            get { return (stickFlags & StickFlags.South) == StickFlags.South; }
            set { if( value ) { stickFlags |= StickFlags.South; } else { stickFlags &= ~StickFlags.South; } }
        }

        /// <summary>   Gets or sets a value indicating whether the stick flags East pole. </summary>
        ///
        /// <value> true if stick east, false if not. </value>

        public bool StickE {
            get { return ( (stickFlags & StickFlags.East) == StickFlags.East ); }
            set { if( value ) { stickFlags |= StickFlags.East; } else { stickFlags &= ~StickFlags.East; } }
        }

        /// <summary>   Gets or sets a value indicating whether the stick flags West pole. </summary>
        ///
        /// <value> true if stick west, false if not. </value>

        public bool StickW {
            get { return ( (stickFlags & StickFlags.West) == StickFlags.West ); }
            set { if( value ) { stickFlags |= StickFlags.West; } else { stickFlags &= ~StickFlags.West; } }
        }

        /// <summary>
        /// Selects a partial snapshot: material and stick flags only, with no position, state or
        /// timers.
        /// </summary>
        public bool isInInventory;

        // common
        public Vector3 position;
        /// <summary>
        /// Holds sx only; Load applies it to both axes.
        /// </summary>
        public float scale;
        public bool Visible;

        // material only
        public eMaterial Material;
        public float materialBehaviorHelper;

        // split into fields
        private StickFlags stickFlags;

        // behavior only
        public BtmBlockBase.eBlockState m_state;
        /// <summary>
        /// Saved so Load can restore the timer after _goToStateForced resets it.
        /// </summary>
        public float m_helperTimeLeft;
        public int m_dirx;
        public int m_diry;
        public ActorBase m_actorHelper;
    }

	/// <summary>
	/// A block held in the inventory saves only its material; any other block saves the full
	/// snapshot.
	/// </summary>
	public virtual object Save(){
        FrameArchive frame = new FrameArchive();
        frame.isInInventory = isInInventory;
        if( isInInventory ) {
            SaveMaterial( frame );
        }
        else {
            SaveCommon( frame );
        }
        
        return frame;
    }

    protected void SaveCommon(FrameArchive frame) {
        frame.position = position;
        frame.scale = sx;
        frame.Visible = Visible;

        // materials
        SaveMaterial( frame );

        // State, timer, direction and attractor are saved after the material data.
        frame.m_state = m_state;
        frame.m_helperTimeLeft = m_helperTimeLeft;
        frame.m_dirx = m_dirx;
        frame.m_diry = m_diry;
        frame.m_actorHelper = m_actorHelper;
    }

    private void SaveMaterial( FrameArchive frame ) {
        frame.Material = Material;
        if (MaterialBehavior != null) {
            MaterialBehavior.Save( frame );
        }
        frame.StickN = StickN;
        frame.StickE = StickE;
        frame.StickS = StickS;
        frame.StickW = StickW;
    }

	/// <summary>
	/// Non-static blocks leave their grid cell before Load moves them.
	/// </summary>
	public virtual void PreLoad(){
		if (!IsConsideredAsStatic()) {
        	Unregister();
		}
	}

	public virtual void Load( object _frame){
        FrameArchive frame = (FrameArchive)_frame;
        
        if (frame.isInInventory) {
            // A block in the inventory returns to BS_Unkown without its old state's enter
            // handling, then takes its material back.
            _goToStateForced( BtmBlockBase.eBlockState.BS_Unkown );
            LoadMaterial( frame );
        }
        else {
            // The screen parent is set from the restored position before the transform is synced,
            // with registration chosen by whether the saved state should occupy a cell.
            position = frame.position;
            sx = sy = frame.scale;
            forceSetParentScreen();
            _syncTransform( BtmBlockBase.StateShouldRegister( frame.m_state ) );

			m_moveDx = 0;
			m_moveDy = 0;

            forceVisible( frame.Visible );
            
            // Direction and attractor are restored before the forced state change so the enter
            // handlers use them.
            Dirx = frame.m_dirx;
            Diry = frame.m_diry;
            m_actorHelper = frame.m_actorHelper;
            _goToStateForced( frame.m_state ); // fix all attractor related issue

            // The timer is written after _goToStateForced because enter handlers overwrite it, for
            // example Shaking sets it to TimeShake.
            m_helperTimeLeft = frame.m_helperTimeLeft;

            LoadMaterial( frame );         
        }               
    }
    /// <summary>
    /// Restores the material before the behaviour reads its own part of the frame, then the four
    /// stick sides.
    /// </summary>
    private void LoadMaterial( FrameArchive frame ) {
        Material = frame.Material;
        if (MaterialBehavior != null) {
            MaterialBehavior.Load( frame );
        }
        StickN = frame.StickN;
        StickE = frame.StickE;
        StickS = frame.StickS;
        StickW = frame.StickW;
    }

    /// <summary>
    /// Sets the visibility flag and activates or deactivates the whole object to match.
    /// </summary>
    private void forceVisible( bool value ) {
        m_bVisible = value;
        gameObject.SetActive( value );               
    }

    /// <summary>
    /// A block without a level gets the main level and has its object hierarchy moved to layer 0.
    /// It is then parented under the layer root of the screen at its position, or an error is
    /// logged when no screen covers it.
    /// </summary>
    private void forceSetParentScreen() {
        if (Level == null) {
            Level = BtmMain.Instance.Level;
            gameObject.setLayerRecursively( 0 );
        }

        BtmLevelScreen screen = m_level.GetScreenAtSafe( x, y );
        if (screen != null) {
            BtmLayer layer = screen.GetLayer( LayerID );
            SetRoot( layer.Root );
        }
        else {
            Debug.LogError( "No Screen found" );
        }
    }

    public void Pause() {
        base.enabled = false;
    }

    /// <summary>
    /// Re-enabling also rechecks neighbours so the block rejoins any group it can stick to.
    /// </summary>
    public virtual void Unpause() {
        base.enabled = true;
        CheckGroupAffect();
    }
}
