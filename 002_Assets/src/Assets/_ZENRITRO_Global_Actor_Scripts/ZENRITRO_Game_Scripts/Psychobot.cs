/*
 * Player character actor that hands most movement, input blocking and visibility work to a
 * BtmMovesHandler created in Start, and owns a shield and a decal shadow parented under
 * VisualBase. The block inventory, alimentary stack and its HUD live in static fields, so every
 * instance shares them. They are created lazily by _createCommon, resized in LevelLoaded and
 * cleared once per LevelUnloaded. Each TacUpdate outside edit mode first runs the reset-beam
 * cleaning sequence, which can pause the move handler and skip the rest of the update. Rewind
 * support saves position, cell, facing and visibility into a FrameArchive and pins it with
 * BtmRewind.
 */
using System;

using UnityEngine;

public class Psychobot : Character, IAttractor, IArchivable
{
    public enum eZenritroBlockManipulationMode
    {
        SwipeAndTouch   = 0,
    }


    /// <summary>
    /// Read by _unregister; LevelLoaded turns it off briefly so its unregister/register cycle does
    /// not send contact-end messages.
    /// </summary>
    private bool propagateUnregisterContactEnd = true;
    public bool PropagateUnregisterContactEnd {
        set {
            this.propagateUnregisterContactEnd = value;
        }
        get {
            return this.propagateUnregisterContactEnd;
        }
    }


    public PortalEntrance PortalEntrancePrefab;
    public CircleTrailItem CircleTrailPrefab;
    public PsychobotShield ShieldPrefab;
    public DecalShadow DecalShadowPrefab;
    public eZenritroBlockManipulationMode BlockManipulationMode = eZenritroBlockManipulationMode.SwipeAndTouch;

    private PsychobotAnimationPlayer m_animationPlayer;
    public PsychobotAnimationPlayer AnimationPlayer {
        get {
            return m_animationPlayer;
        }
    }
    /// <summary>
    /// World position of the eye bone; GetAnchorX and GetAnchorY return it as the attraction
    /// anchor, so the animation player must already be assigned.
    /// </summary>
    public float EyeX {
        get {
            return AnimationPlayer.animationBoneEye.position.x;
        }
    }
    public float EyeY {
        get {
            return AnimationPlayer.animationBoneEye.position.y;
        }
    }

    #region animation bridge
    public PsychobotAnimationBridge animationBridge {
        get;
        private set;
    }
    #endregion
    #region camera_sight

    /// <summary>
    /// Serialized but hidden; change it through CamFollow so the move handler can reposition.
    /// </summary>
    [SerializeField, HideInInspector] protected BtmCamera.eFollowType m_camFollow = BtmCamera.eFollowType.GlobalBoundsOrNulScreens;
    public float CamFollowSpeed {
        get {
            return BtmMain.Instance.GameplayTable.CameraScreenSpeedTransition;
        }
    }
    [BtmEditorLiveTweakData("CamFollow")]
    public BtmCamera.eFollowType CamFollow {
        get {
            return this.m_camFollow;
        }
        // Acts only on a real change, and repositions only once Start has created the move
        // handler.
        set {
            if (this.m_camFollow != value) {
                this.m_camFollow = value;
                if (m_moveHandler != null) {
                    m_moveHandler.OnDebugRepositionnate();
                }
            }
        }
    }

    /// <summary>
    /// Set when RepositionnateCamera runs before Start; Start consumes it after the move handler
    /// exists.
    /// </summary>
    protected bool m_bNeedCameraUpdate = false;

    #endregion
    #region shield
    private PsychobotShield m_shieldInstance;
    private DecalShadow m_shadowInstance;
    #endregion
    public SnoreAnimationPlayer SnoreFeedback;

    #region move

    protected BtmMovesHandler m_moveHandler;

