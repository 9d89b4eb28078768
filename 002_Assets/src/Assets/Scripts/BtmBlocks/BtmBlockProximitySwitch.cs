/*
 * Models a grid switch with four directional inputs (0 north, 1 south, 2 west, 3 east) that runs
 * in one of two modes chosen by ToggleActivation. In proximity mode, TacLateUpdate first re-checks
 * the actor recorded next to each direction on the previous pass and switches that direction on or
 * off, then records the current neighbours. Translucent hologram copies of the activator item mark
 * the directions still waiting. In toggle mode, contact callbacks move per-direction antennas and
 * OnContactEnd commits the toggle. Both paths end in _setActivatedDir, which raises the
 * switch-wide change only when the combined state flips outside edit mode.
 */
using UnityEngine;

public class BtmBlockProximitySwitch : BtmBlockSwitch {
	
	/// <summary>
	/// Start registers the two visibility callbacks here; the flag they set decides whether
	/// holograms flicker.
	/// </summary>
	public OnBecameVisibleProxy VisibilityProxy;
    public ToggleSwitchAntenna AntennaN;
    public ToggleSwitchAntenna AntennaS;
    public ToggleSwitchAntenna AntennaE;
    public ToggleSwitchAntenna AntennaW;
	
	/// <summary>
	/// Clears all four directions through their setters so the change callbacks run. Those
	/// callbacks reach antennas through the fields, not the array, so they work before m_antennas
	/// is filled below. Indices 2 and 3 hold west and east, matching the indices used by ActivableW
	/// and ActivableE.
	/// </summary>
	override public void Awake()
	{
		base.Awake();
        ActivableN = false;
        ActivableS = false;
        ActivableE = false;
        ActivableW = false;
        m_antennas[0] = AntennaN;
        m_antennas[1] = AntennaS;
        m_antennas[3] = AntennaE;
        m_antennas[2] = AntennaW;
        for (int i = 0; i < 4; i++)
        {
            m_antennas[i].Owner = this;
        }
    }

    /// <summary>
    /// The activator layer must be known before _updateActivations queries the level. The scan
    /// followed by _updateActivationsLastFrame(true) evaluates neighbours at once but keeps the
    /// recorded actors, so the first TacLateUpdate evaluates them again instead of starting empty.
    /// </summary>
    override public void Start()
    {
        base.Start();
        VisibilityProxy.Register(OnBecameVisibleProxy, OnBecameInvisibleProxy);
        _determineActivatorLayer();
        _updateActivatorVisuals();
        // -1 refreshes all four antennas; it has an effect only in toggle mode.
        _updateAntennaPositions(-1);
        if(m_level != null && !ToggleActivation)
        {
            _updateActivations();
            _updateActivationsLastFrame(true);
        }
    }
    /// <summary>
    /// Actors whose ID equals this value are cast to Psychobot and count only while in a standing
    /// move state.
    /// </summary>
    private static int PsychobotID = 16;
    /// <summary>
    /// Poses antennas from the stored state: shown when the direction is activable, On when
    /// activated, Off otherwise. A negative _dir updates all four and 0..3 updates one. Outside
    /// toggle mode nothing happens.
    /// </summary>
    private void _updateAntennaPositions(int _dir)
    {
        if(ToggleActivation)
        {
            for (int i = 0; i < 4; i++)
            {
                if (_dir < 0 || _dir == i)
                {
                    m_antennas[i].AssociatedDir(i);
                    m_antennas[i].Show(_getActivableDir(i));
                    m_antennas[i].Position(_getActivatedDir(i) ? ToggleSwitchAntenna.ePosition.On : ToggleSwitchAntenna.ePosition.Off);
                }
            }
        }
    }

    /// <summary>
    /// Raised through VisibilityProxy; while false, _updateHologramMoves skips the flicker.
    /// </summary>
    protected void OnBecameVisibleProxy() { visibleOnScreen = true; }
    protected void OnBecameInvisibleProxy() { visibleOnScreen = false; }

	#region switch activation

    /// <summary>
    /// Editor-facing aggregate that is not saved itself; the setter goes through the four
    /// per-direction properties, which are the saved values, so each one triggers
    /// _onActivableDirChanged.
    /// </summary>
    [BtmEditorDataAttribute("Activable", null, null, true, true, null, -1, Visible = true, Save = false)]
    public Bool4 Activable
    {
        get { return m_activableDirs; }
        set
        {
            ActivableN = value.north;
            ActivableS = value.south;
            ActivableE = value.east;
            ActivableW = value.west;
        }
    }

