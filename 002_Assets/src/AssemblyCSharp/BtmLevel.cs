/*
 * Runs one level as a 100 by 100 grid of screens, each a block of cells. A global cell maps to a
 * screen and a local cell through FullScreenW and FullScreenH. The level owns its block, portal,
 * tick, slime ground stick and switch link feedback managers plus an editor, and splits per-frame
 * work between Update and LateUpdate. LateUpdate flushes deferred activation, integrity checks,
 * destroys and input focus release. Load fills fields and screens from Factory.Data.Level, Save
 * writes them back, and OnLevelLoaded runs after loading. Registries of switches, spawns, exits,
 * memory blocks, the key block and listeners feed the publish-time integrity check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Implements IDisposable through Dispose, which tears down content, managers and editor.
/// Implements Subject&lt;BtmBlockSwitch&gt; through the m_switchObservers list.
/// </summary>
public class BtmLevel : IDisposable, Subject<BtmBlockSwitch>
{
    /// <summary>
    /// Each entry is a (width, height) pair in cells, indexed by casting a LevelScreenSize to int.
    /// The screenSize getter reads a width of 9 as Small and 15 as Large.
    /// </summary>
    public static readonly Vector2[] screenSizes = new Vector2[] {
        new Vector2(9,5),
        new Vector2(11,7),
        new Vector2(15,9)
    };

    /// <summary>
    /// The default playable size is 17 by 11 until CreateDefaultScreen or Load overwrites it.
    /// Because 17 matches no entry of screenSizes, screenSize reports Medium for it.
    /// </summary>
    public const int DefaultScreenBlockWidth = 17;
    public const int DefaultScreenBlockHeight = 11;
    public const float CellSize = 1f;
    public static bool KeepRatio = true;
    public static int ResizeMask = 0;
    /// <summary>
    /// Used by _updateDependingState. At 0.5 per second the fade factor goes from 1 to 0 in two
    /// seconds of scaled time.
    /// </summary>
    private const float AttenuationSpeed = 0.5f;
    /// <summary>
    /// Save always writes this constant. Load instead stores the file's own value in VersionNumber.
    /// </summary>
    private const int LevelVersionNumber = 1;
    /// <summary>
    /// Static delegates invoked by Update and LateUpdate for whichever level instance is running.
    /// Dispose clears them through clearTacUpdateCallback.
    /// </summary>
    public static TacUpdate tacUpdate;
    public static TacUpdate tacLateUpdate;

    /// <summary>
    /// True only while Load runs.
    /// </summary>
    protected bool m_bLoading;
    protected BtmCamera m_mainCamera;
    protected GameObject m_root;
    protected Transform m_transformRoot;
    protected BtmEditor m_editor;
    protected BtmWorldGrid m_worldGrid;
    /// <summary>
    /// Created as 100 by 100, and many loops below hard-code 100 for its line and column counts.
    /// </summary>
    protected BtmGrid<BtmLevelScreen> m_screenGrid;
    protected BtmLevelScreen m_currentScreen;
    protected BtmMain m_main;
    /// <summary>
    /// Scratch cell reused by ExitEditModeDeferred and DebugRepositionnateOnFirstEmptyBlock. Its
    /// value does not persist meaningfully between calls.
    /// </summary>
    protected BtmCellID m_helperCellID;
    protected BtmBlockManager m_blockManager;
    protected BtmPortalManager m_portalManager;
    protected BtmTickManager m_tickManager;
    protected BtmSlimeGroundStickManager m_slimeGroundStickManager;
    protected SwitchLinkFeedbackManager m_switchLinkFeedbackManager;
    /// <summary>
    /// Width of the void margin on each side of the playable area. FullScreenW adds it twice.
    /// </summary>
    protected int m_screenVoidWidth;
    protected int m_screenVoidHeight;
    /// <summary>
    /// Dimensions written by Save. A value of zero or less means unset, and the getters then fall
    /// back to the live value.
    /// </summary>
    protected int m_screenWforSave;
    protected int m_screenHforSave;
    protected bool m_ignoreEmptyScreens;
    protected int m_screenVoidWidthForSave;
    protected int m_screenVoidHeightForSave;
    /// <summary>
    /// Screen IDs of the screens that produced the current extreme bounds. They are written by
    /// _recomputeBounds.
    /// </summary>
    protected BtmCellID m_boundMinID;
    protected BtmCellID m_boundMaxID;
    protected LevelMode m_mode;
    protected LevelType m_type;
    protected BtmBlockPalette m_actorPalette;
    /// <summary>
    /// The single actor that currently receives input focus updates, or null.
    /// </summary>
    protected ActorBase m_actorInputFocus;
    /// <summary>
    /// Set by ReleaseInputFocus with the end-of-frame option. It is consumed at the very end of
    /// LateUpdate.
    /// </summary>
    protected bool m_bReleaseInputFocus;
    protected int m_subSkinID;
    private int m_customBackgroundMusicID;
    private LevelState m_levelState;
    /// <summary>
    /// At most one key block is kept. AddKeyBlock destroys any previous one.
    /// </summary>
    private BtmBlockKey m_keyBlock;
    public int slimeKillCount;
    public int rewindUseCount;
    private int m_moveCount;
    /// <summary>
    /// Request flag from ActivateThisFrame. LateUpdate consumes it.
    /// </summary>
    private bool m_activateThisFrame;
    /// <summary>
    /// Set by _onEnterState or CanEnterPlayMode. It makes the next LateUpdate run the validation.
    /// </summary>
    private bool m_bCheckIntegrityThisFrame;
    protected int m_screenW = DefaultScreenBlockWidth;
    protected int m_screenH = DefaultScreenBlockHeight;
    /// <summary>
    /// A value of -1 means no screen was recorded. GetScreenAtLocalIDSafe then returns null, and
    /// ChangeScreen ignores null.
    /// </summary>
    protected int m_lastEditedScreenLiID = -1;
    protected int m_lastEditedScreenCoID = -1;
    /// <summary>
    /// Starts true so the first BoundMin or BoundMax read computes the bounds. _recomputeBounds
    /// resets it to false.
    /// </summary>
    protected bool m_bBoundsDirty = true;
    protected Vector2 m_boundMin = Vector2.zero;
    protected Vector2 m_boundMax = Vector2.zero;
    /// <summary>
    /// Kept paired with m_groundSkinID by the GroundSkin setter.
    /// </summary>
    protected BtmBlockPalette.PaletteSlot m_groundSkin = BtmBlockPalette.PaletteSlot.VoidWater;
    protected int m_groundSkinID = BtmBlockPalette.VoidWaterID;
    /// <summary>
    /// Move target for MoveParDone. At the default of -1, MoveCount &lt;= MovePar never holds once
    /// any move is counted.
    /// </summary>
    private int m_movePar = -1;
    /// <summary>
    /// InventoryMaxSize reports 6 in play and 10 while editing. Save stores only the in-game value.
    /// </summary>
    private int m_inventoryMaxSize = 6;
    private int m_inventoryEditorSize = 10;
    /// <summary>
    /// Fade factor that drops while the level is Finished. Every state entry resets it to 1.
    /// </summary>
    private float m_soundAttenuationFactor = 1f;
    /// <summary>
    /// Blockers declared through DeclareInputBlocker. While any remain, input focus cannot be
    /// granted. The second list is scratch used to remove finished blockers after the scan.
    /// </summary>
    private List<IInputBlocker> m_inputBlockers = new List<IInputBlocker>(10);
    private List<IInputBlocker> m_inputBlockersDone = new List<IInputBlocker>(10);
    /// <summary>
    /// Four parallel lists that always grow and clear together. The same index in each describes
    /// one grid-alignment event of the current frame.
    /// </summary>
    protected List<ActorBase> m_actorGridAlignedThisFrame = new List<ActorBase>(100);
    protected List<int> m_actorGridAlignedThisFrameDx = new List<int>(100);
    protected List<int> m_actorGridAlignedThisFrameDy = new List<int>(100);
    protected List<BtmBlockBase.eBlockState> m_actorGridAlignedThisFrameState = new List<BtmBlockBase.eBlockState>(100);
    /// <summary>
    /// One slot per memory block type, indexed by the block's MemoryType cast to int, so types must
    /// map to 0, 1 or 2.
    /// </summary>
    protected BtmBlockMemory[] m_memoryBlocks = new BtmBlockMemory[3];
    /// <summary>
    /// Actors queued by GppDefferedDestroyAdd. They are destroyed in LateUpdate, never in the
    /// middle of a frame's logic.
    /// </summary>
    protected List<ActorBase> m_toDestroy = new List<ActorBase>(20);
    protected List<IPsychobotShockListerner> m_psychobotShockOberser = new List<IPsychobotShockListerner>(10);
    protected List<Observer<BtmBlockSwitch>> m_switchObservers = new List<Observer<BtmBlockSwitch>>(10);
    protected List<BtmBlockSwitch> m_switches = new List<BtmBlockSwitch>(10);
    protected List<PlayerSpawn> m_playerSpawns = new List<PlayerSpawn>(10);
    private List<IPlayerGridAlignedListerner> m_playerGridAlignedListeners = new List<IPlayerGridAlignedListerner>(10);
    private List<BtmBlockTrigger> m_pipeShakeListeners = new List<BtmBlockTrigger>(10);
    private List<ActorBase> m_exits = new List<ActorBase>(10);

    /// <summary>
    /// Resets the static callbacks so delegates registered while this level ran are not left on the
    /// class-wide fields.
    /// </summary>
    private void clearTacUpdateCallback()
    {
        tacUpdate = null;
        tacLateUpdate = null;
    }

    /// <summary>
    /// Example: the entry at index 2 gives _x = 15 and _y = 9. The float components are truncated
    /// to int.
    /// </summary>
    public static void getScreenSize(LevelScreenSize _size, out int _x, out int _y)
    {
        Vector2 size = screenSizes[(int)_size];
        _x = (int)size.x;
        _y = (int)size.y;
    }
    /// <summary>
    /// The getter looks only at ScreenWforSave: 9 gives Small, 15 gives Large, and any other width
    /// gives Medium. The setter changes only the save dimensions, not the live m_screenW and
    /// m_screenH. The new size therefore reaches the playable area only through Save and a later
    /// Load.
    /// </summary>
    public LevelScreenSize screenSize
    {
        get
        {
            switch(ScreenWforSave)
            {
                case 9: return LevelScreenSize.Small;
                case 15: return LevelScreenSize.Large;
                default: return LevelScreenSize.Medium;
            }
        }
        set
        {
            Vector2 size = screenSizes[(int)value];
            ScreenWforSave = (int)size.x;
            ScreenHforSave = (int)size.y;
        }
    }
    public LevelContext Context { get; set; }

    TextAsset _packageFile;
    /// <summary>
    /// Assigning a non-null asset sets id from the asset name and clears communityFile, so at most
    /// one source is set. Assigning null changes neither id nor the other source.
    /// </summary>
    public TextAsset packageFile
    {
        get
        {
            return _packageFile;
        }
        set
        {
            _packageFile = value;
            if(_packageFile != null)
            {
                id = packageFile.name;
                _communityFile = null;
            }
        }
    }

    FileInfo _communityFile;
    /// <summary>
    /// Mirror of packageFile. A non-null file sets id from its name without extension and clears
    /// the package asset.
    /// </summary>
    public FileInfo communityFile
    {
        get
        {
            return _communityFile;
        }
        set
        {
            _communityFile = value;
            if(_communityFile != null)
            {
                id = _communityFile.nameWithoutExtension();
                _packageFile = null;
            }
        }
    }

    /// <summary>
    /// Set only by the packageFile and communityFile setters.
    /// </summary>
    public string id { get; private set; }
    public ulong workshopId;
    public string title;
    public string description;

    public LevelGoal goal;

    public override string ToString()
    {
        return "{0} ({1})".format(id, title);
    }

    /// <summary>
    /// Managers receive this before m_mode and the skin are set, so their constructors must not
    /// rely on those. The editor is not created here; CreateEditor or Load creates it.
    /// </summary>
    public BtmLevel(BtmMain _main, BtmCamera _mainCamera, GameObject _root, LevelMode _startMode, LevelType _type, BtmBlockPalette.PaletteSlot _skin = BtmBlockPalette.PaletteSlot.VoidMecanic, int _subSkin = 0)
    {
        m_actorPalette = BtmFactory.GetPalette();
        m_main = _main;
        m_mainCamera = _mainCamera;
        m_root = _root;
        m_transformRoot = _root.transform;
        m_type = _type;
        m_screenGrid = new BtmGrid<BtmLevelScreen>(100, 100);
        m_blockManager = new BtmBlockManager(this);
        m_portalManager = new BtmPortalManager(this);
        m_tickManager = new BtmTickManager(this);
        m_slimeGroundStickManager = new BtmSlimeGroundStickManager(this);
        m_switchLinkFeedbackManager = new SwitchLinkFeedbackManager(this);
        m_worldGrid = new BtmWorldGrid();
        m_mode = _startMode;
        GroundSkin = _skin;
        SubSkinID = _subSkin;

        // Forced because m_levelState already defaults to Unactive. Without the flag GoToState
        // would skip _onEnterState and its audio attenuation reset.
        GoToState(LevelState.Unactive , true);

        BtmGameplayTable.Current.m_defaultBackgroundPalette.ApplyPlayGroundBackgroundColors(GroundSkin, SubSkinID, true);
    }

    public int CustomBackgroundMusicID { get { return m_customBackgroundMusicID; } set { m_customBackgroundMusicID = value; } }
    /// <summary>
    /// Setting the slot also stores its integer value, which SkinID returns.
    /// </summary>
    public BtmBlockPalette.PaletteSlot GroundSkin
    {
        get { return m_groundSkin; }
        set { m_groundSkin = value; m_groundSkinID = (int)m_groundSkin; } 
    }

    public int SkinID { get { return m_groundSkinID; } }
    public int SubSkinID { get { return m_subSkinID; } set { m_subSkinID = value; } }

    public bool Loading { get { return m_bLoading; } }

    public BtmBlockPalette ActorPalette { get { return m_actorPalette; } set { m_actorPalette = value; } }

    public LevelType Type { get { return m_type; } set { m_type = value; } }

    public BtmLevelScreen CurrentScreen { get { return m_currentScreen; } }

    public Transform Root { get { return m_transformRoot; } }

    public BtmBlockManager BlockManager { get { return m_blockManager; } }
    public BtmPortalManager PortalManager { get { return m_portalManager; } }
    public BtmTickManager TickManager {  get { return m_tickManager; } }
    public BtmSlimeGroundStickManager SlimeGroundManager {  get { return m_slimeGroundStickManager; } }
    public SwitchLinkFeedbackManager SwitchFeedbackLinkManager {  get { return m_switchLinkFeedbackManager; } }

    public Psychobot Player { get { return m_main.MainPlayer; } }

    public BtmMain Main { get { return m_main; } }
    public BtmEditor editor { get { return m_editor; } }

    public int PlayableScreenW { get { return m_screenW; } }
    public int PlayableScreenH { get { return m_screenH; } }
    /// <summary>
    /// Playable width plus the void margin on both sides. Example: 17 playable cells with a void of
    /// 2 give 21, so global column 45 is local column 45 % 21 = 3.
    /// </summary>
    public int FullScreenW { get { return m_screenW + (2 * ScreenVoidWidth); } }
    public int FullScreenH { get { return m_screenH + (2 * ScreenVoidHeight); } }
    /// <summary>
    /// Lazily defaulted. The first read with a value of zero or less copies PlayableScreenW and
    /// keeps it, so a later change to m_screenW does not update it.
    /// </summary>
    public int ScreenWforSave
    {
        get
        {
            if (m_screenWforSave <= 0)
                m_screenWforSave = PlayableScreenW;

            return m_screenWforSave;
        }
        set { m_screenWforSave = value; }
    }
    public int ScreenHforSave 
    { 
        get
        {
            if (m_screenHforSave <= 0)
                m_screenHforSave = PlayableScreenH;

            return m_screenHforSave;
        }
        set { m_screenHforSave = value; }
    }
    public int VersionNumber { get; set; }

    public int MovePar
    {
        get
        {
            return m_movePar;
        }
        set
        {
            m_movePar = value;
        }
    }

    /// <summary>
    /// The getter returns the editor size while editing, but the setter always writes the in-game
    /// size. A value set while editing is therefore not what this getter reports until edit mode
    /// ends.
    /// </summary>
    public int InventoryMaxSize
    {
        get
        {
            return IsInEditMode() ? m_inventoryEditorSize : m_inventoryMaxSize;
        }
        set { m_inventoryMaxSize = value; }
    }

    public int InventoryMaxSizeInGame
    {
        get
        {
            return m_inventoryMaxSize;
        }
        set
        {
            m_inventoryMaxSize = value;
        }
    }

    public bool IgnoreEmptyScreens { get { return m_ignoreEmptyScreens; } set { m_ignoreEmptyScreens = value; } }
    /// <summary>
    /// The setter clamps negatives to 0. The getter treats 0 as unset and returns the live void
    /// width instead, so a stored save width of 0 reads back as the live width whenever that width
    /// is positive.
    /// </summary>
    public int ScreenVoidWidthForSave
    {
        get
        {
            if (m_screenVoidWidthForSave <= 0)
                m_screenVoidWidthForSave = m_screenVoidWidth;
            return m_screenVoidWidthForSave;
        }
        set { m_screenVoidWidthForSave = Mathf.Max(value, 0); }
    }
    public int ScreenVoidHeightForSave
    {
        get
        {
            if (m_screenVoidHeightForSave <= 0)
                m_screenVoidHeightForSave = m_screenVoidHeight;
            return m_screenVoidHeightForSave;
        }
        set { m_screenVoidHeightForSave = Mathf.Max(value, 0); }
    }

    /// <summary>
    /// Clamps to zero and also overwrites the save value. Setting the live void, as Load does,
    /// discards any previously set save void.
    /// </summary>
    public int ScreenVoidWidth { get { return m_screenVoidWidth; } set { m_screenVoidWidth = Mathf.Max(value, 0); ScreenVoidWidthForSave = m_screenVoidWidth; } }
    public int ScreenVoidHeight { get { return m_screenVoidHeight; } set { m_screenVoidHeight = Mathf.Max(value, 0); ScreenVoidHeightForSave = m_screenVoidHeight; } }

    /// <summary>
    /// Forces a full scan on every read and skips editor-empty screens other than the current one.
    /// The results go into the same fields BoundMin and BoundMax return. A later BoundMin read that
    /// finds the bounds clean therefore returns this excluding pass.
    /// </summary>
    public BtmCellID BoundMinID { get { _recomputeBounds(true, true); return m_boundMinID; } }
    public BtmCellID BoundMaxID { get { _recomputeBounds(true, true); return m_boundMaxID; } }

    /// <summary>
    /// Recomputes only when the bounds are dirty, and then includes empty screens. Otherwise it
    /// returns whatever the last recompute left.
    /// </summary>
    public Vector2 BoundMin
    {
        get { _recomputeBounds(false); return m_boundMin; }
    }

    public Vector2 BoundMax
    {
        get { _recomputeBounds(false); return m_boundMax; }
    }

    public LevelMode Mode { get { return m_mode; } }

    /// <summary>
    /// Sets the playable size, creates screen (0,0), makes it current and centers the camera. It
    /// then marks the screen as not editor-empty and builds its background and void.
    /// </summary>
    public void CreateDefaultScreen(int _width, int _height)
    {
        m_screenW = _width;
        m_screenH = _height;

        BtmLevelScreen screen = _createScreenAt(0, 0);

        ChangeScreen(screen, true);
        _centerCamera();

        screen.EditorEmpty = false;
        screen.CreateBackgroundIfUnexisting(true);
        screen.CreateVoid();
    }

    /// <summary>
    /// The editor starts active only when the level was created in Edit mode.
    /// </summary>
    public void CreateEditor()
    {
        m_editor = new BtmEditor(this, m_mode == LevelMode.Edit);
    }

    /// <summary>
    /// Treats a time scale of exactly zero as paused.
    /// </summary>
    private bool isPaused { get { return Time.timeScale == 0f; } }

    /// <summary>
    /// The Finished fade runs before the pause check, but it uses Time.deltaTime, which is zero at
    /// a zero time scale, so it holds still while paused. Ticks come before input so tick logic
    /// runs first. Finished blockers are pruned before the focus update, so a blocker that ends
    /// this frame no longer denies focus.
    /// </summary>
    public void Update()
    {
        _updateDependingState();
        if (isPaused)
            return;

        m_tickManager.Update();

        _updateAllowInputFocus();
        _updateInputFocus();
        BtmRewind.instance.TacUpdate();
        if(tacUpdate != null)
            tacUpdate();
    }

    /// <summary>
    /// Order matters here. The integrity check and activation requested during the frame happen
    /// before the editor and managers run. The grid-aligned lists are cleared only after the
    /// managers have read them. Destroys and the deferred focus release come last, so actors queued
    /// for destruction stay valid for the whole frame. While paused only the destroy queue is
    /// flushed, and grid-aligned entries stay until the next unpaused LateUpdate.
    /// </summary>
    public void LateUpdate()
    {
        if(State == LevelState.Active)
        {
            if(tacLateUpdate != null)
                tacLateUpdate();
            BtmRewind.instance.TacLateUpdate();
        }

        if (m_bCheckIntegrityThisFrame)
        {
            m_bCheckIntegrityThisFrame = false;
            CheckIntegrity();
        }

        if (m_activateThisFrame)
        {
            m_activateThisFrame = false;
            if (!Activated)
                GoToState(BtmLevel.LevelState.Active,false);

        }

        if (isPaused)
        {
            _destroyDeffered();
            return;
        }

        _checkInput();
        m_editor.Update();
        m_blockManager.LateUpdateManaged();
        m_portalManager.LateUpdateManaged();
        m_switchLinkFeedbackManager.LateUpdateManaged();
        _clearActorGridAlignedThisFrameDeferred();
        
        _destroyDeffered();
        _releaseInputFocusDeffered();
    }

    public LevelState State
    {
        get { return m_levelState; }
    }

    /// <summary>
    /// The new state is stored before the leave and enter handlers run, so State already returns
    /// the new value inside them. Without the force flag, re-entering the current state does
    /// nothing.
    /// </summary>
    public void GoToState(LevelState _state, bool _bForce = false)
    {
        if (_bForce || m_levelState != _state)
        {
            LevelState old = m_levelState;
            m_levelState = _state;
            _onLeaveState(old);
            _onEnterState(_state);
        }
    }

    /// <summary>
    /// Every entry resets attenuation to full. Entering Finished stops the ambient track. Entering
    /// Active in Play mode during publish validation schedules CheckIntegrity for the next
    /// LateUpdate. If other screens are to be deactivated, entering Active also leaves only the
    /// current screen active.
    /// </summary>
    protected void _onEnterState(LevelState _state)
    {
        m_soundAttenuationFactor = 1.0f;
        Manager.audio.LevelAttenuationFactor = 1.0f;

        switch (_state)
        {
            case LevelState.Finished:
                Manager.audio.MusicPlayer.StopAmbiantTrack();
                break;

            case LevelState.Active:
                if (Mode == LevelMode.Play &&
                    Context == LevelContext.EditorValidateForPublishing)
                {
                    m_bCheckIntegrityThisFrame = true;
                }
                if (m_currentScreen != null && deactivateOtherScreen)
                    debugToggleScreenActivation(m_currentScreen);
                break;
        }
    }

    protected void _onLeaveState(LevelState _state)
    {
    }

    /// <summary>
    /// Only active in Finished. Example: at 60 frames per second the factor drops by about 0.0083
    /// per frame and reaches 0 after 2 seconds. It is passed through MathfExt.Smooth before
    /// reaching the audio manager.
    /// </summary>
    void _updateDependingState()
    {
        if (m_levelState == LevelState.Finished)
        {
            m_soundAttenuationFactor = Mathf.Clamp(m_soundAttenuationFactor - Time.deltaTime * AttenuationSpeed, 0.0f, 1.0f);
            Manager.audio.LevelAttenuationFactor = MathfExt.Smooth(m_soundAttenuationFactor);
        }
    }

    public bool IsInsideVisibleScreen(float x, float y)
    {
        return Manager.feedback.IsInsideVisibleScreen(x, y);
    }

    public bool IsAnyActorRequiringInputFocus()
    {
        return m_actorInputFocus != null;
    }

    public bool IsInputFocus(ActorBase _actor)
    {
        if (m_actorInputFocus == _actor)
            return true;

        return false;
    }

    /// <summary>
    /// True when nobody holds focus or the asking actor already holds it.
    /// </summary>
    public bool InputFocusAllowed(ActorBase _actor)
    {
        if (m_actorInputFocus == _actor ||
            m_actorInputFocus == null)
            return true;

        return false;
    }

    /// <summary>
    /// Goes through _setInputFocus. While any input blocker is declared, the request is denied and
    /// the current holder loses focus as well.
    /// </summary>
    public void AskInputFocus(ActorBase _actor)
    {
        _setInputFocus(_actor);
    }

    /// <summary>
    /// Ignored unless _actor holds focus. With _bEndOfFrame the release waits for the end of
    /// LateUpdate and then clears whichever actor holds focus at that point.
    /// </summary>
    public void ReleaseInputFocus(ActorBase _actor, bool _bEndOfFrame)
    {
        if (m_actorInputFocus == _actor)
        {
            if (_bEndOfFrame)
                m_bReleaseInputFocus = true;
            else
                _setInputFocus(null);
        }
    }

    protected bool AllowInputFocus
    {
        get
        {
            return m_inputBlockers.Count == 0;
        }
    }

    /// <summary>
    /// Two passes: the first collects blockers that stopped blocking, and the second removes them.
    /// This keeps m_inputBlockers from being modified while it is being indexed.
    /// </summary>
    void _updateAllowInputFocus()
    {
        for (int i = 0; i < m_inputBlockers.Count; ++i)
        {
            IInputBlocker inputBlocker = m_inputBlockers[i];

            if (inputBlocker.IsBlockingInput() == false)
                m_inputBlockersDone.Add(inputBlocker);
        }

        for (int i=0; i< m_inputBlockersDone.Count; ++i)
        {
            IInputBlocker done = m_inputBlockersDone[i];
            m_inputBlockers.Remove(done);
        }

        m_inputBlockersDone.Clear();
    }

    public bool IsBlockingInput(IInputBlocker _inputBlocker)
    {
        return m_inputBlockers.Contains(_inputBlocker);
    }

    /// <summary>
    /// A blocker already in the list is not added twice.
    /// </summary>
    public void DeclareInputBlocker(IInputBlocker _inputBlocker)
    {
        if(!m_inputBlockers.Contains(_inputBlocker))
        {
            m_inputBlockers.Add(_inputBlocker);
        }
    }

    public void ClearInputBlocker()
    {
        m_inputBlockers.Clear();
    }

    /// <summary>
    /// A non-null request while input is blocked turns into a null request, ending the current
    /// holder's focus. The field is updated before the callbacks, so the old actor's
    /// OnInputFocusEnd already sees the new holder, and it runs before the new actor's
    /// OnInputFocusBegin. Setting the same actor again fires no callbacks.
    /// </summary>
    protected void _setInputFocus(ActorBase _actor)
    {
        if (_actor != null && AllowInputFocus == false)
        {
            _setInputFocus(null);
            return;
        }

        if (m_actorInputFocus != _actor)
        {
            ActorBase _old = m_actorInputFocus;
            m_actorInputFocus = _actor;

            if (_old != null)
                _old.OnInputFocusEnd();

            if (_actor != null)
                _actor.OnInputFocusBegin();
        }
    }

    protected void _releaseInputFocusDeffered()
    {
        if (m_bReleaseInputFocus)
        {
            m_bReleaseInputFocus = false;
            _setInputFocus(null);
        }
    }

    /// <summary>
    /// Null or the current screen is ignored. The changing event fires only for instant changes.
    /// The changed event fires before m_currentScreen is updated, so handlers reading CurrentScreen
    /// still see the old screen. On the first call _from is null.
    /// </summary>
    public void ChangeScreen(BtmLevelScreen _nextScreen, bool _bInstant = true)
    {
        if (_nextScreen != null && _nextScreen != m_currentScreen)
        {
            if (_bInstant)
                onScreenChanging(m_currentScreen, _nextScreen);

            onScreenChanged(m_currentScreen, _nextScreen);

            m_currentScreen = _nextScreen;
            _centerCamera();
        }
    }

    /// <summary>
    /// With a null argument every screen is activated. Otherwise only the given screen stays active
    /// and all others are switched off.
    /// </summary>
    private void debugToggleScreenActivation(BtmLevelScreen _screen)
    {
        int lineCount = m_screenGrid.LineCount;
        int columnCount = m_screenGrid.ColumnCount;
        for (int li = 0; li < lineCount; li++)
        {
            for (int co = 0; co < columnCount; co++)
            {
                BtmLevelScreen screen = m_screenGrid.GetElemAt(li, co);
                if (screen == null)
                    continue;
                screen.active = _screen == null || screen == _screen;
            }
        }
    }

    /// <summary>
    /// With false every background layer is shown. With true only the current screen's background
    /// stays visible.
    /// </summary>
    public void debugToggleBackgtoundActivation(bool _onlyCurrentActive)
    {
        int lineCount = m_screenGrid.LineCount;
        int columnCount = m_screenGrid.ColumnCount;
        for (int li = 0; li < lineCount; li++)
        {
            for (int co = 0; co < columnCount; co++)
            {
                BtmLevelScreen screen = m_screenGrid.GetElemAt(li, co);
                if (screen == null)
                    continue;
                BtmLayer background = screen.GetLayer(BtmLayer.eBtmLayerType.BLT_Background1);
                background.Root.gameObject.SetActive(_onlyCurrentActive == false || screen == m_currentScreen);
            }
        }
    }

    static Action<BtmLevelScreen, BtmLevelScreen> onScreenChangingAction;
    public static void onScreenChangingRegister(Action<BtmLevelScreen,BtmLevelScreen> _action)
    {
        onScreenChangingAction += _action;
    }
    public static void onScreenChangingUnregister(Action<BtmLevelScreen, BtmLevelScreen> _action)
    {
        onScreenChangingAction -= _action;
    }
    /// <summary>
    /// Static, so the instance callback always goes to BtmMain.Instance.Level rather than to a
    /// particular level object. Registered static handlers then run after it.
    /// </summary>
    public static void onScreenChanging(BtmLevelScreen _from, BtmLevelScreen _to)
    {
        if(BtmMain.Instance.Level != null)
            BtmMain.Instance.Level.onScreenChangingCallback(_from,_to);
        if (onScreenChangingAction != null)
            onScreenChangingAction(_from, _to);
    }

    static Action<BtmLevelScreen, BtmLevelScreen> onScreenChangedAction;
    public static void onScreenChangedRegister(Action<BtmLevelScreen, BtmLevelScreen> _action)
    {
        onScreenChangedAction += _action;
    }
    public static void onScreenChangedUnregister(Action<BtmLevelScreen, BtmLevelScreen> _action)
    {
        onScreenChangedAction -= _action;
    }
    public static void onScreenChanged(BtmLevelScreen _from, BtmLevelScreen _to)
    {
        if(BtmMain.Instance.Level != null)
            BtmMain.Instance.Level.onscreenChangedCallback(_from, _to);
        if (onScreenChangedAction != null)
            onScreenChangedAction(_from, _to);
    }

    bool m_deactivateOtherScreen = true; 
    /// <summary>
    /// Changing the value re-applies activation at once. Turning it on keeps only the current
    /// screen active, and turning it off activates all screens.
    /// </summary>
    public bool deactivateOtherScreen { 
        get { return m_deactivateOtherScreen; } 
        set
        {
            if(m_deactivateOtherScreen == value)
                return;
            m_deactivateOtherScreen = value;
            debugToggleScreenActivation(m_deactivateOtherScreen ? m_currentScreen : null);
        }
    }

    /// <summary>
    /// Just before a switch both screens are made active so both exist during the change. This
    /// happens only when the level is activated and other screens are being deactivated.
    /// </summary>
    void onScreenChangingCallback(BtmLevelScreen _from, BtmLevelScreen _to)
    {
        if(!Activated || !deactivateOtherScreen || _from == null || _to == null)
            return;

        _from.active = true;
        _to.active = true;
    }

    /// <summary>
    /// After the switch only the destination screen remains active.
    /// </summary>
    void onscreenChangedCallback(BtmLevelScreen _from, BtmLevelScreen _to)
    {
        if(!Activated || !deactivateOtherScreen ||_to == null)
            return;

        debugToggleScreenActivation(_to);
    }

    private BtmLevelScreen _getNextNotNulScreen(BtmCellID _fromId, int _dirx, int _diry)
    {
        for(int i = _fromId.y; i < 100 && i >=0; i += _diry)
        {
            for(int j = _fromId.x; j < 100 && j >=0; j += _dirx)
            {
                BtmLevelScreen screen = m_screenGrid.GetElemAt(i, j);
                if (screen != null)
                    return screen;
                if (_dirx == 0)
                    break;
            }
            if (_diry == 0)
                break;
        }
        return null;
    }

    /// <summary>
    /// Target ID is the current screen's ID plus the shift. Outside Edit mode a target off the grid
    /// cancels the move. In Edit mode a negative target makes the grid shift by that amount,
    /// rewrites every screen's ID from its new cell, and clamps the target to 0. Example: current
    /// at column 0 with a shift of -1 shifts the grid by one column and then selects or creates
    /// column 0.
    /// </summary>
    public void ShiftScreen(int _shiftx, int _shifty, bool _createIfNotExisting , bool _bFindNextNotNulSCreen)
    {
        // get next
        BtmCellID screenID = m_currentScreen.ID;
        screenID.x += _shiftx;
        screenID.y += _shifty;

        if (Mode != LevelMode.Edit )
        {
            if (screenID.x < 0 || screenID.y < 0 ||
                (screenID.x >= m_screenGrid.ColumnCount || screenID.y >= m_screenGrid.LineCount))
                return;
        }

        if(_bFindNextNotNulSCreen)
        {
            if(_shiftx != 0 || _shifty != 0)
            {
                BtmLevelScreen lookForScreen = _getNextNotNulScreen(screenID,_shiftx,_shifty);
                if (lookForScreen != null)
                    screenID = lookForScreen.ID;
            }
        }

        int shiftLengthAtLeft = 0;
        int shiftLengthAtTop = 0;
        if (screenID.x < 0)
        {
            shiftLengthAtLeft = -screenID.x;
        }
        if (screenID.y < 0)
        {
            shiftLengthAtTop = -screenID.y;
        }
        
        // change modified infos
        if(shiftLengthAtLeft != 0 || shiftLengthAtTop != 0) // new elem at left or top id
        {
            m_screenGrid.ShiftElem(shiftLengthAtTop, shiftLengthAtLeft);
            for (int li = 0; li < 100; ++li)
            {
                for (int co = 0; co < 100; ++co)
                {
                    BtmLevelScreen screen = m_screenGrid.GetElemAt(li, co);
                    if (screen != null)
                        screen.ShiftScreenID(co, li);
                }
            }
        }
        screenID.x = Mathf.Clamp(screenID.x, 0, 100);
        screenID.y = Mathf.Clamp(screenID.y, 0, 100);


        // Move to next
        BtmLevelScreen screen2 = m_screenGrid.GetElemAt(screenID.y, screenID.x);
        // Screens created by moving are marked editor-empty, so bound computations that exclude
        // empty screens ignore them until edited.
        if (screen2 == null && _createIfNotExisting)
        {
            screen2 = _createScreenAt(screenID.x, screenID.y);
            screen2.EditorEmpty = true;
        }

        _setNextScene(screen2, true);
        _recomputeBounds(true);
    }

    /// <summary>
    /// Converts a global cell to a screen ID. _createScreenAt returns the existing screen when
    /// there is one, so only a screen that did not exist gets a void, a background and the
    /// non-empty mark.
    /// </summary>
    public bool CreateScreenEditor(int _globalLi, int _globalCo)
    {
        int li;
        int co;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, _globalLi, _globalCo, out li, out co);

        if (li >= 0 &&
            co >= 0 &&
            li < m_screenGrid.LineCount && 
            co < m_screenGrid.ColumnCount)
        {
            BtmLevelScreen currentScreen = GetScreenAtLocalIDSafe(li, co);
            BtmLevelScreen newScreen = _createScreenAt(co, li);
            if (currentScreen == null)
            {
                newScreen.CreateVoid();
                newScreen.CreateBackgroundIfUnexisting(true);
                newScreen.EditorEmpty = false;
            }
            _recomputeBounds(true);

            return false;
        }
        return false;
    }

    /// <summary>
    /// Ignores players that are hidden or not registered.
    /// </summary>
    public Psychobot GetPlayerAt(int _globalLi, int _globalCo)
    {
        Psychobot p = Main.PlayerManager.GetPlayerAt(_globalLi,_globalCo);
        if (p != null && p.Visible && p.Registered)
            return p;

        return null;
    }

    public Slime GetSlimeAt(int _globalLi, int _globalCo)
    {
        return GetActorAt(BtmLayer.eBtmLayerType.BLT_Player, _globalLi, _globalCo, new FilterActorSearch(_filterSlime)) as Slime;
    }
    protected bool _filterSlime(ActorBase actor) { return actor is Slime; }

    protected bool showCenterCamButtonRequested;

    public void ShowCenterCamButton()
    {
        showCenterCamButtonRequested = true;
    }

    public void HideCenterCamButton()
    {
        showCenterCamButtonRequested = false;
    }

    /// <summary>
    /// The pending request clears itself once the camera contains the main player again. The return
    /// value is the request state after that check.
    /// </summary>
    public bool RequestReturnToPsychobotIcon()
    {
        if (showCenterCamButtonRequested && Main.MainCamera.Contains(Main.MainPlayer.x, Main.MainPlayer.y))
            showCenterCamButtonRequested = false;

        return showCenterCamButtonRequested;
    }

    /// <summary>
    /// Disabled during publish validation and community play.
    /// </summary>
    public bool CanUseDebugShortcut
    {
        get
        {
            if (Context == LevelContext.EditorValidateForPublishing ||
                Context == LevelContext.CommunityPlay)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Only the two editor contexts allow editing.
    /// </summary>
    public bool CanEdit
    {
        get
        {
            if (Context == LevelContext.EditorCreate ||
                Context == LevelContext.EditorValidateForPublishing)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Returns null when no editor exists.
    /// </summary>
    public ActorBase EditorInstanciateAt(BtmLevelScreen _screen, ActorBase _model, BtmLevel _level, BtmLayer _layer, float _x, float _y, int _globalLi, int _globalCo)
    {
        if (m_editor == null)
            return null;

        return m_editor.InstanciateAt(_screen, _model, _level, _layer, _x, _y, _globalLi, _globalCo);
    }

    public void EditorDestroyAt(BtmLayer.eBtmLayerType _layerType, int _globalLi, int _globalCo, ActorBase _avoidDestroyOrNil)
    {
        m_editor.EditorDestroyAt(_layerType, _globalLi, _globalCo, _avoidDestroyOrNil);
    }

    public delegate bool AllowOverlapFilterDelegate(ActorBase _actorToConsider);

    /// <summary>
    /// An even kernel grows by one so it stays centered: 4 becomes 5, giving offsets -2 to 2. The
    /// center cell is tested first. In the ring it is skipped when the searched layer is the
    /// actor's own, and tested again otherwise. Only the screen holding the center cell is
    /// searched, and the first match ends the search.
    /// </summary>
    public ActorBase GetOverlappingActor(ActorBase _actorToOverlap, BtmLayer.eBtmLayerType _layer, int _globalLi, int _globalCo, int _kernelSize, float _inflateFactorAABB , AllowOverlapFilterDelegate _filterOrNil)
    {
        if (_kernelSize % 2 == 0)
            _kernelSize++;

        bool bOnlyTestCenter = _actorToOverlap.LayerID != _layer;
        ActorBase overlapped = null;
        BtmLevelScreen screen = GetScreenAtSafe(_globalLi, _globalCo);
        if (screen != null)
        {
            int localLi = _globalLi % FullScreenH;
            int localCo = _globalCo % FullScreenW;

            // test at center
            overlapped = _getOverlappingActor(_actorToOverlap, screen, _layer, localLi, localCo,_inflateFactorAABB,_inflateFactorAABB,_filterOrNil);

            // test arround center
            if (overlapped == null)
            {
                int halfKernel = _kernelSize / 2;

                for (int li = -halfKernel; li <= halfKernel; li++)
                {
                    for (int co = -halfKernel; co <= halfKernel; co++)
                    {
                        if (bOnlyTestCenter || co != 0 || li != 0)
                        {
                            overlapped = _getOverlappingActor(_actorToOverlap, screen, _layer, localLi + li, localCo + co,_inflateFactorAABB,_inflateFactorAABB, _filterOrNil);
                            if (overlapped != null)
                                return overlapped;
                        }
                    }
                }
            }
        }
        return overlapped;
    }

    public delegate void OverlapCallback(ActorBase _overlappingActor);

    /// <summary>
    /// Unlike GetOverlappingActor, this does not stop at the first hit. Every matching cell in the
    /// kernel triggers the callback, with separate x and y inflation. The center cell is tested
    /// only when the layer differs from the actor's own.
    /// </summary>
    public void OverlapActor(ActorBase _actorToOverlap, BtmLayer.eBtmLayerType _layer, int _globalLi, int _globalCo, int _kernelSize, float _inflateFactorAABBx, float _inflateFactorAABBy, AllowOverlapFilterDelegate _filterOrNil , OverlapCallback _overlapCallback)
    {
        if (_kernelSize % 2 == 0)
            _kernelSize++;

        bool bOnlyTestCenter = _actorToOverlap.LayerID != _layer;
        ActorBase overlapped = null;
        BtmLevelScreen screen = GetScreenAtSafe(_globalLi, _globalCo);
        if (screen != null)
        {
            int localLi = _globalLi % FullScreenH;
            int localCo = _globalCo % FullScreenW;

            // test arround center
            int halfKernel = _kernelSize / 2;

            for (int li = -halfKernel; li <= halfKernel; li++)
            {
                for (int co = -halfKernel; co <= halfKernel; co++)
                {
                    if (bOnlyTestCenter || co != 0 || li != 0)
                    {
                        overlapped = _getOverlappingActor(_actorToOverlap, screen, _layer, localLi + li, localCo + co, _inflateFactorAABBx, _inflateFactorAABBy, _filterOrNil);
                        if (overlapped != null)
                        {
                            _overlapCallback(overlapped);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The actor never overlaps itself. The filter runs before the costlier bounds overlap test.
    /// </summary>
    protected ActorBase _getOverlappingActor(ActorBase _actorToOverlap, BtmLevelScreen _screen, BtmLayer.eBtmLayerType _layer, int _localLi, int _localCo, float _inflateFactorAABBx ,float _inflateFactorAABBy , AllowOverlapFilterDelegate _filterOrNil)
    {
        ActorBase overlapped = _screen.GetActorAt(_layer, _localLi, _localCo, null);
        if (overlapped != null && overlapped != _actorToOverlap)
        {
            if (_filterOrNil == null ||
                _filterOrNil(overlapped) == true)
            {
                if (overlapped.Overlap(_actorToOverlap, _inflateFactorAABBx, _inflateFactorAABBy))
                {
                    return overlapped;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Looks around the cell under a world point in a 3 by 3 kernel, lines li+1 down to li-1 and
    /// columns -1 to 1, resolving each hit to its sub-actor at that global cell. An actor without
    /// isometric picking is accepted only at the center cell. Other actors must contain the point
    /// with inflation 0.9 if always static, or 1.25 otherwise.
    /// </summary>
    public ActorBase GetIsometricActorAt(BtmLayer.eBtmLayerType _layer, float _globalx, float _globaly)
    {
        int gLi;
        int gCo;
        BtmGridUtil.GetCellID(_globalx, _globaly, out gLi, out gCo);
        ActorBase overlapped;
        BtmLevelScreen screen = GetScreenAtSafe(gLi, gCo);
        if (screen != null)
        {
            int localLi = gLi % FullScreenH;
            int localCo = gCo % FullScreenW;

            // test arround center
            for (int li = 1; li >= -1; li--)
            {
                for (int co = -1; co <= 1; co++)
                {
                    overlapped = screen.GetActorAt(_layer, localLi + li, localCo + co, null);
                    if (overlapped != null)
                    {
                        overlapped = overlapped.GetSubActorAt(gLi + li, gCo + co);
                    }

                    if (overlapped != null)
                    {
                        if (!overlapped.UseIsometricPicking() && li == 0  && co == 0)
                        {
                            return overlapped;
                        }
                        else if (overlapped.Overlap(_globalx,_globaly,overlapped.AlwaysStatic ? 0.9f : 1.25f, overlapped.AlwaysStatic ? 0.9f : 1.25f))
                        {
                            return overlapped;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// ActorBase.Neighbour gives the line offset in column 1 and the column offset in column 0 for
    /// each direction.
    /// </summary>
    public ActorBase GetActorAround(BtmLayer.eBtmLayerType _layer, ActorBase _around, eDirection _dir, FilterActorSearch _filterActorSearch = null)
    {
        return GetActorAt(_layer, _around.GlobalLiID + ActorBase.Neighbour[(int)_dir, 1], _around.GlobalCoID + ActorBase.Neighbour[(int)_dir, 0], _filterActorSearch);
    }

    public ActorBase GetActorAt(BtmLayer.eBtmLayerType _layer, float _x , float _y , FilterActorSearch _filterActorSearch)
    {
        int li;
        int co;
        BtmGridUtil.GetCellID(_x, _y, out li, out co);
        return GetActorAt(_layer,li,co,_filterActorSearch);
    }

    /// <summary>
    /// Returns null when no screen covers the global cell. The local cell is the global cell modulo
    /// the full screen size.
    /// </summary>
    public ActorBase GetActorAt(BtmLayer.eBtmLayerType _layer, int _globalLi, int _globalCo, FilterActorSearch _filterActorSearch = null)
    {
        BtmLevelScreen screen = GetScreenAtSafe(_globalLi, _globalCo);
        if (screen != null)
        {
            int localLi = _globalLi % FullScreenH;
            int localCo = _globalCo % FullScreenW;
            return screen.GetActorAt(_layer, localLi, localCo, _filterActorSearch);
        }
        return null;
    }

    /// <summary>
    /// A screen created here is blank. Unlike CreateScreenEditor it gets no void or background and
    /// keeps its default editor-empty state.
    /// </summary>
    public BtmLevelScreen GetScreenAtSafeOrCreate(int _globalLi, int _globalCo)
    {
        int screenLi;
        int screenCo;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, _globalLi, _globalCo, out screenLi, out screenCo);
        if (screenLi >= 0 &&
            screenCo >= 0 &&
            screenLi < 100 &&
            screenCo < 100)
        {
            BtmLevelScreen screen = m_screenGrid.GetElemAt(screenLi, screenCo);
            if (screen == null)
            {
                screen = _createScreenAt(screenCo, screenLi);
            }

            return screen;
        }
        return null;
    }

    /// <summary>
    /// BtmCellID stores the line in y and the column in x, hence the swapped order.
    /// </summary>
    public BtmLevelScreen GetScreenAtSafe(float _x, float _y)
    {
        BtmCellID id;
        BtmGridUtil.GetCellID(_x, _y, out id);
        return GetScreenAtSafe(id.y, id.x);
    }

    public BtmLevelScreen GetScreenAtSafe(int _globalLi, int _globalCo)
    {
        int screenLi;
        int screenCo;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, _globalLi, _globalCo, out screenLi, out screenCo);
        if (screenLi >= 0 &&
            screenCo >= 0 &&
            screenLi < 100 &&
            screenCo < 100)
        {
            return m_screenGrid.GetElemAt(screenLi, screenCo);
        }
        return null;
    }

    /// <summary>
    /// No range check; the indices go straight to the grid.
    /// </summary>
    public BtmLevelScreen GetScreenAt(int _screenLi, int _screenCo)
    {
        return m_screenGrid.GetElemAt(_screenLi, _screenCo);
    }

    public BtmLevelScreen GetScreenAtLocalIDSafe(int _screenLiID, int _screenCoID)
    {
        if (_screenCoID < 0 || _screenCoID >= 100)
            return null;
        if (_screenLiID < 0 || _screenLiID >= 100)
            return null;

        return m_screenGrid.GetElemAt(_screenLiID, _screenCoID);
    }

    public BtmLevelScreen GetScreenAtLocalIDSafe(BtmCellID _id)
    {
        return GetScreenAtLocalIDSafe(_id.y, _id.x);
    }

    public void PasteScreenInCurrentScreen(BtmLevelScreen _copyScreen)
    {
        BtmLevelScreen current = CurrentScreen;
        if (current != null && _copyScreen != null && current != _copyScreen)
            current.CopyContentEditor(_copyScreen);
    }

    public void ClearScreenContaining(int _globalLi,int _globalCo)
    {
        int screenLi = _globalLi / FullScreenH;
        int screenCo = _globalCo / FullScreenW;
        if (screenLi < 100 && screenCo < 100)
        {
            BtmLevelScreen screen = m_screenGrid.GetElemAt(screenLi,screenCo);
            if (screen != null)
                screen.ClearContent();
        }
    }

    /// <summary>
    /// Shrinks the query rectangle by half a cell on each side so edges merely touching a
    /// neighbouring screen do not pull it in. It then finds the existing screens inside and
    /// tightens the given bounds to their outer edges, never widening them. Example: screens found
    /// only in columns 1 and 2 with FullScreenW 21 limit x to between 21 and 63. If none is found,
    /// the bounds are unchanged.
    /// </summary>
    public void UpdateBoundsByCollidingEmptyScreens(ref Vector2 _minBounds , ref Vector2 _maxBounds , float _minx , float _miny , float _maxx , float _maxy)
    {
        float collideOffset = 0.5f;
        _minx += collideOffset;
        _miny += collideOffset;
        _maxx -= collideOffset;
        _maxy -= collideOffset;

        int li0;
        int co0;
        int li1;
        int co1;
        BtmGridUtil.GetCellID(_minx, _miny, out li0, out co0);
        BtmGridUtil.GetCellID(_maxx, _maxy, out li1, out co1);

        int sLi0;
        int sCo0;
        int sLi1;
        int sCo1;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, li0, co0, out sLi0, out sCo0);
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, li1, co1, out sLi1, out sCo1);

        int minLi = int.MaxValue;
        int maxLi = int.MinValue;
        int minCo = int.MaxValue;
        int maxCo = int.MinValue;

        for (int i = sLi0; i <= sLi1; ++i)
        {
            for (int j = sCo0; j <= sCo1; ++j)
            {
                BtmLevelScreen screen = GetScreenAtLocalIDSafe(i,j);
                if(screen != null)
                {
                    if (i < minLi)
                        minLi = i;
                    if (i > maxLi)
                        maxLi = i;
                    if (j < minCo)
                        minCo = j;
                    if (j > maxCo)
                        maxCo = j;
                }
            }
        }
        
        if(minLi != int.MaxValue)
        {
            float newMinBoundY = minLi * 1.0f * FullScreenH;
            if (newMinBoundY > _minBounds.y)
                _minBounds.y = newMinBoundY;
        }
        if (maxLi != int.MinValue)
        {
            float newMaxBoundY = (maxLi + 1) * 1.0f * FullScreenH;
            if (newMaxBoundY < _maxBounds.y)
                _maxBounds.y = newMaxBoundY;
        }
        if (minCo != int.MaxValue)
        {
            float newMinBoundX = minCo * 1.0f * FullScreenW;
            if (newMinBoundX > _minBounds.x)
                _minBounds.x = newMinBoundX;
        }
        if (maxCo != int.MinValue)
        {
            float newMaxBoundX = (maxCo + 1) * 1.0f * FullScreenW;
            if (newMaxBoundX < _maxBounds.x)
                _maxBounds.x = newMaxBoundX;
        }
    }

    public void Destroy()
    {
        Dispose();
    }

    /// <summary>
    /// Clears the content of every screen but keeps the screens themselves in the grid.
    /// </summary>
    public void Clear()
    {
        for (int li = 0; li < 100; ++li)
        {
            for (int co = 0; co < 100; ++co)
            {
                BtmLevelScreen screen = m_screenGrid.GetElemAt(li, co);
                if (screen != null)
                    screen.ClearContent();
            }
        }
    }

    /// <summary>
    /// Without an editor the level is never in edit mode.
    /// </summary>
    public bool IsInEditMode()
    {
        if (m_editor == null)
            return false;

        return m_editor.Active;
    }

    /// <summary>
    /// Reloads the level through m_main first, then hides players, so the editor starts on freshly
    /// loaded content before the player is told about the mode change.
    /// </summary>
    public void EnterEditMode()
    {
        m_main.HotReloadLoadLevel();
        m_main.PlayerManager.HidePlayers();
        m_editor.OnEnterEditMode();
        m_main.MainPlayer.OnEditModeChanged();
    }


    /// <summary>
    /// Records the current screen, which Save stores and OnLevelLoaded reopens in Edit mode. The
    /// actual exit is handed to m_main.
    /// </summary>
    public void ExitEditMode(LevelMode _startMode)
    {
        m_lastEditedScreenLiID = m_currentScreen != null ? m_currentScreen.ID.y : -1;
        m_lastEditedScreenCoID = m_currentScreen != null ? m_currentScreen.ID.x : -1;

        m_main.ExitEditModeDeferred(_startMode);
    }

    /// <summary>
    /// When leaving to a non-edit mode, the player is moved unless it stands inside the current
    /// screen on a cell with no physics actor. The move uses DebugRepositionnateOnFirstEmptyBlock,
    /// which does nothing in Play mode. The player is made visible again before the editor is told.
    /// </summary>
    public void ExitEditModeDeferred(LevelMode _startMode)
    {
        if (_startMode != LevelMode.Edit)
        {
            Psychobot mainPlayer = m_main.MainPlayer;
            bool bRestablishProperPosition = true;
            if (m_currentScreen.Contains(mainPlayer.x, mainPlayer.y))
            {
                BtmGridUtil.GetCellID(mainPlayer.x, mainPlayer.y, out m_helperCellID);
                BtmGridUtil.GlobalCellIDtoLocalCellID(this, ref m_helperCellID);

                ActorBase a = m_currentScreen.GetLayer(BtmLayer.eBtmLayerType.BLT_Physics).GetActorAtSafe(m_helperCellID.y, m_helperCellID.x, null);
                if (a == null)
                    bRestablishProperPosition = false;
            }

            if (bRestablishProperPosition)
            {
                DebugRepositionnateOnFirstEmptyBlock(false);
            }

            m_main.MainPlayer.Visible = true;
        }
        m_editor.OnExitEditMode(_startMode);

        m_main.MainPlayer.OnEditModeChanged();
    }

    // DEBUG REPOSITIONNATE
    public void DebugRepositionnateOnFirstEmptyBlock(bool _bIncludeVoid)
    {
        if (Mode != LevelMode.Play)
        {
            if (m_currentScreen.GetFirstEmptyBlockID(BtmLayer.eBtmLayerType.BLT_Physics, ref m_helperCellID, _bIncludeVoid))
            {
                BtmGridUtil.LocalCellIDtoGlobalCellID(m_currentScreen, ref m_helperCellID);
                float x;
                float y;
                BtmGridUtil.SnapToGrid(ref m_helperCellID, out x, out y);
                m_main.MainPlayer.DebugRepositionnate(x, y);
            }
        }
    }

    /// <summary>
    /// Checks the main player only.
    /// </summary>
    public bool IsPlayerAt(int _globalLi, int _globalCo)
    {
        return m_main.MainPlayer.GlobalLiID == _globalLi && m_main.MainPlayer.GlobalCoID == _globalCo;
    }

    public void RegisterEditorUpdate(ActorBase _actor)
    {
        if (m_editor != null)
        {
            m_editor.RegisterEditorUpdate(_actor);
        }
    }

    public void UnregisterEditorUpdate(ActorBase _actor)
    {
        if (m_editor != null)
        {
            m_editor.UnregisterEditorUpdate(_actor);
        }
    }
    
    /// <summary>
    /// Finds the screen from the actor's global cell and registers it there. It only logs an error
    /// when that screen does not exist.
    /// </summary>
    public bool RegisterActor(ActorBase _actor)
    {
        int screenLi;
        int screenCo;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, _actor.GlobalCellIDy, _actor.GlobalCellIDx, out screenLi, out screenCo);
        BtmLevelScreen screen = m_screenGrid.GetElemAt(screenLi, screenCo);
        if (screen != null)
        {
            screen.RegisterActorAA(_actor);
        }
        else
        {
            Debug.LogError("No Screen found");
        }

        return false;
    }

    public void AttachActorToRoot(ActorBase _actor)
    {
        int screenLi;
        int screenCo;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, _actor.GlobalCellIDy, _actor.GlobalCellIDx, out screenLi, out screenCo);
        BtmLevelScreen screen = m_screenGrid.GetElemAt(screenLi, screenCo);
        if (screen != null)
        {
            screen.AttachActorToRoot(_actor);
        }
        else
        {
            Debug.LogError("No Screen found");
        }
    }
    
    public bool UnregisterActor(ActorBase _actor)
    {
        int screenLi;
        int screenCo;
        BtmGridUtil.GetScreenIdFromGlobalCellID(this, _actor.GlobalLiID, _actor.GlobalCoID, out screenLi, out screenCo);
        BtmLevelScreen screen = m_screenGrid.GetElemAt(screenLi, screenCo);
        screen.UnregisterActorAA(_actor);

        return false;
    }

    public delegate void OnCollide(ActorBase _actor);
    public delegate bool CollideAgainstAllowed(ActorBase _actor);

    /// <summary>
    /// Clamps a planned move (_dx, _dy) against one layer. The actor's bounds are stretched along
    /// the move into a swept box, and every cell it covers is scanned from the highest line down.
    /// Each hit shortens _dx or _dy in place, so later cells are tested against the already reduced
    /// move and the nearest blocker wins. Example: an actor with max x 3.9 moving by 0.5 scans up
    /// to the column holding x 4.4.
    /// </summary>
    public bool CollideWithLayer(BtmLayer.eBtmLayerType _layer, ActorBase _actor, ref float _dx, ref float _dy , OnCollide _xCollideOrNil , OnCollide _yCollideOrNil , bool _bCollideXvoid , bool _bCollideYvoid , CollideAgainstAllowed _collideAgainstAllowedOrNil)
    {
        bool bCollide = false;
        bool bCollideXfound = false;
        bool bCollideYfound = false;

        Vector2 sweptMin = _actor.m_collider.minBounds;
        Vector2 sweptMax = _actor.m_collider.maxBounds;

        if (_dx < 0)
        {
            sweptMin.x += _dx;
        }
        else
        {
            sweptMax.x += _dx;
        }
        if (_dy < 0)
        {
            sweptMin.y += _dy;
        }
        else
        {
            sweptMax.y += _dy;
        }

        BtmCellID tmpmax;
        BtmCellID tmpmin;
        BtmGridUtil.GetCellID(sweptMin.x, sweptMin.y, out tmpmin);
        BtmGridUtil.GetCellID(sweptMax.x, sweptMax.y, out tmpmax);

        ActorBase collideActor;
        
        Vector2 actorColliderMin = _actor.m_collider.minBounds;
        Vector2 actorColliderMax = _actor.m_collider.maxBounds;

        Vector2 min;
        Vector2 max;
        for (int iy = tmpmax.y; iy >= tmpmin.y; --iy)
        {
            for (int ix = tmpmin.x; ix <= tmpmax.x; ++ix)
            {
                collideActor = GetActorAt(_layer, iy, ix);
                if (_collideAgainstAllowedOrNil != null && collideActor != null && _collideAgainstAllowedOrNil(collideActor) == false)
                    collideActor = null;
                
                if (collideActor != null)
                {
                    min = collideActor.m_collider.minBounds;
                    max = collideActor.m_collider.maxBounds;


                    bCollide |= _collideActorOrVoid(true,true,_actor, ref actorColliderMin, ref actorColliderMax, collideActor, ref min, ref max, ref _dx, ref _dy, _xCollideOrNil, _yCollideOrNil, ref bCollideXfound, ref bCollideYfound);
                }
                else if (_layer == BtmLayer.eBtmLayerType.BLT_Physics && iy > 0)
                {
                    if (_bCollideXvoid || _bCollideYvoid)
                    {
                        ActorBase upperBlock = GetActorAt(_layer, iy - 1, ix);
                        if (_collideAgainstAllowedOrNil != null && upperBlock != null && _collideAgainstAllowedOrNil(upperBlock) == false)
                            upperBlock = null;

                        if (upperBlock == null)
                        {
                            BtmGridUtil.GetCollideBounds(iy, ix, out min, out max);
                            bCollide |= _collideActorOrVoid(_bCollideXvoid,_bCollideYvoid,_actor, ref actorColliderMin, ref actorColliderMax, collideActor, ref min, ref max, ref _dx, ref _dy, _xCollideOrNil, _yCollideOrNil, ref bCollideXfound, ref bCollideYfound);
                        }
                    }
                }
            }
        }
        return bCollide;
    }

    /// <summary>
    /// For each enabled axis, the gap between facing edges becomes the new move if it is at least 0
    /// and shorter than the current move. The other axis must also overlap. Example: actor max x
    /// 2.8, block min x 3.0 and _dx 0.5 give a gap of 0.2, so _dx becomes 0.2 and the actor stops
    /// flush. The callback may fire several times per scan as closer blockers are found.
    /// </summary>
    protected bool _collideActorOrVoid(bool _bCollideX , bool _bCollideY , ActorBase _actorToCollide , ref Vector2 _actorToCollideBoundsMin , ref Vector2 _actorToCollideBoundsMax , ActorBase _actorToCollideAgainst , ref Vector2 _actorToCollideAgainstBoundsMin  ,  ref Vector2 _actorToCollideAgainstBoundsMax ,  ref float _dx ,  ref float _dy , OnCollide _xCollideOrNil , OnCollide _yCollideOrNil , ref bool bCollideXfound , ref bool bCollideYfound)
    {
        bool bCollide = false;
        if (_bCollideX)
        {
            if (_dx != 0)
            {
                if (_dx > 0)
                {
                    float v = (_actorToCollideAgainstBoundsMin.x - _actorToCollideBoundsMax.x);
                    if (v >= 0.0f && v < _dx)
                    {
                        if ((_actorToCollideBoundsMin.y >= _actorToCollideAgainstBoundsMin.y && _actorToCollideBoundsMin.y < _actorToCollideAgainstBoundsMax.y) ||
                            (_actorToCollideBoundsMax.y > _actorToCollideAgainstBoundsMin.y && _actorToCollideBoundsMax.y <= _actorToCollideAgainstBoundsMax.y)
                            )
                        {
                            _dx = v;
                            bCollideXfound = bCollide = true;
                            if (_xCollideOrNil != null)
                                _xCollideOrNil(_actorToCollideAgainst);
                        }
                    }
                }
                else
                {
                    float v = (_actorToCollideAgainstBoundsMax.x - _actorToCollideBoundsMin.x);
                    if (v <= 0.0f && v > _dx)
                    {
                        if ((_actorToCollideBoundsMin.y >= _actorToCollideAgainstBoundsMin.y && _actorToCollideBoundsMin.y < _actorToCollideAgainstBoundsMax.y) ||
                            (_actorToCollideBoundsMax.y > _actorToCollideAgainstBoundsMin.y && _actorToCollideBoundsMax.y <= _actorToCollideAgainstBoundsMax.y)
                            )
                        {
                            _dx = v;
                            bCollideXfound = bCollide = true;
                            if (_xCollideOrNil != null)
                                _xCollideOrNil(_actorToCollideAgainst);
                        }
                    }
                }
            }
        }
        if (_bCollideY)
        {
            if (_dy != 0)
            {
                if (_dy > 0)
                {
                    float v = (_actorToCollideAgainstBoundsMin.y - _actorToCollideBoundsMax.y);
                    if (v >= 0.0f && v < _dy)
                    {
                        // The x overlap test for vertical moves is inclusive at both ends, so an
                        // actor whose edge exactly touches the block's side still counts. The y
                        // test for horizontal moves excludes one end.
                        if ((_actorToCollideBoundsMin.x >= _actorToCollideAgainstBoundsMin.x && _actorToCollideBoundsMin.x <= _actorToCollideAgainstBoundsMax.x) ||
                                    (_actorToCollideBoundsMax.x >= _actorToCollideAgainstBoundsMin.x && _actorToCollideBoundsMax.x <= _actorToCollideAgainstBoundsMax.x)
                            )
                        {
                            _dy = v;
                            bCollideYfound = bCollide = true;
                            if (_yCollideOrNil != null)
                                _yCollideOrNil(_actorToCollideAgainst);
                        }
                    }
                }
                else
                {
                    float v = (_actorToCollideAgainstBoundsMax.y - _actorToCollideBoundsMin.y);
                    if (v <= 0.0f && v > _dy)
                    {
                        if ((_actorToCollideBoundsMin.x >= _actorToCollideAgainstBoundsMin.x && _actorToCollideBoundsMin.x <= _actorToCollideAgainstBoundsMax.x) ||
                                    (_actorToCollideBoundsMax.x >= _actorToCollideAgainstBoundsMin.x && _actorToCollideBoundsMax.x <= _actorToCollideAgainstBoundsMax.x)
                            )
                        {
                            _dy = v;
                            bCollideYfound = bCollide = true;
                            if (_yCollideOrNil != null)
                                _yCollideOrNil(_actorToCollideAgainst);
                        }
                    }
                }
            }
        }

        return bCollide;
    }

    public int GetActorGridAlignedThisFrameListCount()
    {
        return m_actorGridAlignedThisFrame.Count;
    }

    /// <summary>
    /// Reads one entry across the four parallel lists. _id must be below
    /// GetActorGridAlignedThisFrameListCount.
    /// </summary>
    public void GetActorGridAlignedThisFrameList(int _id, out ActorBase _actor , out int _dirx , out int _diry , out BtmBlockBase.eBlockState _state)
    {
        _actor = m_actorGridAlignedThisFrame[_id];
        _dirx = m_actorGridAlignedThisFrameDx[_id];
        _diry = m_actorGridAlignedThisFrameDy[_id];
        _state = m_actorGridAlignedThisFrameState[_id];
    }

    public void AddActorGridAlignedThisFrame(ActorBase _actor, int _dirx, int _diry , BtmBlockBase.eBlockState _state = BtmBlockBase.eBlockState.BS_Unkown)
    {
        m_actorGridAlignedThisFrame.Add(_actor);
        m_actorGridAlignedThisFrameDx.Add(_dirx);
        m_actorGridAlignedThisFrameDy.Add(_diry);
        m_actorGridAlignedThisFrameState.Add(_state);
    }

    /// <summary>
    /// Runs in LateUpdate after the managers, so the entries are readable by anything that runs
    /// between their addition and that point.
    /// </summary>
    protected void _clearActorGridAlignedThisFrameDeferred()
    {
        m_actorGridAlignedThisFrame.Clear();
        m_actorGridAlignedThisFrameDx.Clear();
        m_actorGridAlignedThisFrameDy.Clear();
        m_actorGridAlignedThisFrameState.Clear();
    }

    /// <summary>
    /// Only while editing. Each memory block is destroyed immediately and its slot emptied.
    /// </summary>
    public void EditorDestroyAllMemoryBlocks()
    {
        if (!IsInEditMode ())
        {
            return;
        }

        for (int i = 0; i < m_memoryBlocks.Length; ++i)
        {
            if (m_memoryBlocks[i] != null)
            {
                m_memoryBlocks[i].DestroyImmediate();
                m_memoryBlocks[i] = null;
            }
        }
    }

    public void EditorDestroyKeyBlock()
    {
        if (!IsInEditMode ())
        {
            return;
        }

        if (m_keyBlock != null)
        {
            m_keyBlock.DestroyImmediate();
            m_keyBlock = null;
        }
    }

    /// <summary>
    /// One block per memory type: adding a second block of the same type destroys the first
    /// immediately.
    /// </summary>
    public void AddMemoryBlock(BtmBlockMemory btmBlockMemory)
    {
        int memoryType = (int)(btmBlockMemory.MemoryType);
        
        if (m_memoryBlocks[memoryType] != null)
        {
            m_memoryBlocks[memoryType].DestroyImmediate();
        }

        m_memoryBlocks[memoryType] = btmBlockMemory;
    }

    /// <summary>
    /// Only one key block is kept; a new one destroys the previous one immediately.
    /// </summary>
    public void AddKeyBlock(BtmBlockKey btmBlockKey)
    {
        if (m_keyBlock != null)
        {
            m_keyBlock.DestroyImmediate();
        }
        
        m_keyBlock = btmBlockKey;
    }

    public bool HasKey
    {
        get
        {
            return m_keyBlock != null;
        }
    }

    /// <summary>
    /// A registered block whose Level is still set counts as not yet collected. With no blocks
    /// registered the result is true.
    /// </summary>
    public bool AllCollectableInInventory()
    {
        for (int i = 0; i < 3; ++i)
        {
            if (m_memoryBlocks[i] != null && m_memoryBlocks[i].Level != null)
            {
                return false;
            }
        }

        if (m_keyBlock != null && m_keyBlock.Level != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Duplicates are ignored, so an actor is destroyed once per flush.
    /// </summary>
    public void GppDefferedDestroyAdd(ActorBase _actorToDestroy)
    {
        if (!m_toDestroy.Contains(_actorToDestroy))
        {
            m_toDestroy.Add(_actorToDestroy);
        }
    }

    public bool WillBeGppDestroy(ActorBase _actor)
    {
        return m_toDestroy.Contains(_actor);
    }

    /// <summary>
    /// Calls GppDestroy on every queued actor, then empties the queue.
    /// </summary>
    protected void _destroyDeffered()
    {
        if (m_toDestroy.Count > 0)
        {
            foreach (ActorBase actor in m_toDestroy)
            {
                actor.GppDestroy();
            }
            m_toDestroy.Clear();
        }
    }

    // Psychobot shock Observers
    public void RegisterObserver(IPsychobotShockListerner _listerner)
    {
        m_psychobotShockOberser.Add(_listerner);
    }

    public void UnregisterObserver(IPsychobotShockListerner _listerner)
    {
        m_psychobotShockOberser.Remove(_listerner);
    }

    public void NotifyPsychobotShockObservers(Psychobot _psy)
    {
        for ( int i = 0; i < m_psychobotShockOberser.Count; ++i )
        {
            m_psychobotShockOberser[i].OnShock(_psy);
        }
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<BtmBlockSwitch> Switches
    {
        get { return m_switches; }
    }

    public void AddSwitch(BtmBlockSwitch _switch)
    {
        m_switches.Add(_switch);
    }
    
    public void RegisterObserver(Observer<BtmBlockSwitch> _observer)
    {
        m_switchObservers.Add(_observer);
    }

    public void UnregisterObserver(Observer<BtmBlockSwitch> _observer)
    {
        m_switchObservers.Remove(_observer);
    }

    /// <summary>
    /// Iterates with foreach, so observers must not register or unregister during the notification,
    /// because a List enumerator fails on modification.
    /// </summary>
    public void NotifyObservers(BtmBlockSwitch _subject)
    {
        foreach (Observer<BtmBlockSwitch> observer in m_switchObservers)
        {
            observer.Notify(_subject);
        }
    }

    public void PlayerSpawnAdd(PlayerSpawn _spawn)
    {
        m_playerSpawns.Add(_spawn);
    }

    public int PlayerSpawnCount()
    {
        return m_playerSpawns.Count;
    }
    
    /// <summary>
    /// Iterates a copy because destroying a spawn may change m_playerSpawns. Spawns that evaluate
    /// to false in the bare truth test are skipped. Afterwards the list holds only _spawn, and
    /// nothing happens when the list was empty.
    /// </summary>
    public void PlayerSpawnEditorDestroyAllButThis(PlayerSpawn _spawn)
    {
        if (m_playerSpawns.Count > 0)
        {
            List<PlayerSpawn> playerSpawns = new List<PlayerSpawn>( m_playerSpawns );
            foreach (PlayerSpawn playerSpawn in playerSpawns)
            {
                if (
                        playerSpawn != _spawn &&
                        playerSpawn
                    )
                {
                    m_editor.EditorDestroyAt(playerSpawn.LayerID, playerSpawn.GlobalLiID, playerSpawn.GlobalCoID, null);
                }
            }

            // not required but its better to clear all references anyway.
            m_playerSpawns.Clear();

            // Add only the initial spawn point
            PlayerSpawnAdd(_spawn);
        }
    }

    public bool PlayerSpawnContainsPlayerId(PlayerSpawn.ePlayerID _id)
    {
        if ( m_playerSpawns.Count > 0)
        {
           foreach ( PlayerSpawn spawn in m_playerSpawns)
           {
               if (spawn.PlayerID == _id)
               {
                   return true;
               }
           }
        }

        return false;
    }

    public void PlayerSpawnRemove(PlayerSpawn _spawn)
    {
        m_playerSpawns.Remove(_spawn);
    }

    /// <summary>
    /// Any other spawn sharing the reference spawn's ID is reset to Undetermined. An Undetermined
    /// reference changes nothing.
    /// </summary>
    public void PlayerSpawnUndetermineConflictingSpawn(PlayerSpawn _referenceSpawn)
    {
        if (m_playerSpawns.Count > 0)
        {
            if (_referenceSpawn.PlayerID != PlayerSpawn.ePlayerID.Undetermined)
            {
                foreach (PlayerSpawn spawn in m_playerSpawns)
                {
                    if (spawn == _referenceSpawn)
                        continue;

                    if (spawn.PlayerID == _referenceSpawn.PlayerID)
                    {
                        spawn.PlayerID = PlayerSpawn.ePlayerID.Undetermined;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives an Undetermined spawn the first enum value, in Enum.GetValues order, that no other
    /// spawn uses. Example: if another spawn already holds the first value, the second is chosen.
    /// If every value is taken, the spawn stays Undetermined.
    /// </summary>
    public void PlayerSpawnAutoID(PlayerSpawn _referenceSpawn)
    {
        if (_referenceSpawn.PlayerID == PlayerSpawn.ePlayerID.Undetermined)
        {
            bool isPresent = false;
            Array values = Enum.GetValues(typeof(PlayerSpawn.ePlayerID));
            PlayerSpawn.ePlayerID playerID;

            foreach (PlayerSpawn.ePlayerID value in values)
            {
                if (value == PlayerSpawn.ePlayerID.Undetermined)
                {
                    continue;
                }

                isPresent = false;

                foreach (PlayerSpawn spawn in m_playerSpawns)
                {
                    if (
                            spawn == _referenceSpawn
                        )
                        continue;

                    if (spawn.PlayerID == value)
                    {
                        isPresent = true;
                        break;
                    }
                }

                if (!isPresent)
                {
                    playerID = value;
                    _referenceSpawn.PlayerID = playerID;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Steps a whole screen at a time from the given cell and returns the last existing screen
    /// before a gap or the grid edge. When both directions are zero the same screen repeats and the
    /// loop stops on it. Returns null if the start cell has no screen.
    /// </summary>
    public BtmLevelScreen GetLastScreenInDirection(int _globalLiID , int _globalCoID , int _dirx , int _diry)
    {
        BtmLevelScreen last = null;
        BtmLevelScreen screen = null;
        int li = _globalLiID;
        int co = _globalCoID;

        int dliscreen = _diry * FullScreenH;
        int dcoscreen = _dirx * FullScreenW;

        do
        {
            screen = GetScreenAtSafe(li, co);
            li += dliscreen;
            co += dcoscreen;
            if (screen != null)
            {
                if (last != screen)
                    last = screen;
                else
                    break;
            }
            else
            {
                break;
            }
        } while (screen != null);

        return last;
    }

    public delegate bool IsActorFilteredDelegate(ActorBase _actor);

    /// <summary>
    /// Walks cell by cell in one direction until an acceptable actor is found or no neighbouring
    /// screen remains. Rejected actors do not stop the walk: the excluded actor, any outside the
    /// range, and any the filter returns true for. The start cell is skipped by default. When the
    /// local cell leaves the screen it wraps to the opposite edge and the walk moves to the
    /// neighbouring screen.
    /// </summary>
    public ActorBase GetFirstActorInDirection(int _globalLiID , int _globalCoID , int _dirx , int _diry , ActorBase _exclude , int _maxRangeOrZero , IsActorFilteredDelegate _isFilterActorOrNil , bool _bExcludeStartPoint = true , bool _bExludePlayerLayer = false , ActorBase _originActorOrNil = null)
    {
        ActorBase actor = null;

        if (_dirx == 0 && _diry == 0)
            return null;

        if(_bExcludeStartPoint)
        {
            _globalLiID += _diry;
            _globalCoID += _dirx;
        }

        BtmLevelScreen screen = GetScreenAtSafe(_globalLiID,_globalCoID);
        BtmCellID localCell;
        BtmGridUtil.GlobalCellIDtoLocalCellID(this,_globalCoID,_globalLiID, out localCell);
        bool bChangeScreen = false;

        while(screen != null && actor == null)
        {
            // With an origin actor, the cell and its two perpendicular neighbours are tested, so a
            // ray from a wide actor is caught. Example: for a step of (1,0) lines y+1 and y-1 of
            // the same column are checked. An actor counts only if OverlapRay accepts it with 0.05
            // tolerance.
            if(_originActorOrNil != null)
            {
                actor = screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, localCell.y, localCell.x);
                if (actor != null && !actor.OverlapRay(_originActorOrNil, _dirx, _diry, 0.05f))
                    actor = null;

                if(actor == null)
                {
                    actor = screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, localCell.y + _dirx, localCell.x + _diry);
                    if (actor != null && !actor.OverlapRay(_originActorOrNil,_dirx,_diry, 0.05f))
                        actor = null;
                }
                if (actor == null)
                {
                    actor = screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, localCell.y - _dirx, localCell.x - _diry);
                    if (actor != null && !actor.OverlapRay(_originActorOrNil,_dirx,_diry, 0.05f))
                        actor = null;
                }
            }
            else
            {
                actor = screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, localCell.y, localCell.x);
            }
            
            if (actor == null && !_bExludePlayerLayer)
                actor = screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Player, localCell.y, localCell.x);

            if (actor != null)
            {
                if (actor == _exclude)
                    actor = null;

                if(actor != null)
                {
                    if (_maxRangeOrZero > 0 && Mathf.Abs((_globalLiID - actor.GlobalLiID) * _diry) + Mathf.Abs((_globalCoID - actor.GlobalCoID) * _dirx) > _maxRangeOrZero)
                        actor = null;
                }

                if (actor != null && _isFilterActorOrNil != null)
                {
                    if (_isFilterActorOrNil(actor))
                        actor = null;
                }
            }

            if (actor == null)
            {
                localCell.x += _dirx;
                localCell.y += _diry;
                if (localCell.x < 0)
                {
                    bChangeScreen = true;
                    localCell.x = FullScreenW - 1;
                }
                else if (localCell.x >= FullScreenW)
                {
                    bChangeScreen = true;
                    localCell.x = 0;
                }
                if (localCell.y < 0)
                {
                    bChangeScreen = true;
                    localCell.y = FullScreenH - 1;
                }
                else if (localCell.y >= FullScreenH)
                {
                    bChangeScreen = true;
                    localCell.y = 0;
                }

                if(bChangeScreen)
                {
                    screen = GetNeighbourScreen(screen, _dirx, _diry);
                    bChangeScreen = false;
                }

            }
        }

        return actor;
    }

    /// <summary>
    /// Uses the grid's safe accessor for the screen offset by the direction.
    /// </summary>
    public BtmLevelScreen GetNeighbourScreen(BtmLevelScreen _screen , int _dirx , int _diry)
    {
        return m_screenGrid.GetElemAtSafe(_screen.ID.y + _diry, _screen.ID.x + _dirx);
    }

    /// <summary>
    /// Skipped while input is paused or the editor is active. A new press focuses the physics actor
    /// picked under the pointer if it needs focus. A press elsewhere does not clear the current
    /// focus. The holder gets OnInputFocusUpdate every frame.
    /// </summary>
    protected void _updateInputFocus()
    {
        if (Manager.input.paused)
            return;

        if(IsInEditMode())
            return;

        if (Manager.input.InputJustDown)
        {
            ActorBase actor = GetIsometricActorAt(BtmLayer.eBtmLayerType.BLT_Physics,Manager.input.InputWorldPositionX,Manager.input.InputWorldPositionY);
            if (actor != null && actor.NeedInputFocus())
            {
                _setInputFocus(actor);
            }
        }
        if(m_actorInputFocus != null)
        {
            m_actorInputFocus.OnInputFocusUpdate();
        }
    }

    /// <summary>
    /// Minimums start at the largest vector and maximums at the smallest so the first screen
    /// replaces them. The ID fields record which screen set each extreme. With no screens counted
    /// the bounds stay inverted and the IDs keep their previous values. The current screen is
    /// always counted even when editor-empty.
    /// </summary>
    protected void _recomputeBounds(bool _bForce , bool _bExcludeEmptyScreen = false)
    {
        if (m_bBoundsDirty || _bForce)
        {
            m_boundMax = BtmUtil.MinVector2;
            m_boundMin = BtmUtil.MaxVector2;

            for (int li = 0; li < 100; ++li)
            {
                for (int co = 0; co < 100; ++co)
                {
                    BtmLevelScreen screen = m_screenGrid.GetElemAt(li, co);
                    if (screen != null)
                    {
                        if (_bExcludeEmptyScreen && screen.EditorEmpty && screen != CurrentScreen)
                            continue;

                        Vector2 localMin = screen.GetMinBounds();
                        Vector2 localMax = screen.GetMaxBounds();
                        if (localMin.x < m_boundMin.x)
                        {
                            m_boundMin.x = localMin.x;
                            m_boundMinID.x = screen.ID.x;
                        }
                        if (localMin.y < m_boundMin.y)
                        {
                            m_boundMin.y = localMin.y;
                            m_boundMinID.y = screen.ID.y;
                        }
                        if (localMax.x > m_boundMax.x)
                        {
                            m_boundMax.x = localMax.x;
                            m_boundMaxID.x = screen.ID.x;
                        }
                        if (localMax.y > m_boundMax.y)
                        {
                            m_boundMax.y = localMax.y;
                            m_boundMaxID.y = screen.ID.y;
                        }
                    }
                }
            }
            m_bBoundsDirty = false;
        }
    }

    /// <summary>
    /// Edit toggling by key is only for community levels in editor contexts and not while a menu
    /// listens. F5, Tab or the toggle action switch between edit and Test, and F6 between edit and
    /// Play. NextLevelMode is read from the editor's state after the toggle.
    /// </summary>
    protected void _checkInput()
    {
        if (Type == LevelType.GamePackage)
            return;

        if (CanEdit == false)
            return;

        if (Manager.input.ListenerType == InputListenerType.Menu)
            return;

        if (Input.GetKeyDown(KeyCode.F5) || 
            Input.GetKeyDown(KeyCode.Tab) ||
            Manager.action.toggleEdit.isPressed)
        {
            m_editor.ToggleEdit(LevelMode.Test);
            if (m_editor.Active)
                m_main.NextLevelMode = LevelMode.Edit;
            else
                m_main.NextLevelMode = LevelMode.Test;
        }
        else if (Input.GetKeyDown(KeyCode.F6))
        {
            m_editor.ToggleEdit(LevelMode.Play);
            if (m_editor.Active)
                m_main.NextLevelMode = LevelMode.Edit;
            else
                m_main.NextLevelMode = LevelMode.Play;
        }
    }

    /// <summary>
    /// Play needs at least one spawn. Otherwise, in EditorCreate, the next LateUpdate runs
    /// CheckIntegrity, which in that context reports only the missing spawn.
    /// </summary>
    public bool CanEnterPlayMode()
    {
        if (PlayerSpawnCount() > 0)
        {
            return true;
        }

        if (Context == LevelContext.EditorCreate )
        {
            m_bCheckIntegrityThisFrame = true;
        }

        return false;
    }

    /// <summary>
    /// Entering play is refused without a spawn. Otherwise the next mode follows the editor's state
    /// after the toggle: Edit if it became active, else Play or Test as asked.
    /// </summary>
    public void ToggleEdit(bool _bPlay)
    {
        if (_bPlay && !CanEnterPlayMode())
            return;

        if (m_editor != null)
        {
            m_editor.ToggleEdit(BtmLevel.LevelMode.Play);
            if (m_editor.Active)
                m_main.NextLevelMode = LevelMode.Edit;
            else
                m_main.NextLevelMode = _bPlay ? LevelMode.Play : LevelMode.Test;
        }
    }

    /// <summary>
    /// Toggles the editor without updating NextLevelMode. CheckIntegrity uses this after a failed
    /// validation.
    /// </summary>
    public void ToggleEdit()
    {
        if (m_editor != null)
        {
            m_editor.ToggleEdit(BtmLevel.LevelMode.Play);
        }
    }

    /// <summary>
    /// Returns the existing screen at that cell if there is one, so repeated calls are harmless.
    /// Note the column-first argument order, unlike the grid's line-first calls.
    /// </summary>
    protected BtmLevelScreen _createScreenAt(int _co, int _li)
    {
        BtmLevelScreen screen = m_screenGrid.GetElemAt(_li, _co);
        if (screen == null)
        {
            screen = new BtmLevelScreen(this, _co, _li);
            m_screenGrid.SetElemAt(screen, _li, _co);
        }
        return screen;
    }

    protected void _centerCamera()
    {
        m_mainCamera.CenterOnScreen(m_currentScreen, 0.0f);
    }

    /// <summary>
    /// ChangeScreen already centers the camera; non-instant requests do nothing here.
    /// </summary>
    protected void _setNextScene(BtmLevelScreen _nextScreen, bool _bInstant)
    {
        if (_nextScreen == null || _nextScreen == m_currentScreen)
            return;

        if (_bInstant)
        {
            ChangeScreen(_nextScreen, true);
            _centerCamera();
        }
    }

    /// <summary>
    /// Destroys every child object under the level root immediately.
    /// </summary>
    protected void _destroyContent()
    {
        m_transformRoot.destroyChildrenImmediate();
    }

    protected void _destroyManager()
    {
        m_blockManager.Dispose();
        m_slimeGroundStickManager.Dispose();
        m_switchLinkFeedbackManager.Destroy();
    }

    /// <summary>
    /// Order matters here. The void setters also overwrite the save void sizes. DepthSorter learns
    /// the full screen size before any screen is built. A fresh editor replaces any earlier one.
    /// Voids are created in a second pass that runs only after every screen has loaded. Without
    /// saved screens a default screen of the save size is built. m_bLoading turns false before a
    /// current screen is chosen: the first screen in line order, or a new one at (0,0).
    /// </summary>
    public void Load(Factory.Data.Level _data)
    {
        m_bLoading = true;

        workshopId = _data.workshopId;
        title = _data.title;
        description = _data.description;
        goal = _data.goal;
        CustomBackgroundMusicID = _data.customBackgroundMusicID;
        m_screenW = _data.screenw;
        m_screenH = _data.screenh;
        ScreenVoidWidth = _data.voidw;
        ScreenVoidHeight = _data.voidh;

        GroundSkin = _data.groundSkin;
        SubSkinID = _data.subGroundSkin;

        m_lastEditedScreenLiID = _data.editScrLi;
        m_lastEditedScreenCoID = _data.editScrCo;

        m_inventoryMaxSize = _data.inventorySize;

        MovePar = _data.movePar;

        VersionNumber = _data.version;

        BtmGameplayTable.Current.m_defaultBackgroundPalette.ApplyPlayGroundBackgroundColors(GroundSkin, SubSkinID, true);

        _onScreenSizeDetermined();
        
        m_editor = new BtmEditor(this, m_mode == LevelMode.Edit);

        if(_data.screens != null)
        {
            foreach(Factory.Data.Screen sdata in _data.screens)
            {
                BtmLevelScreen screen = _createScreenAt(sdata.co, sdata.li);
                screen.Load(sdata);
            }
        }
        else
        {
            CreateDefaultScreen(ScreenWforSave, ScreenHforSave);
        }

        // pre create void screens
        if (_data.screens != null)
        {
            foreach (Factory.Data.Screen sdata in _data.screens)
            {
                _createScreenAt(sdata.co, sdata.li).CreateVoid();
            }
        }

        m_bLoading = false;

        if (CurrentScreen == null)
        {
            BtmLevelScreen screen = _getFirstScreen();
            if (screen == null)
                screen = _createScreenAt(0, 0);

            ChangeScreen(screen, true);
        }

        _recomputeBounds(true);
    }

    /// <summary>
    /// Writes the save dimensions rather than the live ones, the in-game inventory size rather than
    /// the editor's, and the class version constant. Only screens reporting RequireSave are stored,
    /// in the grid's scan order.
    /// </summary>
    public void Save(Factory.Data.Level _data)
    {
        _data.workshopId = workshopId;
        _data.title = title;
        _data.description = description;
        _data.goal = goal;
        _data.customBackgroundMusicID = CustomBackgroundMusicID;
        _data.screenw = ScreenWforSave;
        _data.screenh = ScreenHforSave;
        _data.voidw = ScreenVoidWidthForSave;
        _data.voidh = ScreenVoidHeightForSave;
        _data.groundSkin = GroundSkin;
        _data.subGroundSkin = SubSkinID;
        _data.editScrLi = m_lastEditedScreenLiID;
        _data.editScrCo = m_lastEditedScreenCoID;
        _data.inventorySize = InventoryMaxSizeInGame;
        _data.movePar = MovePar;
        _data.version = LevelVersionNumber;

        List<Factory.Data.Screen> screenList = new List<Factory.Data.Screen>();
        for (int li = 0; li < 100; ++li)
        {
            for (int co = 0; co < 100; ++co)
            {
                BtmLevelScreen screen = GetScreenAt(co, li);
                if (screen == null)
                    continue;

                if (!screen.RequireSave)
                    continue;

                Factory.Data.Screen sdata = new Factory.Data.Screen();
                screenList.Add(sdata);
                screen.Save(sdata);
            }
        }

        _data.screens = screenList.ToArray();
    }

    /// <summary>
    /// Clears blockers left from the previous session. In Edit mode it reopens the last edited
    /// screen, ignored when none was recorded, and stops music. Otherwise it starts the level's
    /// track and ambient lists. Labels are cleared only when a label manager exists.
    /// </summary>
    public void OnLevelLoaded()
    {
        m_inputBlockers.Clear();

        m_editor.OnLevelLoaded();

        if (m_mode == LevelMode.Edit)
        {
            BtmLevelScreen screen = GetScreenAtLocalIDSafe(m_lastEditedScreenLiID, m_lastEditedScreenCoID);
            ChangeScreen(screen, true);
            Manager.audio.MusicPlayer.StopTrack();
        }
        else
        {
            Manager.audio.MusicPlayer.PlayTracklist(this);
            Manager.audio.MusicPlayer.PlayAmbiantTracklist(this);
        }

        IngameLabelManager labelManager = Manager.ingameLabel;
        if (labelManager)
            labelManager.ClearAll();
    }

    /// <summary>
    /// Row-major scan: the lowest line first, then the lowest column.
    /// </summary>
    protected BtmLevelScreen _getFirstScreen()
    {
        for (int li = 0; li < 100; ++li)
        {
            for (int co = 0; co < 100; ++co)
            {
                BtmLevelScreen screen = m_screenGrid.GetElemAt(li, co);
                if (screen != null)
                {
                    return screen;
                }
            }
        }
        return null;
    }

    protected void _onScreenSizeDetermined()
    {
        DepthSorter.ChangeScreenSize(FullScreenW, FullScreenH);
    }

    /// <summary>
    /// Asks every non-null physics-layer block in every screen to run CheckGroupAffect.
    /// </summary>
    public void CheckGroupAffect()
    {
        for (int li = 0; li < 100; ++li)
        {
            for (int co = 0; co < 100; ++co)
            {
                BtmLevelScreen screen = GetScreenAt(co, li);
                if (screen == null)
                    continue;

                BtmLayer layer = screen.GetLayer(BtmLayer.eBtmLayerType.BLT_Physics);
                foreach (BtmBlockBase actor in layer.Grid)
                {
                    if (actor == null)
                    {
                        continue;
                    }
                    actor.CheckGroupAffect();
                }
            }
        }
    }

    /// <summary>
    /// Also records the player as grid-aligned this frame with zero direction and unknown state.
    /// Listeners are then called in registration order.
    /// </summary>
    public void NotifyPlayerGridAlign(Psychobot _psychobot, int _li, int _co)
    {
        AddActorGridAlignedThisFrame(_psychobot, 0, 0, BtmBlockBase.eBlockState.BS_Unkown);

        for (int i = 0; i < m_playerGridAlignedListeners.Count; ++i)
        {
            IPlayerGridAlignedListerner playerGridAlignedListerner = m_playerGridAlignedListeners[i];
            playerGridAlignedListerner.OnPlayerGridAlign(_psychobot, _li, _co);
        }
    }

    public void Register(IPlayerGridAlignedListerner _playerGridAlignedListerner)
    {
        m_playerGridAlignedListeners.Add(_playerGridAlignedListerner);
    }

    public void UnRegister(IPlayerGridAlignedListerner _playerGridAlignedListerner)
    {
        m_playerGridAlignedListeners.Remove(_playerGridAlignedListerner);
    }

    public void IncreaseMoveCount(int amount )
    {
        m_moveCount += amount;
    }
    
    /// <summary>
    /// Adds 10000 moves. With any MovePar below that, MoveParDone is false afterwards.
    /// </summary>
    public void IncreaseMoveHack()
    {
        IncreaseMoveCount(10000);
    }
    
    public int MoveCount
    {
        get
        {
            return m_moveCount;
        }
    }

    /// <summary>
    /// Afterwards the screen grid and editor are null, so the level cannot be used again. The
    /// static tac callbacks are cleared last.
    /// </summary>
    public void Dispose()
    {
        Manager.audio.MusicPlayer.StopAmbiantTrack();
        _destroyContent();
        _destroyManager();
        m_editor.Destroy();
        m_editor = null;
        m_screenGrid = null;

        clearTacUpdateCallback();
    }

    /// <summary>
    /// Example: MovePar 20, MoveCount 18 and all memory blocks gives true. A MoveCount of 0, or the
    /// default MovePar of -1, always gives false.
    /// </summary>
    public bool MoveParDone
    {
        get
        {
            return MoveCount > 0 && MoveCount <= MovePar && (Player.Inventory.HasAllMemoryBlocks() ||Player.Inventory.HasBonusKey());
        }
    }

    /// <summary>
    /// Only in edit mode; the portal manager's GUI is drawn between the label manager's Begin and
    /// End when it exists.
    /// </summary>
    public void onGUI()
    {
        if (IsInEditMode())
        {
            IngameLabelManager labelManager = Manager.ingameLabel;
            if (labelManager)
                labelManager.Begin();

            m_portalManager.onGUI();
            
            if (labelManager)
                labelManager.End();
        }
        
    }

    /// <summary>
    /// Every state except Unactive counts, so a Finished level is still activated.
    /// </summary>
    public bool Activated
    {
        get
        {
            return !( m_levelState == LevelState.Unactive );
        }
    }

    /// <summary>
    /// The switch to Active happens in the next LateUpdate, and only if the level is not already
    /// activated, so a Finished level is not sent back to Active.
    /// </summary>
    public void ActivateThisFrame()
    {
        m_activateThisFrame = true;
    }

    /// <summary>
    /// Duplicates are ignored.
    /// </summary>
    public void RegisterPipeShakeListener(BtmBlockTrigger _listener)
    {
        if (!m_pipeShakeListeners.Contains(_listener))
        {
            m_pipeShakeListeners.Add(_listener);
        }
    }

    public void UnregisterPipeShakeListener(BtmBlockTrigger _listener)
    {
        m_pipeShakeListeners.Remove(_listener);
    }

    public void PipeShake(BtmBlockPipe _pipe)
    {
        if (m_pipeShakeListeners.Count > 0)
        {
            foreach (BtmBlockTrigger listener in m_pipeShakeListeners)
            {
                listener.OnPipeShake(_pipe);
            }
        }
    }

    /// <summary>
    /// Duplicates are ignored. Outside EditorCreate, CheckIntegrity needs at least one exit.
    /// </summary>
    public void RegisterExit(ActorBase _exit)
    {
        if (!m_exits.Contains(_exit))
        {
            m_exits.Add(_exit);
        }
    }

    public void UnregisterExit(ActorBase _exit)
    {
        m_exits.Remove(_exit);
    }

    /// <summary>
    /// On failure the context drops back to EditorCreate, the editor is toggled and the collected
    /// messages are shown.
    /// </summary>
    private void CheckIntegrity()
    {
        List<string> errorList = new List<string>();
        if (!CheckIntegrity(ref errorList))
        {
            // Put the level on Edit mode
            Context = LevelContext.EditorCreate;
            ToggleEdit();

            // Display a modal for this purpose.
            Manager.communityMenu.showValidationErrors(errorList.ToArray());
        }
    }

    /// <summary>
    /// Player-facing name of a goal, used inside the validation messages.
    /// </summary>
    private string _friendlyGoal(LevelGoal _goal)
    {
        switch (_goal)
        {
            case LevelGoal.None: 
                return "Reach the exit";

            case LevelGoal.BigMama:
                return "Defeat Big Mama";

            case LevelGoal.BonusKey:
                return "Collect the Bonus Key";

            case LevelGoal.MemoryBlocks:
                return "Collect 3 Memory Blocks";

            default:
                return "<unknown>";
        }
    }
    
    /// <summary>
    /// Collects every problem instead of stopping at the first. In EditorCreate only the spawn
    /// check applies. Then come the goal-specific checks, the cross checks for stray memory or key
    /// blocks, and the portal manager's own checks, which may add messages. Example: goal BonusKey
    /// with a key and one memory block fails with a single message about memory blocks.
    /// </summary>
    private bool CheckIntegrity(ref List<string> _errorList)
    {
        bool result = true;
        _errorList.Clear();
        
        if (m_playerSpawns.Count == 0)
        {
            result = false;
            _errorList.Add("No start spawn point found! Please add one.");
        }

        if (Context == LevelContext.EditorCreate)
        {
            return result;
        }
         
        if (m_exits.Count == 0)
        {
            result = false;
            _errorList.Add("No exit portal found! Please add at least one portal or collector revealing exit.");
        }

        bool hasMemoryBlock = HasMemoryBlock();
        bool hasKey = HasKey;

        string friendlyGoal = _friendlyGoal(goal);
        switch (goal)
        {
            case LevelGoal.MemoryBlocks:
                // One message per empty slot, numbered 1 to 3.
                for (int i = 0; i < m_memoryBlocks.Length; i++)
                {
                    if (m_memoryBlocks[i] == null)
                    {
                        result = false;
                        _errorList.Add(string.Format("Missing the Memory Block no {0}/3. Please make sure all memory blocks are in the level.", i + 1));
                    }
                }
                break;

            case LevelGoal.BonusKey:
                if (!hasKey)
                {
                    result = false;
                    _errorList.Add(string.Format("The  goal of the level is set to '{0}', but NO Key Block was found. Please add that block in the level or change the goal on the Floppy menu.", friendlyGoal));
                }
                break;

            case LevelGoal.BigMama:
                if (BtmBlockManager.BigMamaCount == 0)
                {
                    result = false;
                    _errorList.Add(string.Format("The  goal of the level is set to '{0}', but NO Big Mama was found. Please add that Mama in the level or change the goal on the Floppy menu.", friendlyGoal));
                }
                break;


        }

        if (hasMemoryBlock && goal != LevelGoal.MemoryBlocks)
        {
            result = false;
            _errorList.Add(string.Format("The  goal of the level is set to '{0}', but Memory Blocks were found. Please remove Memory Block(s) or change the goal on the Floppy menu.", friendlyGoal));
        }
        if (hasKey && goal != LevelGoal.BonusKey)
        {
            result = false;
            _errorList.Add(string.Format("The  goal of the level is set to '{0}', but a Key Block was found. Please remove that block or change the goal on the Floppy menu.", friendlyGoal));
        }
        if (!m_portalManager.CheckIntegrity(ref _errorList))
        {
            result = false;
        }

        return result;
    }

    private bool HasMemoryBlock()
    {
        for (int i = 0; i < m_memoryBlocks.Length; i++)
        {
            if (m_memoryBlocks[i] != null)
            {
                return true;
            }
        }
        return false;
    }

    internal void OnLoadExtractTag(ActorBase actor)
    {

    }

    /// <summary>
    /// Edit starts the editor active when it is created. DebugRepositionnateOnFirstEmptyBlock works
    /// in any mode but Play.
    /// </summary>
    public enum LevelMode
    {
        Play = 0,
        Test = 1,
        Edit = 2,
    }

    /// <summary>
    /// Unactive is the default and the only state for which Activated is false.
    /// </summary>
    public enum LevelState
    {
        Unactive = 0,
        Active = 1,
        Finished = 2,
    }

    /// <summary>
    /// GamePackage levels ignore the edit keys in _checkInput.
    /// </summary>
    public enum LevelType
    {
        GamePackage = 0,
        Community = 1,
    }

    public delegate void TacLateUpdate();
    public delegate void TacUpdate();
}