    [BtmEditorLiveDebugViewData("Move State")]
    public BtmMovesHandler.MovesHandlerState MovesHandlerState {
        get {
            if (m_moveHandler != null) {
                return m_moveHandler.State;
            }
            return BtmMovesHandler.MovesHandlerState.eMHS_Empty;
        }
    }

    public PsychobotShield Shield {
        get {
            return m_shieldInstance;
        }
    }
    public BtmMovesHandler MoveHandler {
        get {
            return m_moveHandler;
        }
    }

    /// <summary>
    /// This and the tuning values below are read from the gameplay table on every access, so table
    /// changes apply at once.
    /// </summary>
    public float MoveConsumeTime {
        get {
            return BtmMain.Instance.GameplayTable.PsychobotMoveConsumeTime;
        }
    }

    public int MoveCellDecelThreshold {
        get {
            return BtmMain.Instance.GameplayTable.PsychobotMoveCellDecelThreshold;
        }
    }

    public float MoveCellDecelFactor {
        get {
            return BtmMain.Instance.GameplayTable.PsychobotMoveCellDecelFactor;
        }
    }

    public float CanonTimeReject {
        get {
            return BtmMain.Instance.GameplayTable.CanonTimeReject;
        }
    }

    #endregion

    #region inventory

    public int MaxAltitude = 99;
    public int MaxItemInInventory = 6;
    public int MaxUndoPathCell = 99;
    public bool CanFall = true;
    public float FallingTime = 0.1f;
    public bool UseGravity = true;
    public bool AllowMatch3inLevel = true;
    public int MinMatchToDestroyBlock = 3;
    public float TransitionTimeBetweenScreens = 0.5f;
    public bool OnlyCollectOnStableBlocks = true;
    public bool OnlyMatch3OnStableBlocks = true;
    public bool BlockStick = true;
    public int ManualCollectRange {
        get {
            return BtmMain.Instance.GameplayTable.PsychobotManualCollectRange;
        }
    }
    public bool AdaptativeCollectRange = true;

    #endregion

    /// <summary>
    /// Ignores the requested parent and detaches to the scene root; DestroyImmediate relies on a
    /// null parent to only hide the player.
    /// </summary>
    public override void SetRoot(Transform _parent)
    {
        transform.parent = null;
    }

    #region inventory
    /// <summary>
    /// Static, so the first instance to call _createCommon builds these and every later instance
    /// and level reuses them.
    /// </summary>
    protected static BtmBlockInventory m_inventory = null;
    protected static BtmAlimentaryStack m_alimentaryStack = null;
    protected static BtmHudAlimentaryStack m_alimentaryStackHUD = null;
    /// <summary>
    /// Creates the shared inventory on first access if Start has not yet done so.
    /// </summary>
    public  BtmAlimentaryStack Inventory {
        get {
            if (m_alimentaryStack == null) {
                _createCommon();
            }
            return m_alimentaryStack;
        }
    }

    protected enum InventoryResetState
    {
        None,
        Cleaning,
    }
    private InventoryResetState m_inventoryState = InventoryResetState.None;
    /// <summary>
    /// Reset-beam contact is recorded per frame in resetBeamActorSource and copied here at the end
    /// of the cleaning update; comparing the two finds the first frame of a contact.
    /// </summary>
    private ActorBase resetBeamActorSourceLast = null;
    private ActorBase resetBeamActorSource = null;
    private float resetTimeLeftUntilNextItem = 0f;
    #endregion

    #region fading

    private tk2dSprite[]            allSprites;
    /// <summary>
    /// Static so a level unload clears the shared inventory only once even with several instances;
    /// LevelLoaded resets it.
    /// </summary>
    protected static bool           m_inventoryCleanDone = false;

    #endregion

    #region Register management

    private GameObject m_animationLessModelRoot = null;
    