    /// <summary>
    /// Index 0 is north; the S, W and E properties below use 1, 2 and 3, the same order as
    /// m_antennas.
    /// </summary>
    [BtmEditorDataAttribute("N", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ActivableN
    {
        get { return m_activableDirs[0]; }
        set
        {
            m_activableDirs[0] = value;
            _onActivableDirChanged(0);
        }
    }

    [BtmEditorDataAttribute("S", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ActivableS
    {
        get { return m_activableDirs[1]; }
        set
        {
            m_activableDirs[1] = value;
            _onActivableDirChanged(1);
        }
    }

    [BtmEditorDataAttribute("E", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ActivableE
    {
        get { return m_activableDirs[3]; }
        set
        {
            m_activableDirs[3] = value;
            _onActivableDirChanged(3);
        }
    }
    [BtmEditorDataAttribute("W", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ActivableW
    {
        get { return m_activableDirs[2]; }
        set
        {
            m_activableDirs[2] = value;
            _onActivableDirChanged(2);
        }
    }

    protected bool _getActivableDir(int _dirId)
    {
        return m_activableDirs[_dirId];
    }
    /// <summary>
    /// Central state change for one direction. When the call is not forced and OneShotActivation is
    /// on, a direction that has once turned on is frozen: the flag is set during the off-to-on
    /// call, which still goes ahead, and every later unforced call returns early. Example: off,
    /// activate true sets the flag and turns on; a later activate false returns at once, so the
    /// direction stays on.
    /// </summary>
    protected void _setActivatedDir(int _dirId, bool _bActivate, bool _bForce)
    {
        if ((!_bForce) && OneShotActivation)
        {
            if (m_bActivatedAtLeastOneTime[_dirId])
                return;
            if (_bActivate && !m_activatedDirs[_dirId])
                m_bActivatedAtLeastOneTime[_dirId] = true;
        }
        // A forced call runs the callbacks even when the value is unchanged.
        if (_bForce || m_activatedDirs[_dirId] != _bActivate)
        {
            // IsSwitchActive is read before and after the write, so _switchActiveChanged fires
            // only on a real flip of the combined state, and never in edit mode or without a
            // level; _onActivatedDirChanged runs on every accepted write.
            bool bIsSwitchActive = IsSwitchActive();
            m_activatedDirs[_dirId] = _bActivate;
            bool bIsSwitchActiveAfter = IsSwitchActive();
            _onActivatedDirChanged(_dirId);
            if (bIsSwitchActiveAfter != bIsSwitchActive && m_level != null && !m_level.IsInEditMode())
            {
                _switchActiveChanged(bIsSwitchActiveAfter);
            }
        }
    }
    
    /// <summary>
    /// Shows the inversion options only for switches in toggle mode; any other object hides them.
    /// </summary>
    public class ToggleActivationSenseFilter : AttributeFilter
    {
        public override bool Display(object obj)
        {
            BtmBlockProximitySwitch blockSwitch = obj as BtmBlockProximitySwitch;
            if (blockSwitch == null)
            {
                return false;
            }

            return blockSwitch.ToggleActivation;
        }
    }

    /// <summary>
    /// Editor aggregate like Activable; setting it goes through the four saved sense properties, so
    /// each antenna is inverted and then re-posed.
    /// </summary>
    [BtmEditorDataAttribute("InverseActivationDirection", null, null, true, true, null, -1, Visible = true, Save = false, FilterType = typeof(ToggleActivationSenseFilter), DisplayRoot = "ToggleActivation", DisplayIndex = 1)]
    public Bool4 inverseDirection
    {
        get { return m_inverseDirection; }
        set
        {
            ToggleActivationSenseN = value.north;
            ToggleActivationSenseS = value.south;
            ToggleActivationSenseE = value.east;
            ToggleActivationSenseW = value.west;
        }
    }

    /// <summary>
    /// Each sense setter inverts its antenna through _onActivationSenseChanged, using the index
    /// order 0 N, 1 S, 2 W, 3 E.
    /// </summary>
    [BtmEditorDataAttribute("ToggleActivationSenseN", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ToggleActivationSenseN
    {
        get { return m_inverseDirection.north; }
        set
        {
            m_inverseDirection.north = value;
            _onActivationSenseChanged(0);
        }
    }

    [BtmEditorDataAttribute("ToggleActivationSenseS", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ToggleActivationSenseS
    {
        get { return m_inverseDirection.south; }
        set
        {
            m_inverseDirection.south = value;
            _onActivationSenseChanged(1);
        }
    }

    [BtmEditorDataAttribute("ToggleActivationSenseE", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ToggleActivationSenseE
    {
        get { return m_inverseDirection.east; }
        set
        {
            m_inverseDirection.east = value;
            _onActivationSenseChanged(3);
        }
    }

    [BtmEditorDataAttribute("ToggleActivationSenseW", null, null, true, true, null, -1, Visible = false, Save = true)]
    public bool ToggleActivationSenseW
    {
        get { return m_inverseDirection.west; }
        set
        {
            m_inverseDirection.west = value;
            _onActivationSenseChanged(2);
        }
    }

    /// <summary>
    /// The item whose presence in a neighbour cell activates a direction in proximity mode.
    /// </summary>
    [BtmEditorDataAttribute("Activator", "Item that can activate the switch", "ToggleActivation", typeof(ActivatorFilter), 5)]
    public BtmBlockPalette.PaletteSlot Activator
    {
        get { return m_activatorSlot; }
        set
        {
            // Assigning the current value does nothing, so the palette lookup and hologram rebuild
            // run only on a change. The looked-up material decides matching: NONE makes
            // _updateActivationsLastFrame compare actor IDs with the slot number instead of
            // materials.
            if (m_activatorSlot != value)
            {
                m_activatorSlot = value;
                m_activatorMaterial = BtmMain.Instance.GameplayTable.m_defaultBlockPalette.GetMaterial((int)m_activatorSlot);
                _onActivatorChanged();
            }
        }
    }

    /// <summary>
    /// Shows the activator field only outside toggle mode and limits which palette slots can be
    /// chosen.
    /// </summary>
    public class ActivatorFilter : AttributeFilter
    {
        public override bool Display(object obj)
        {
            BtmBlockProximitySwitch blockSwitch = obj as BtmBlockProximitySwitch;
            if (blockSwitch == null)
            {
                return false;
            }

            return !blockSwitch.ToggleActivation;
        }

		/// <summary>
		/// Every slot listed below, including the Count sentinel, is hidden from the activator
		/// choice; any other value is offered.
		/// </summary>
		public override bool DisplayEnum(object obj, int enumValue)
		{
			BtmBlockPalette.PaletteSlot val = (BtmBlockPalette.PaletteSlot)enumValue;

			switch (val)
			{
				case BtmBlockPalette.PaletteSlot.DebugGround:
				case BtmBlockPalette.PaletteSlot.Ground:
				case BtmBlockPalette.PaletteSlot.LaserBase:
				case BtmBlockPalette.PaletteSlot.Battery:
				case BtmBlockPalette.PaletteSlot.DoorBase:
				case BtmBlockPalette.PaletteSlot.ElectricAntenna:
				case BtmBlockPalette.PaletteSlot.ProximitySwitch:
				case BtmBlockPalette.PaletteSlot.Fan:
				case BtmBlockPalette.PaletteSlot.PlayerSpawn:
				case BtmBlockPalette.PaletteSlot.GenericReceiver:
				case BtmBlockPalette.PaletteSlot.LaserBeamReceiver:
				case BtmBlockPalette.PaletteSlot.Portal:
				case BtmBlockPalette.PaletteSlot.Void:
				case BtmBlockPalette.PaletteSlot.Canon:
				case BtmBlockPalette.PaletteSlot.BackgroundSpawn:
				case BtmBlockPalette.PaletteSlot.ManualSwitch:
				case BtmBlockPalette.PaletteSlot.VoidGlitch:
				case BtmBlockPalette.PaletteSlot.VoidMecanic:
				case BtmBlockPalette.PaletteSlot.VoidSlime:
				case BtmBlockPalette.PaletteSlot.VoidWater:
				case BtmBlockPalette.PaletteSlot.GhostSwitch:
				case BtmBlockPalette.PaletteSlot.Exit:
				case BtmBlockPalette.PaletteSlot.Fence:
				case BtmBlockPalette.PaletteSlot.InventoryCleaner:
				case BtmBlockPalette.PaletteSlot.SlimeRecycler:
				case BtmBlockPalette.PaletteSlot.Magnet:
				case BtmBlockPalette.PaletteSlot.Shield:
				case BtmBlockPalette.PaletteSlot.PortalSlime:
				case BtmBlockPalette.PaletteSlot.PortalPsychobot:
				case BtmBlockPalette.PaletteSlot.Decorator1x1Spawner:
				case BtmBlockPalette.PaletteSlot.Trigger:
				case BtmBlockPalette.PaletteSlot.Count:
					return false;
			}

			return true;
		}
	}

    #endregion

    #region activator hologram activation

    /// <summary>
    /// Owns one hologram: the dummy actor plus cached components, base scale and base alpha, so the
    /// flicker always varies around fixed values instead of drifting.
    /// </summary>
    private class ActorVisual
    {
        private ActorBase actor;
        private Animation[] animationsCache;
        private tk2dSprite[] spritesCache;
        private Vector3 localScaleCache;
        private Transform transformCache;
        private float alphaCache;

        public ActorBase Actor
        {
            get { return actor; }
            // Replacing the actor destroys the previous one with DestroyEditor and drops its
            // caches; assigning null leaves no caches, which the other members check for.
            set
            {
                if (actor != null)
                {
                    actor.DestroyEditor();
                    animationsCache = null;
                    spritesCache = null;
                }
                actor = value;
                if (actor != null)
                {
                    animationsCache = actor.GetComponentsInChildren<Animation>();
                    spritesCache = actor.GetComponentsInChildren<tk2dSprite>();
                }
            }
        }

        /// <summary>
        /// Reads the first sprite's alpha as the value for the whole actor and writes the same
        /// alpha to every sprite; with no actor or sprites it reads 0 and ignores writes.
        /// </summary>
        public float Alpha
        {
            get
            {
                if (actor == null || spritesCache == null || spritesCache.Length == 0)
                {
                    return 0;
                }
                return spritesCache[0].color.a;
            }
            set
            {
                if (actor == null || spritesCache == null || spritesCache.Length == 0)
                {
                    return;
                }
                for (int i = 0; i < spritesCache.Length; i++)
                {
                    spritesCache[i].color = spritesCache[i].color.a(value);
                }
            }
        }
        
        /// <summary>
        /// Intervals in seconds between random changes; each new interval is drawn between the two
        /// values, so it falls between 0.1 and 0.25 s.
        /// </summary>
        private const float TimeLeftBeforeAlpha1 = 0.25f;
        private const float TimeLeftBeforeAlpha2 = 0.1f;
        /// <summary>
        /// Both countdowns start at the longer interval, 0.25 s.
        /// </summary>
        private float timeLeftBeforeScale = TimeLeftBeforeScale1;

        private const float TimeLeftBeforeScale1 = 0.25f;
        private const float TimeLeftBeforeScale2 = 0.1f;
        private float timeLeftBeforeAlpha = TimeLeftBeforeAlpha1;

        /// <summary>
        /// Bounds for the random scale multipliers, X between 0.9 and 1.1 and Y between 0.98 and
        /// 1.01, always applied to the cached base scale.
        /// </summary>
        private const float ScaleXFactor1 = 1.1f;
        private const float ScaleXFactor2 = 0.9f;
        private const float ScaleYFactor1 = 1.01f;
        private const float ScaleYFactor2 = 0.98f;

        /// <summary>
        /// Alpha changes by up to 20 percent either way around the cached base alpha.
        /// </summary>
        private const float AlphaVariance1 = 0.2f;
        private const float AlphaVariance2 = -0.2f;

        /// <summary>
        /// Disables every cached Animation so the hologram stays still apart from the flicker
        /// applied in UpdageHologramMoves.
        /// </summary>
        public void StopAnimations()
        {
            if (animationsCache == null)
            {
                return;
            }

            for (int i = 0; i < animationsCache.Length; i++)
            {
                animationsCache[i].enabled = false;
            }
        }

        /// <summary>
        /// Must run after Alpha is set, because it stores the current alpha as the base. For actors
        /// whose collider is wider than 1.1, the base scale shrinks by 1 over that width on both x
        /// and y: a width of 2 halves the scale and keeps its proportions.
        /// </summary>
        public void CacheTransform()
        {
            if (Actor == null)
            {
                return;
            }

            transformCache = Actor.transform;
            localScaleCache = transformCache.localScale;
            float scaleX = Actor.m_collider.Size.x;
            if (scaleX > ScaleXFactor1)
            {
                scaleX = 1.0f / scaleX;
                localScaleCache.x *= scaleX;
                localScaleCache.y *= scaleX;
            }
            alphaCache = Alpha;
        }

        /// <summary>
        /// Two independent countdowns driven by Time.deltaTime; hidden or missing actors are
        /// skipped, so inactive directions cost nothing.
        /// </summary>
        public void UpdageHologramMoves()
        {
            if (Actor == null || !Actor.gameObject.activeSelf)
            {
                return;
            }

            timeLeftBeforeScale -= Time.deltaTime;
            if (timeLeftBeforeScale <= 0)
            {
                // The scale is always rebuilt from localScaleCache, so repeated ticks never
                // compound.
                timeLeftBeforeScale = Mathf.Lerp(TimeLeftBeforeScale1, TimeLeftBeforeScale2, Random.value);
                var sc = localScaleCache;
                sc.x *= Mathf.Lerp(ScaleXFactor1, ScaleXFactor2, Random.value);
                sc.y *= Mathf.Lerp(ScaleYFactor1, ScaleYFactor2, Random.value);
                transformCache.localScale = sc;
            }
            timeLeftBeforeAlpha -= Time.deltaTime;
            if (timeLeftBeforeAlpha <= 0)
            {
                timeLeftBeforeAlpha = Mathf.Lerp(TimeLeftBeforeAlpha1, TimeLeftBeforeAlpha2, Random.value);
                float newAlpha = Mathf.Lerp(AlphaVariance1, AlphaVariance2, Random.value);
                // Example: base alpha 0.5 with a draw of 0.5 gives newAlpha 0 and alpha 0.5; the
                // extreme draws give 0.6 and 0.4.
                Alpha = alphaCache + newAlpha * alphaCache;
            }
        }
    }

    /// <summary>
    /// Per-direction inversion flags for the antennas, saved through the ToggleActivationSense
    /// properties.
    /// </summary>
    [HideInInspector, SerializeField]
    private Bool4 m_inverseDirection;
    [SerializeField, HideInInspector]
    private BtmBlockPalette.PaletteSlot m_activatorSlot = BtmBlockPalette.PaletteSlot.Ground;
    /// <summary>
    /// Derived from m_activatorSlot in the Activator setter; NONE switches matching to actor IDs.
    /// </summary>
    private eMaterial m_activatorMaterial;
    /// <summary>
    /// Set in Start from the editor layer palette; the neighbour queries and the physics standing
    /// check both depend on it.
    /// </summary>
    private BtmLayer.eBtmLayerType m_activatorLayer;
    /// <summary>
    /// Indexed 0 N, 1 S, 2 W, 3 E.
    /// </summary>
    protected ToggleSwitchAntenna[] m_antennas = new ToggleSwitchAntenna[4];

    /// <summary>
    /// One hologram holder per direction with the same indexing; the actors are created lazily in
    /// _updateActivatorVisuals.
    /// </summary>
    private ActorVisual[] m_activatorVisual = new ActorVisual[4] { new ActorVisual(), new ActorVisual(), new ActorVisual(), new ActorVisual() };

    private bool visibleOnScreen;

    #endregion

    #region actor proximity management

    /// <summary>
    /// Actor seen next to each direction on the last scan; it is evaluated and cleared on the
    /// following TacLateUpdate.
    /// </summary>
    protected ActorBase[] m_actorToCheckNextFrame = new ActorBase[4] { null, null, null, null };
    /// <summary>
    /// Per-direction push direction recorded in OnContact and read in OnContactEnd; it is zeroed
    /// whenever a direction is set through _setActivatedDirProxy.
    /// </summary>
    protected Vector2[] m_ToggleFactorHelpers = new Vector2[4];

    /// <summary>
    /// Opts this switch in to TacLateUpdate every frame.
    /// </summary>
    protected override bool needTacLateUpdate()
    {
        return true;
    }
    /// <summary>
    /// Evaluation runs before the new scan, so a direction reacts to the actor recorded on the
    /// previous pass, re-checked now for standing and for a match; an actor must still be valid one
    /// frame after it is seen. Toggle mode skips all of this.
    /// </summary>
    protected override void TacLateUpdate()
    {
        if (m_level != null && !ToggleActivation)
        {
            _updateActivationsLastFrame(false);
            _updateActivations();
            _updateHologramMoves();
        }
    }

    protected void _updateHologramMoves()
    {
        if (!visibleOnScreen)
        {
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            m_activatorVisual[i].UpdageHologramMoves();
        }
    }

    /// <summary>
    /// Called on unpause: a recorded actor that no longer occupies its neighbour cell on the
    /// activator layer is forgotten, so it cannot activate that direction on the next evaluation.
    /// </summary>
    private void _syncProximityActorAfterRewind()
    {
        for (int dir = 0; dir < 4; ++dir)
        {
            ActorBase actorIn = m_actorToCheckNextFrame[dir];
            if (actorIn != null)
            {
                int liID = GlobalLiID + ActorBase.Neighbour[dir, 1];
                int coID = GlobalCoID + ActorBase.Neighbour[dir, 0];
                ActorBase actorNow = m_level.GetActorAt(m_activatorLayer, liID, coID, null);
                if (actorIn != actorNow)
                {
                    m_actorToCheckNextFrame[dir] = null;
                }
            }
        }
    }

    /// <summary>
    /// For each direction the recorded actor is dropped if it is a physics-layer block that is not
    /// standing or is shaking, or a Psychobot not in a standing state. A remaining actor must match
    /// the activator by material, or by ID when the material is NONE. The direction turns off when
    /// no valid actor remains and on when one does. With _bStart true the records are kept.
    /// </summary>
    protected void _updateActivationsLastFrame(bool _bStart)
    {
        for (int dir = 0; dir < 4; ++dir)
        {
            ActorBase _actor = m_actorToCheckNextFrame[dir];
            if (_actor != null)
            {
                if (m_activatorLayer == BtmLayer.eBtmLayerType.BLT_Physics)
                {
                    // On the physics layer every recorded actor is treated as a block.
                    BtmBlockBase block = (BtmBlockBase)_actor;
                    if (!block.Standing || block.Shaking)
                    {
                        _actor = null;
                    }
                }
                else if (_actor.ID == PsychobotID)
                {
                    Psychobot p = (Psychobot)_actor;
                    if (!p.MoveHandler.IsStandingState())
                    {
                        _actor = null;
                    }
                }
            }
            if (_actor != null)
            {
                if (m_activatorMaterial == eMaterial.NONE)
                {
                    if (_actor.ID != (int)m_activatorSlot)
                    {
                        _actor = null;
                    }
                }
                else if (_actor.Material != m_activatorMaterial)
                {
                    _actor = null;
                }
            }
            if (_getActivatedDir(dir))
            {
                if (_actor == null)
                {
                    _setActivatedDirProxy(dir, false, false);
                }
            }
            else
            {
                if (_actor != null)
                {
                    _setActivatedDirProxy(dir, true, false);
                }
            }

            if (!_bStart)
            {
                m_actorToCheckNextFrame[dir] = null;
            }
        }
    }
    /// <summary>
    /// Records the actor on the activator layer in each neighbour cell, for activable directions
    /// only; other directions keep their previous record. Neighbour column 1 is the row offset and
    /// column 0 the column offset. A physics block that is not standing or is shaking is recorded
    /// as null.
    /// </summary>
    protected void _updateActivations()
    {
        for (int dir = 0; dir < 4; ++dir)
        {
            if (_getActivableDir(dir))
            {
                int liID = GlobalCellIDy + ActorBase.Neighbour[dir, 1];
                int coID = GlobalCellIDx + ActorBase.Neighbour[dir, 0];
                ActorBase _actor = m_level.GetActorAt(m_activatorLayer, liID, coID, null);
                if (_actor != null && m_activatorLayer == BtmLayer.eBtmLayerType.BLT_Physics)
                {
                    BtmBlockBase block = (BtmBlockBase)_actor;
                    if (!block.Standing || block.Shaking)
                    {
                        _actor = null;
                    }
                }
                m_actorToCheckNextFrame[dir] = _actor;
            }
        }
    }

    /// <summary>
    /// Looks up the layer the activator item lives on; proximity scans query only that layer.
    /// </summary>
    protected void _determineActivatorLayer()
    {
        m_activatorLayer = BtmMain.Instance.m_editorLayerPalette.GetLayerForActor(Activator);
    }

    #endregion

    /// <summary>
    /// Number of activable directions, 0 to 4.
    /// </summary>
    private int _getActivableCount()
    {
        int count = 0;
        for (int dir = 0; dir < 4; ++dir)
            if (m_activableDirs[dir])
                count++;
        return count;
    }

    
	#region editor callbacks

    /// <summary>
    /// Saving or placing a switch in the editor ensures at least one direction is activable.
    /// </summary>
    public override void OnEditorTweakSave()
    {
        base.OnEditorTweakSave();
        _checkActivableNotNone();
    }

    public override void OnEditiorInstanciated()
    {
        base.OnEditiorInstanciated();
        _checkActivableNotNone();
    }

    /// <summary>
    /// Falls back to north only when all four directions are off; going through Activable runs the
    /// per-direction callbacks.
    /// </summary>
    private void _checkActivableNotNone()
    {
        if (m_activableDirs.none)
        {
            Bool4 newActivable = new Bool4();
            newActivable.north = true;
            Activable = newActivable;
        }
    }

    /// <summary>
    /// Only switches with a single activable direction can be rotated in the editor.
    /// </summary>
    public override bool IsEditorOrientable()
    {
        return _getActivableCount() == 1;
    }

    /// <summary>
    /// Moves the single activable direction to the one given by the editor; an id outside 0..3
    /// leaves every direction off.
    /// </summary>
    public override void OnEditorOrientate(int _dirx, int _diry)
    {
        if (_getActivableCount() != 1)
            return;
        int activableId = ActorBase.DirIdFromDirxDiry(_dirx, _diry);
        Bool4 newActivable = new Bool4();
        if (activableId >= 0 && activableId < 4)
            newActivable[activableId] = true;
        Activable = newActivable;
    }

    #endregion

    /// <summary>
    /// Only the south (1) and east (3) antennas get their depth recomputed here.
    /// </summary>
    protected override void _recomputeDepthPositionning()
    {
        base._recomputeDepthPositionning();
        _repositionnateAntenna(1);
        _repositionnateAntenna(3);
    }
    /// <summary>
    /// Keeps the antenna's x and y and replaces only z: the depth of the neighbour cell in
    /// direction _id, computed with the same -0.6 offsets the holograms use, plus 0.2.
    /// </summary>
    protected void _repositionnateAntenna(int _id)
    {
        Vector3 p = m_antennas[_id].transform.position;

        Vector3 pivotPos = m_position;
        pivotPos.x += ActorBase.Neighbour[_id, 0] * 1.0f;
        pivotPos.y += ActorBase.Neighbour[_id, 1] * 1.0f;
        DepthSorter.ComputeDepth(0, ref pivotPos, -0.6f, -0.6f);
        p.z = pivotPos.z + 0.2f;
        m_antennas[_id].transform.position = p;
    }

    /// <summary>
    /// In toggle mode, flips the direction on the actor's side when that antenna can be moved by an
    /// impulse along (_dirx, _diry), then poses the antenna to the new state.
    /// </summary>
    public override void OnMoveContinue(ActorBase _actor, int _dirx, int _diry)
    {
        if (ToggleActivation)
        {
            int dirId = ActorBase.DirIdFromDirxDiry(_actor.GlobalCoID - GlobalCoID, _actor.GlobalLiID - GlobalLiID);
            if (m_antennas[dirId].CanBeMovedByImpulseInDir(_dirx, _diry))
            {
                _setActivatedDirProxy(dirId, !_getActivatedDir(dirId), false);
                m_antennas[dirId].Position(_getActivatedDir(dirId) ? ToggleSwitchAntenna.ePosition.On : ToggleSwitchAntenna.ePosition.Off);
            }
        }
    }

    /// <summary>
    /// Toggle mode, non-block actors only; the direction id uses the position offset plus the
    /// actor's movement. If the contact has a direction and the actor is on the side opposite it,
    /// only that contact direction is stored and the call ends. Otherwise, for an activable
    /// direction, the actor's move is stored and the antenna is shown half-pushed; the state itself
    /// changes only in OnContactEnd.
    /// </summary>
    public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        if (ToggleActivation)
        {
            if (_actorContact is BtmBlockBase)
            {
                return;
            }
            int actorDirId = ActorBase.DirIdFromDirxDiry(_actorContact.GlobalCoID - GlobalCoID, _actorContact.GlobalLiID - GlobalLiID, _actorContact.MoveDx, _actorContact.MoveDy);

            if ((_dirx != 0 || _diry != 0) && actorDirId == ActorBase.OppositeDirId(ActorBase.DirIdFromDirxDiry(_dirx, _diry)))
            {
                m_ToggleFactorHelpers[actorDirId].x = _dirx;
                m_ToggleFactorHelpers[actorDirId].y = _diry;
                return;
            }
            if (_getActivableDir(actorDirId))
            {
                m_ToggleFactorHelpers[actorDirId].x = _actorContact.MoveDx;
                m_ToggleFactorHelpers[actorDirId].y = _actorContact.MoveDy;
                if (_getActivatedDir(actorDirId))
                {
                    // Example: ActivationDirX 1 and a recorded dx of -1 give -1, below 0, so an
                    // activated antenna moves to Middle when pushed against its activation
                    // direction.
                    if (m_antennas[actorDirId].ActivationDirX * m_ToggleFactorHelpers[actorDirId].x < 0
                        || m_antennas[actorDirId].ActivationDirY * m_ToggleFactorHelpers[actorDirId].y < 0)
                    {
                        m_antennas[actorDirId].Position(ToggleSwitchAntenna.ePosition.Middle);
                    }
                }
                else
                {
                    // An inactive antenna moves to Middle only when pushed along its activation
                    // direction.
                    if (m_antennas[actorDirId].ActivationDirX * m_ToggleFactorHelpers[actorDirId].x > 0
                        || m_antennas[actorDirId].ActivationDirY * m_ToggleFactorHelpers[actorDirId].y > 0)
                    {
                        m_antennas[actorDirId].Position(ToggleSwitchAntenna.ePosition.Middle);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Commits a toggle when the actor leaves. Only if the actor still moves the way recorded in
    /// OnContact (a positive product on either axis) does the direction turn on when that move
    /// follows the antenna's activation direction, or off otherwise. Example: recorded x 1, leaving
    /// with dx 1 and ActivationDirX 1 turns it on.
    /// </summary>
    public override void OnContactEnd(ActorBase _actorContact)
    {
        if (ToggleActivation)
        {
            if (_actorContact is BtmBlockBase)
            {
                return;
            }
            int actorDirId = ActorBase.DirIdFromDirxDiry(_actorContact.GlobalCoID - GlobalCoID, _actorContact.GlobalLiID - GlobalLiID, _actorContact.MoveDx, _actorContact.MoveDy);
            if (_getActivableDir(actorDirId))
            {
                float actorMoveDx = _actorContact.MoveDx;
                float actorMoveDy = _actorContact.MoveDy;
                if (actorMoveDx * m_ToggleFactorHelpers[actorDirId].x > 0 || actorMoveDy * m_ToggleFactorHelpers[actorDirId].y > 0)
                {
                    if (m_antennas[actorDirId].ActivationDirX * actorMoveDx > 0 || m_antennas[actorDirId].ActivationDirY * actorMoveDy > 0)
                    {
                        _setActivatedDirProxy(actorDirId, true, false);
                    }
                    else
                    {
                        _setActivatedDirProxy(actorDirId, false, false);
                    }
                }
                // The antenna is re-posed in every case, which undoes a Middle pose when nothing
                // changed.
                m_antennas[actorDirId].Position(_getActivatedDir(actorDirId) ? ToggleSwitchAntenna.ePosition.On : ToggleSwitchAntenna.ePosition.Off);
            }
        }
    }

    /// <summary>
    /// Every state change in this class goes through here, so the stored contact move is cleared
    /// before the direction is set.
    /// </summary>
    protected void _setActivatedDirProxy(int _dirId, bool _bActivate, bool _bForce)
    {
        m_ToggleFactorHelpers[_dirId].x = 0;
        m_ToggleFactorHelpers[_dirId].y = 0;
        _setActivatedDir(_dirId, _bActivate, _bForce);
    }

    /// <summary>
    /// Refills the array and shows antennas only in toggle mode and only for activable directions,
    /// so all of them are hidden in proximity mode.
    /// </summary>
    protected override void _onToggleActivationChanged()
    {
        m_antennas[0] = AntennaN;
        m_antennas[1] = AntennaS;
        m_antennas[3] = AntennaE;
        m_antennas[2] = AntennaW;
        for (int i = 0; i < 4; i++)
        {
            m_antennas[i].Show(ToggleActivation && _getActivableDir(i));
        }
    }

    /// <summary>
    /// A state change refreshes the holograms, since an activated direction hides its own, and
    /// re-poses just that antenna.
    /// </summary>
    protected override void _onActivatedDirChanged(int _dir)
    {
        _updateActivatorVisuals();
        _updateAntennaPositions(_dir);
    }

    /// <summary>
    /// Inverts the antenna for the given direction, then re-poses it so the new sense applies to
    /// the current state.
    /// </summary>
    protected void _onActivationSenseChanged(int _dir)
    {
        switch (_dir)
        {
            case 0:
                {
                    AntennaN.InvertSense(ToggleActivationSenseN);
                    break;
                }
            case 1:
                {
                    AntennaS.InvertSense(ToggleActivationSenseS);
                    break;
                }
            case 2:
                {
                    AntennaW.InvertSense(ToggleActivationSenseW);
                    break;
                }

            case 3:
                {
                    AntennaE.InvertSense(ToggleActivationSenseE);
                    break;
                }
        }
        m_antennas[_dir].Position(_getActivatedDir(_dir) ? ToggleSwitchAntenna.ePosition.On : ToggleSwitchAntenna.ePosition.Off);
    }

    /// <summary>
    /// Picks the antenna by direction index (2 is west, 3 is east), shows or hides it only in
    /// toggle mode, and refreshes the holograms for the new set of directions.
    /// </summary>
    protected override void _onActivableDirChanged(int _dir)
    {
        ToggleSwitchAntenna antenna = null;
        switch (_dir)
        {
            case 0:
                {
                    antenna = AntennaN;
                    break;
                }
            case 1:
                {
                    antenna = AntennaS;
                    break;
                }
            case 3:
                {
                    antenna = AntennaE;
                    break;
                }
            case 2:
                {
                    antenna = AntennaW;
                    break;
                }
        }
        if (ToggleActivation)
        {
            antenna.Show(_getActivableDir(_dir));
        }

        _updateActivatorVisuals();
    }

    #region pause

    /// <summary>
    /// Resyncs the proximity records once the game resumes.
    /// </summary>
    public override void Unpause()
    {
        base.Unpause();
        _syncProximityActorAfterRewind();
    }

    #endregion

    #region hologram visuals activator

    /// <summary>
    /// Nothing is rebuilt before the switch belongs to a level; Start calls _updateActivatorVisuals
    /// at that point.
    /// </summary>
    protected void _onActivatorChanged()
    {
        if (m_level == null)
        {
            return;
        }

        _updateActivatorVisuals();
    }

    /// <summary>
    /// Keeps one hologram of the activator per direction. A hologram of another item is destroyed
    /// and replaced. A new one is built from a dummy actor, parented to the switch, placed one unit
    /// into the neighbour cell with depth offsets of -0.6 and scaled by the gameplay table's
    /// hologram scale. It is then frozen and made translucent before its base scale and alpha are
    /// cached, because CacheTransform reads the alpha set just before it.
    /// </summary>
    protected void _updateActivatorVisuals()
    {
        if (m_level == null)
        {
            return;
        }

        int activableID = (int)Activator;

        ActorBase actor;
        float scaleFactor = BtmMain.Instance.GameplayTable.BlockHologramScale;
        Vector3 baseScale = new Vector3(scaleFactor, scaleFactor, 1);
        float posOffset = 1.0f;
        float posDepthOffset = -0.6f;
		Vector3 pos = new Vector3(0,0,0);
        for (int dirid = 0; dirid < 4; dirid++)
        {
            if (m_activatorVisual[dirid].Actor != null && m_activatorVisual[dirid].Actor.ID != activableID)
            {
                m_activatorVisual[dirid].Actor = null;
            }
            if (m_activatorVisual[dirid].Actor == null)
            {
                actor = BtmFactory.CreateDummyActor(activableID);
                m_activatorVisual[dirid].Actor = actor;
                actor.transform.parent = transform;
                actor.gameObject.name = "fuuu switch";

                // place the proximity hovering actor accordingly to it's place
                pos.x = ActorBase.Neighbour[dirid, 0] * posOffset + x;
                pos.y = ActorBase.Neighbour[dirid, 1] * posOffset + y;
                DepthSorter.ComputeDepth(0, ref pos, posDepthOffset, posDepthOffset);
                actor.transform.position = pos;
                actor.transform.localScale = baseScale;
				actor.VisualBase.transform.localPosition = Vector3.zero;

                // Disabling the component stops Unity from calling its update methods, so the
                // dummy only serves as a visual.
                actor.enabled = false;
                m_activatorVisual[dirid].StopAnimations();
                m_activatorVisual[dirid].Alpha = BtmGameplayTable.Current.BlockHologramAlpha;
                m_activatorVisual[dirid].CacheTransform();
            }
            // Active only in proximity mode, for activable directions that are not yet activated,
            // so holograms mark the cells where the activator is still needed.
            m_activatorVisual[dirid].Actor.gameObject.SetActive(!ToggleActivation && _getActivableDir(dirid) && !_getActivatedDir(dirid));
        }
    }
    #endregion
}