    protected Color m_currentColor = Color.white;
    protected override void _register()
    {
        bool bCallPropagate;

        // Sampled before base._register, so contact-begin propagation and grid alignment happen
        // only when this call moves an allowed, unregistered actor to registered.
        bCallPropagate = (m_bAllowRegister && !m_bRegistered);

        base._register();

        if (bCallPropagate) {
            PropagateContactBeginMessage(BtmLayer.eBtmLayerType.BLT_Physics);

            if (Level != null) {
                Level.AddActorGridAlignedThisFrame(this, 0, 0, BtmBlockBase.eBlockState.BS_Unkown);
            }
        }
    }

    protected BtmCellID m_hackMoveDelta = BtmCellID.zero;
    /// <summary>
    /// Before unregistering, any difference between the cell under the current position and the
    /// registered cell is kept as a move delta; e.g. registered x 4, position now in x 5 gives
    /// m_moveDx = 1.
    /// </summary>
    protected override void _unregister()
    {
        if (!m_bAllowRegister || !m_bRegistered) {
            return;
        }

        BtmGridUtil.GetCellID(m_position.x, m_position.y, out m_hackMoveDelta);
        if (m_globalCellID != m_hackMoveDelta) {
            m_moveDx = m_hackMoveDelta.x - m_globalCellID.x;
            m_moveDy = m_hackMoveDelta.y - m_globalCellID.y;
        }

        base._unregister();

        if (PropagateUnregisterContactEnd) {
            PropagateContactEndMessage(BtmLayer.eBtmLayerType.BLT_Physics);
        }
    }

    #endregion
    
    /// <summary>
    /// Depth is owned by the move handler; before Start this does nothing.
    /// </summary>
    protected override void _recomputeDepthPositionning()
    {
        if (m_moveHandler != null) {
            m_moveHandler.RecomputeDepth();
        }
    }

    #region Start, Awake

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// _createCommon runs first so the shared inventory exists. Shield and shadow sit at local z
    /// -0.1 under VisualBase. The shadow uses m_animationPlayer, which _onAnimatedModelInstanciated
    /// must have set.
    /// </summary>
    public override void Start()
    {
        _createCommon();

        m_moveHandler = new BtmMovesHandler(this);
        m_moveHandler.Start();

        if (m_bNeedCameraUpdate) {
            m_moveHandler.OnDebugRepositionnate();
            m_bNeedCameraUpdate = false;
        }

        m_shieldInstance = UnityEngine.Object.Instantiate(ShieldPrefab, Vector3.zero, Quaternion.identity) as PsychobotShield;
        m_shieldInstance.transform.parent = VisualBase.transform;
        m_shieldInstance.transform.localPosition = new Vector3(0, 0, -0.1f);

        m_shadowInstance = UnityEngine.Object.Instantiate(DecalShadowPrefab, Vector3.zero, Quaternion.identity) as DecalShadow;
        m_shadowInstance.transform.parent = VisualBase.transform;
        m_shadowInstance.transform.localPosition = new Vector3(0, 0, -0.1f);
        m_shadowInstance.owner = this;
        m_shadowInstance.additionnalIdleTransform = m_animationPlayer.animationBoneBody;

        m_shieldInstance.Owner = this;
    }

    /// <summary>
    /// Guarded by the static inventory, so only the first call builds the inventory and the stack
    /// with its HUD.
    /// </summary>
    protected void _createCommon()
    {
        if (m_inventory == null) {
            m_inventory = new BtmBlockInventory(this);
            _createAlimentaryStack();         // HUD must be created
        }
    }

    /// <summary>
    /// MaxItemInInventory is set first because _createAlimentaryStack sizes the HUD from it. E.g. a
    /// 6-slot HUD and a level size of 4 clears the stack, destroys the HUD and rebuilds both with 4
    /// slots. A fresh build already matches, so it is not rebuilt twice.
    /// </summary>
    protected void _resizeInventory(int _newSize)
    {
        MaxItemInInventory = _newSize;
        _createCommon();
        if (m_alimentaryStackHUD.SlotNum != _newSize) {
            m_alimentaryStack.Clear(true, true);          // Current item can be destroyed, since about to create another one
            m_alimentaryStackHUD.Destroy();
            _createAlimentaryStack();
        }
    }

    protected void _createAlimentaryStack()
    {
        // The HUD is built before the stack because the stack takes it as a constructor argument.
        m_alimentaryStackHUD = new BtmHudAlimentaryStack(BtmMain.Instance.Hud, MaxItemInInventory);
        m_alimentaryStack = new BtmAlimentaryStack(this, m_inventory, m_alimentaryStackHUD);
    }

    #endregion

    #region Level / Multi Player management

    public override bool IsBlockingInput() {
        if (m_moveHandler != null) {
            return m_moveHandler.IsBlockingInput();
        }
        return base.IsBlockingInput();
    }

    /// <summary>
    /// Ends by resizing the inventory to the level's size, notifying the move handler and showing
    /// the HUD.
    /// </summary>
    public void LevelLoaded() {

        m_inventoryCleanDone = false;
        m_level = BtmMain.Instance.Level;

        registerTacUpdate();

        // Test mode only: the level's player auto-appears in T pose. A visible actor is
        // re-registered with contact-end propagation off, so neighbours only receive the
        // contact-begin sent by _register.
        if (m_level.Mode == BtmLevel.LevelMode.Test) {
            if (!Visible && m_level.Player == this) {      // Auto appear
                Visible = true;
                MakePoseT();
            }

            if (Visible) {
                PropagateUnregisterContactEnd = false;
                Unregister();
                PropagateUnregisterContactEnd = true;
                Register();
            }
        }


        _resizeInventory(m_level.InventoryMaxSize);

        if (m_moveHandler != null) {
            m_moveHandler.LevelLoaded();
        }

        if (m_alimentaryStackHUD != null) {
            m_alimentaryStackHUD.UpdateVisibility(true);
        }
    }

    public void MakePortalAppeareance()
    {
        m_moveHandler.MakePortalAppeareance();

    }

    public void MakeSureVisible() {

        // Only when a level exists, no player spawn is left and the level is not being edited.
        if (m_level != null && m_level.PlayerSpawnCount() == 0 && !m_level.IsInEditMode()) { // If no spawn is left and there is actually levels
            Visible = true;
            MakePoseT();
        }
    }

    /// <summary>
    /// Repositions now if Start has run; otherwise defers the request to Start through
    /// m_bNeedCameraUpdate.
    /// </summary>
    public void RepositionnateCamera() {
        if (m_moveHandler != null) {
            m_moveHandler.OnDebugRepositionnate();
            m_bNeedCameraUpdate = false;
        }
        else {
            m_bNeedCameraUpdate = true;
        }
    }

    public void Teleport(int _globalLi, int _globalCo) {
        m_moveHandler.Teleport(_globalLi, _globalCo);
    }

    public void ExitPortalGrab(PortalExit _portal) {
        m_moveHandler.ExitPortalGrab(_portal);
    }

    /// <summary>
    /// Hides and unregisters first. The static flag lets only one instance clear the shared
    /// inventory per unload, and LevelLoaded re-arms it.
    /// </summary>
    public void LevelUnloaded() {
        Visible = false;
        Unregister();
        
        if (!m_inventoryCleanDone) {
            m_inventoryCleanDone = true;
            m_inventory.Clear();
            m_alimentaryStack.Clear(true, true);
        }

        unregisterTacUpdate();

        Level = null;
    }

    public void DebugRepositionnate(float _x, float _y) {

        x = _x;
        y = _y;

        if (m_moveHandler != null) {
            m_moveHandler.OnDebugRepositionnate();
        }
    }

    public void ControlFocus() {

        if (m_moveHandler != null) {
            m_moveHandler.OnControlFocus();
        }
    }

    #endregion

    #region Tween moves handling
    public void OnTweenMoveStart()
    {
        if (m_moveHandler != null) {
            m_moveHandler.OnTweenMoveStart();
        }
    }

    public void OnTweenMovesDone()
    {
        if (m_moveHandler != null) {
            m_moveHandler.OnTweenMovesDone();
        }
    }

    public void OnTweenSingleMoveDone()
    {
        if (m_moveHandler != null) {
            m_moveHandler.OnTweenSingleMoveDone();
        }
    }
    #endregion

    // Rewind enable

    public bool IsInRewindIncompatibleState()
    {
        if (m_moveHandler != null) {
            return m_moveHandler.IsInRewindIncompatibleState();
        }
        return false;
    }

    #region Interractions

    public override bool DirectAttrack(ActorBase _attractor) {
        return m_moveHandler.DirectAttrack(_attractor);
    }

    /// <summary>
    /// The shield gets a canon impulse only when the block is in a canon state and the stop is
    /// horizontal (_dirx not zero).
    /// </summary>
    public override void OnStopBlock(BtmBlockBase _block, int _dirx, int _diry)
    {
        m_moveHandler.OnStopBlock(_block, _dirx, _diry);

        bool isInCanon = BtmBlockBase.IsCanonState(_block.State) && _dirx != 0;

        Shield.Impulse(_block, isInCanon);
    }

    /// <summary>
    /// Laser and high-voltage beams break the current move. A reset beam is only recorded here and
    /// handled in the next cleaning update. Other elements are ignored.
    /// </summary>
    public override void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
    {
        if (_element == eElement.LaserBeam || _element == eElement.HighVoltageBeam) {
            m_moveHandler.BreakMove(_dirx, _diry, _sourceOrNil, _element, true, true);
        }
        else if (_element == eElement.ResetBeam)
        {
            _handleResetBeam(_sourceOrNil, _dirx, _diry);
        }
    }

    /// <summary>
    /// Cleaning starts on the first frame of a reset-beam contact while the stack has visible
    /// items: the actor snaps to its grid cell and its move pauses. With 3 visible items and a slot
    /// clean time of 0.2 s, items hide at 0 s, 0.2 s and 0.4 s. At 0.6 s the stack clears and the
    /// move resumes. Returns true while cleaning, which makes TacUpdate skip the stack and move
    /// updates.
    /// </summary>
    private bool alimentatryStackCleaningUpdate()
    {
        if (resetBeamActorSource != null && resetBeamActorSourceLast == null && m_alimentaryStack.HasVisibleItem())
        {
            if (m_inventoryState == InventoryResetState.None) {
                resetTimeLeftUntilNextItem = 0.0f;
                m_inventoryState = InventoryResetState.Cleaning;
                float lastX, lastY;
                BtmGridUtil.SnapToGrid(GlobalLiID, GlobalCoID, out lastX, out lastY);
                this.x = lastX;
                this.y = lastY;
                m_moveHandler.PauseCurrentMove();
            }
        }

        if (m_inventoryState == InventoryResetState.Cleaning) {
            resetTimeLeftUntilNextItem -= Time.deltaTime;

            if (m_alimentaryStack.HasVisibleItem()) {
                if (resetTimeLeftUntilNextItem <= 0.0f) {
                    m_alimentaryStack.HideNextVisibleSlotWithFx(FeedbackBank.block.cleanerBlockConsume);
                    resetTimeLeftUntilNextItem = BtmGameplayTable.Current.CleanerInventorySlotCleanTime;
                }
            }
            else {
                if (resetTimeLeftUntilNextItem <= 0.0f) {
                    m_alimentaryStack.Clear(false, false);
                    m_moveHandler.UnPauseCurrentMove();
                    m_inventoryState = InventoryResetState.None;
                }
            }
        }

        // The source is reset every call, so a beam must report contact each frame. A continuous
        // beam therefore does not restart cleaning.
        resetBeamActorSourceLast = resetBeamActorSource;
        resetBeamActorSource = null;

        return (m_inventoryState != InventoryResetState.None);
    }

    /// <summary>
    /// A contact with a source is dropped while the handler is not waiting and not grid-aligned
    /// this frame. A null source is stored as null and never starts cleaning.
    /// </summary>
    private void _handleResetBeam(ActorBase _sourceOrNil, int _dirx, int _diry)
    {
        bool consume = false;
        if (_sourceOrNil != null && m_moveHandler.State != BtmMovesHandler.MovesHandlerState.eMHS_Waiting && !m_moveHandler.GridAlignedThisFrame) {
            consume = true;
        }
        if (consume) {
            return;
        }
        resetBeamActorSource = _sourceOrNil;
    }

    #endregion

    #region visibility, shield, animation, position

    protected override void _onVisibilityChanged(bool _newVisibility)
    {
        if (_newVisibility == true) {
            Show();
        }
        else {
            Hide();
        }
    }

    protected override void _OnForceCanonAttracted()
    {
        m_moveHandler.GoToState(BtmMovesHandler.MovesHandlerState.eMHS_CanonAttracted);
    }

    /// <summary>
    /// Playing out the last animation node before hiding lets the current animation finish instead
    /// of cutting off.
    /// </summary>
    protected override void _OnHandlingHide()
    {
        AnimationPlayer.StopLastUberNode(StopMode.PlayOut);
        m_moveHandler.Hide();
        Visible = false;
    }

    /// <summary>
    /// Resets scale and rotation, restores full alpha on every sprite and plays idle. The sprite
    /// list is gathered once and cached, so sprites added to the model later are not included.
    /// </summary>
    public void MakePoseT()
    {
        m_animatedModelInstance.transform.localScale = Vector3.one;
        m_animatedModelInstance.transform.localEulerAngles = Vector3.zero;
        SetVisibleScale();
        if( allSprites == null )
        {
            allSprites = m_animatedModelInstance.GetComponentsInChildren<tk2dSprite>();
        }
        for( int i = 0; i < allSprites.Length; ++i )
        {
            allSprites[i].color = allSprites[i].color.a( 1f );
        }
        AnimationPlayer.Play( AnimationPlayer.nodeIdle );
    }

    protected override void _OnHandlingShow()
    {
        Visible = true;
        AnimationPlayer.Play(AnimationPlayer.nodeIdle);
    }

    protected override void _OnHandlingEnd(int _dirx, int _diry) {
        m_moveHandler.OnHandlingEnd(_dirx, _diry);
    }
    protected override void _OnHandlingImpulse(eDirection _direction, float _speed) {
        m_moveHandler.OnHandlingImpulse(_direction, _speed);
    }

    #endregion

    #region Level Manipulation


    public override bool IsPlayerCanPassThrough()
    {
        return false;
    }

    #endregion

    #region Destroy only when not in scene
    /// <summary>
    /// While the actor sits at the scene root (see SetRoot) it is only hidden, so the player object
    /// survives.
    /// </summary>
    public override void DestroyImmediate()
    {
        if (base.gameObject.transform.parent != null) {
            base.DestroyImmediate();
        }
        else {
            Visible = false;
        }
    }
    #endregion

    #region Graphical instance

    protected override void _onAnimatedModelInstanciated()
    {
        SetVisibleScale();
        // A model with exactly one child uses that child as the root toggled by _setVisible;
        // otherwise the whole game object is toggled.
        if (m_animatedModelInstance.transform.childCount == 1) {
            m_animationLessModelRoot = m_animatedModelInstance.transform.GetChild(0).gameObject;
        }

        m_animationPlayer = m_animatedModelInstance.GetComponent<PsychobotAnimationPlayer>();
        // The animation player is disabled as soon as it is found.
        m_animationPlayer.enabled = false;

        animationBridge = m_animatedModelInstance.GetComponent<PsychobotAnimationBridge>();
        animationBridge.m_actor = this;
    }

    public void SetHiddenScale()
    {
        // Zero scale hides the visual without deactivating anything; SetVisibleScale restores 2 by
        // 2 with a nearly flat z.
        VisualBase.transform.localScale = Vector3.zero;
    }
    public void SetVisibleScale()
    {
        VisualBase.transform.localScale= new Vector3(2, 2, 0.0001f);
    }

    #endregion

    public void OnEditModeChanged()
    {
        if (m_moveHandler != null) {
            m_moveHandler.OnEditModeChanged();
        }
        // Clears the shared stack unconditionally, so it must already exist.
        m_alimentaryStack.Clear(true, true);
    }

    #region Update

    /// <summary>
    /// Skipped entirely with no level or in edit mode. Only the current player updates the shared
    /// stack, while every instance updates its own move handler.
    /// </summary>
    protected override void TacUpdate()
    {
        if (m_level == null || m_level.IsInEditMode()) {
            return;
        }

        base.TacUpdate();


        if (alimentatryStackCleaningUpdate()) {
            return;
        }

        if (this == BtmMain.Instance.PlayerManager.CurrentPlayer) {
            m_alimentaryStack.Update();
        }
        
        m_moveHandler.Update();
    }
    #endregion

    #region Push & Pull

    public bool IsCanonCollectable()
    {
        // Canon collection is refused while the reset-beam cleaning runs.
        return (MoveHandler.IsCanonStateRelated && m_inventoryState == InventoryResetState.None);
    }

    public void TryCollect(BtmBlockBase _block, int _dirx, int _diry)
    {
        m_moveHandler.TryCollect(_block, _dirx, _diry);
    }
    #endregion

    // Utilitaries
    #region Utilities

    protected void _setColor(Mesh _mesh, Color _color)
    {
        // Mesh.colors returns a copy, so the array is filled and assigned back; a mesh without
        // vertex colors yields an empty array and nothing changes.
        int index;
        Color[] addTo;

        addTo = _mesh.colors;
        for (index = 0; index < addTo.Length; index++) {
            addTo[index] = _color;
        }
        _mesh.colors = addTo;
    }

    protected void Hide() {
        _setVisible(false);
    }
    protected void Show() {
        _setVisible(true);

        // Math.Sign keeps the facing but drops any magnitude, e.g. sx = -2 becomes -1; a zero
        // stays zero.
        sx = Math.Sign(sx);             // Set back abs 1
        sy = Math.Sign(sy);

        // Transform is synced before Register so registration uses the current position.
        _syncTransform(true);
        Register();
    }

    protected void _setVisible(bool _bValue) {
        // Toggles only the model child when one was found, so the actor object itself stays
        // active.
        if (m_animationLessModelRoot != null) {
            m_animationLessModelRoot.SetActive(_bValue);
        }
        else {
            gameObject.SetActive(_bValue);
        }


        if (m_moveHandler != null) {
            if (_bValue) {
                m_moveHandler.Show();
            }
            else {
                m_moveHandler.Hide();
            }
        }
        // The shield is force-hidden only when hiding; showing leaves it to its own logic.
        if (!_bValue && Shield != null) {
            Shield.ForceHide();
        }

        if (m_shadowInstance != null) {
            m_shadowInstance.visible = _bValue;
        }
    }


    #endregion


    #region IAttractor interface
    public void InventoryActorMovingOverPlayground(ActorBase actor)
    {
        m_moveHandler.InventoryActorMovingOverPlayground(actor);
    }

    public void InventoryActorMovingOverPlaygroundStop()
    {
        m_moveHandler.InventoryActorMovingOverPlaygroundStop();
    }

    public void InventoryActorDroppedOverPlayground(ActorBase actor)
    {
        m_moveHandler.InventoryActorDroppedOverPlayground(actor);
    }

    //
    // begin IAttractor.
    //
    public float GetAnchorX(ActorBase _requester)
    {
        return EyeX;
    }

    public float GetAnchorY(ActorBase _requester)
    {
        return EyeY;
    }

    /// <summary>
    /// Stored by SetAttractionSource and only read back through the two getters below.
    /// </summary>
    Vector2 m_collectOrigin = Vector2.zero;
    public void SetAttractionSource(float _x, float _y)
    {
        m_collectOrigin.x = _x;
        m_collectOrigin.y = _y;
    }

    public float GetAttractionSourceX()
    {
        return m_collectOrigin.x;
    }

    public float GetAttractionSourceY()
    {
        return m_collectOrigin.y;
    }


    //
    // end IAttractor.
    //   

    #endregion

    #region IAttractor / IAttractable
    public void Collect(ActorBase _actor, int _dirx, int _diry)
    {
        // A non-block actor becomes null through the as cast and is passed on as null.
        TryCollect(_actor as BtmBlockBase, _dirx, _diry);
    }
    #endregion

    #region archive support

    /// <summary>
    /// Rewind always archives this actor; sizeOf is 12 + 8 + 8 = 28, following the field comments
    /// in FrameArchive.
    /// </summary>
    public bool useArchive {
        get {
            return true;
        }
    }

    public Type archiveType {
        get {
            return typeof(FrameArchive);
        }
    }

    public int sizeOf {
        get {
            return FrameArchive.sizeOf;
        }
    }

    public class FrameArchive {
        public static int sizeOf {
            get {
                return 
                    // public Vector3 position;
                    12
                    +
                    // public BtmCellID m_cellID;
                    8
                    +
                    // public bool facingRight, visible;
                    8
                    ;
            }
        }
        public Vector3 position = new Vector3();
        public BtmCellID m_globalCellID;
        public bool facingRight;
        public bool visible;
    }

    /// <summary>
    /// The frame is also pinned with BtmRewind so PatchLastFrameFacing can update it later.
    /// </summary>
    public object Save() {
        FrameArchive frame = new FrameArchive();
        frame.position = transform.position;
        frame.m_globalCellID = m_globalCellID;
        frame.facingRight = facingRight;
        frame.visible = Visible;

        BtmRewind.instance.PinFrame(this, frame);
        return frame;
    }

    /// <summary>
    /// Unregisters before Load changes position and cell.
    /// </summary>
    public void PreLoad() {
        Unregister();
    }

    /// <summary>
    /// Restores transform, cell, facing and visibility, then lets the move handler rebuild its
    /// state from them.
    /// </summary>
    public void Load(object _frame) {

        FrameArchive frame = (FrameArchive)_frame;
        transform.position = frame.position;
        m_globalCellID = frame.m_globalCellID;
        facingRight = frame.facingRight;
        Visible = frame.visible;

        m_moveHandler.FrameLoaded();
    }

    /// <summary>
    /// Disables the component and breaks the move with no direction, a neutral element and both
    /// flags false.
    /// </summary>
    public void Pause() {
        enabled = false;
        m_moveHandler.BreakMove(0, 0, null, eElement.Neutral, false, false);
    }
    /// <summary>
    /// Snaps to the stored global cell and zeroes the move delta, so a delta left by _unregister
    /// does not carry over. One move update runs before the component is re-enabled.
    /// </summary>
    public void Unpause() {


        float lastX, lastY;
        BtmGridUtil.SnapToGrid(ref m_globalCellID, out lastX, out lastY);

        x = lastX;
        y = lastY;

        _syncTransform(true);
        m_moveDx = 0.0f;
        m_moveDy = 0.0f;
        m_moveHandler.Update();


        enabled = true;
    }
    #endregion

    public override bool NeedInputFocus() {
        return m_moveHandler.canBeFocused;
    }

	#region Rewind compatibility
	/// <summary>
	/// Overwrites only the facing of the last pinned frame with the current facing; nothing happens
	/// when no frame is pinned.
	/// </summary>
	internal void PatchLastFrameFacing() {
		System.Object last = BtmRewind.instance.GetPinnedFrame(this);
		if(last != null) {
			FrameArchive psyFrame = (FrameArchive)last;
			psyFrame.facingRight = facingRight;
		}
	}
	#endregion
}
