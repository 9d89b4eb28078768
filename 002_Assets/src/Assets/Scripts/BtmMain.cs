/*
 * Singleton component that runs the game's level lifecycle and its menus. Awake publishes the
 * instance. Start loads the save, builds the camera, HUD, player manager and shield manager, then
 * preloads the title menu. Levels come from packaged TextAssets or community files, load through
 * BtmLevelFactory and announce themselves through the static Action events; Play and Test levels
 * stay hidden for two frames before they activate. Progress is saved when a chapter level or a
 * community level starts or finishes, and the main, pause and level-end menus are additive
 * LoadableScenes driven by coroutines and pauseState.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BtmMain :MonoBehaviour
{

	// PUBLIC 

	public RejectArrows				TempRejectArrows;
	/// <summary>
	/// Frame interval for the forced collection in LateUpdate; 0 or less turns it off. With 30, it
	/// runs whenever Time.frameCount is a multiple of 30.
	/// </summary>
	public int						m_GarbageCollectingFreq = 30;
	public BtmLayerPalette			m_editorLayerPalette;
	public BtmGameplayTable			m_gameplayTable;
	public TextMesh					m_textMeshDebug;
	public TextMesh					m_PrefabText;
	/// <summary>
	/// When false, LevelFadeIn and LevelFadeOut do nothing.
	/// </summary>
	public bool						levelFade = true;
	public float					levelFadeDuration = 1;
	public Color					levelFadeColor = Color.black;

	public UILabel 					levelTitle;
	[Multiline]
	public string					levelTitleFormat;
	public AnimationGroup			levelTitleAnim;
	
	public BtmCamera				m_MainCamera;
	public BtmRewind				m_Rewind;

	/// <summary>
	/// Valid only after init1 has created m_levelDataRoot.
	/// </summary>
	public Transform LevelRootTR { get { return m_levelDataRoot.transform; } }
	/// <summary>
	/// Null until Awake has run.
	/// </summary>
	public static BtmMain Instance { get { return m_Instance; } }
	static protected BtmMain m_Instance = null;

	public BtmHud Hud { get { return m_hud; } }
	
	public BtmLevel Level { get { return m_level; } }
	public Psychobot MainPlayer { get { return m_playerManager.CurrentPlayer; } }
	public RejectCanonShieldManager RejectCanonShieldManager { get { return m_canonRejectShieldManager; } }
	
	public BtmPlayerManager PlayerManager								{ get { return m_playerManager; } }

	public BtmCamera MainCamera { get { return m_camera; } }

	/// <summary>
	/// Write-only; it sets the mode that the next deferred reload in LateUpdate uses.
	/// </summary>
	public BtmLevel.LevelMode NextLevelMode
	{
		set { m_levelMode = value; }
	}

	public BtmGameplayTable GameplayTable { get { return m_gameplayTable; } }

	
	// STATIC 

	public static Action onLevelLoading;
	/// <summary>
	/// For Edit levels this is raised at once; for Play and Test levels it is raised from Update
	/// two frames after the load.
	/// </summary>
	public static Action onLevelLoaded;
	public static Action onLevelUnloaded;

	public static Action onEnterPlayMode;
	public static Action onEnterEditMode;

	public static Action onPreLinkPipe;
	public static Action onPostLinkPipe;

	public static Action<LevelInfo, BtmAlimentaryStack, BtmLevel> onLevelFinished;

	public static Action<ActorBase> onCollectBlock;

	public static Action onEnterMainMenu;
	public static Action onExitMainMenu;

	
	// PRIVATE 

	private void Awake()
	{
		// Set in Awake so that other components can reach Instance in their own Start.
		m_Instance = this;
	}

	private void Start()
	{
		UnityEngine.Debug.Log("Start Main ({0}, {1:u})".format(versionInfo.versionNumber, DateTime.Now));

		// Order matters: init1 creates the camera and HUD that later steps and Update use, and
		// init3 creates the managers that the level callbacks call.
		init1();
		init2();
		init3();

		postInit();
	}

	private void init1()
	{
		// The save is loaded before anything else, so progress lookups and the menu see stored
		// data.
		BtmGameSave.load(GameplayTable.m_defaultChapters, GameplayTable.achievements);

		// Container for the level's objects; it is deactivated while a Play or Test level waits to
		// activate.
		m_levelDataRoot = new GameObject("lvl_root");

		m_camera = m_MainCamera;
		m_camera.Init(this);
		
		m_hud = new BtmHud(this, m_camera);

		// Provisional 17 by 11 size; _onLevelLoading resizes the camera to each level's playable
		// size.
		m_camera.AdjustSize(m_hud, 17, 11);

		m_depthSorter = new DepthSorter(this);
	}

	private void init2()
	{
		Application.targetFrameRate = 60;
		m_shaderTweaker = GetComponent<ShaderTweaker>();
	}

	private void init3()
	{
		m_playerManager = new BtmPlayerManager(this);
		m_canonRejectShieldManager = new RejectCanonShieldManager(this);
	}

	private void postInit()
	{
		// Only loads the title menu scene; activateMainMenu shows it later.
		preloadMainMenu(MainMenuScreen.Title);
	}

	private void OnApplicationQuit()
	{
		UnityEngine.Debug.Log("OnApplicationQuit");
		BtmGameSave.save();
	}

	private void OnDestroy()
	{
	}

	private void Update()
	{
		// Reapplied every frame, not only in init2.
		Application.targetFrameRate = 60;

		// Input is updated first, so the camera, HUD and level all see this frame's input.
		Manager.input.update(Time.deltaTime);

		m_camera.Update();
		m_hud.Update();

		if (m_level != null)
		{
			// loadLevelInternal sets 2 for Play and Test. The first Update lowers it to 1, the
			// second to 0 and activates the root and level and raises onLevelLoaded;
			// m_level.Update runs from the third Update.
			if (m_numFrameBeforeActivateLevel > 0)
			{
				m_numFrameBeforeActivateLevel--;
				if (m_numFrameBeforeActivateLevel == 0)
				{
					m_levelDataRoot.SetActive(true);
				
					m_level.ActivateThisFrame();
					
					_onLevelLoaded();
				}
			}
			else
			{
				// activate feedback system
				Manager.feedback.SkipOneshotAndStartLoop = false;
				
				// loadLevelInternal set SkipOneshotAndStartLoop to true; it is cleared once the
				// level is live.
				m_level.Update();
			}
		}
		else
		{
			Manager.feedback.SkipOneshotAndStartLoop = false;
		}
	}

	private void LateUpdate()
	{
		if (m_shaderTweaker != null)
		{
			m_shaderTweaker.UpdateTimers();
		}

		if (m_level != null && m_level.CurrentScreen != null && AndroidDebug.allowLevelLateUpdate)
		{
			m_level.LateUpdate();
			
			// Requests from HotReloadLoadLevel or ExitEditModeDeferred are served here, after the
			// level's own LateUpdate, by reloading the same file in m_levelMode.
			if (m_bHotReload == true || m_bHotEditorExit == true)
			{
				m_bHotReload = false;

				// keep level mode
				BtmCellID screenID = m_level.CurrentScreen.ID;
				// This destroys and recreates m_level, so the screen ID was read beforehand.
				reloadLevelInternal(m_levelMode);

				// force current screen
				BtmLevelScreen screen = m_level.GetScreenAtLocalIDSafe(screenID);
				m_level.ChangeScreen(screen); // never mind it may not be the good screen
				
				if (m_bHotEditorExit == true)
				{
					m_bHotEditorExit = false;
					// The exit request goes to the new level with the stored mode.
					m_level.ExitEditModeDeferred(m_levelMode);
				}
			}
		}

		if (m_GarbageCollectingFreq > 0 && AndroidDebug.allowGarbageCollect && Time.frameCount % m_GarbageCollectingFreq == 0)
		{
			System.GC.Collect();
		}
	}

	/// <summary>
	/// Destroys any current level directly, without the unload callbacks; callers that need them
	/// (CreateNewLevel, loadLevelInternal) call UnloadLevel first.
	/// </summary>
	public void CreateDefaultLevel(BtmLevel.LevelMode _startMode, BtmLevel.LevelType _type, BtmBlockPalette.PaletteSlot _skin = BtmBlockPalette.PaletteSlot.VoidMecanic, int _subSkin = 0)
	{
		if (m_level != null)
		{
			m_level.Destroy();
			m_level = null;
		}
		
		// create level
		m_level = new BtmLevel(this, m_camera, m_levelDataRoot, _startMode, _type, _skin, _subSkin);
	}
	/// <summary>
	/// Builds an empty level in Edit mode with 3-screen void margins and one default screen,
	/// creates its editor, and raises both load events at once.
	/// </summary>
	public void CreateNewLevel(BtmLevel.LevelType _type, System.IO.FileInfo _file, string _title, LevelScreenSize _screenSize = LevelScreenSize.Medium, BtmBlockPalette.PaletteSlot _skin = BtmBlockPalette.PaletteSlot.VoidMecanic, int _subSkin = 0)
	{
		UnloadLevel();
		
		CreateDefaultLevel(BtmLevel.LevelMode.Edit, _type, _skin, _subSkin);
		m_level.Context = LevelContext.EditorCreate;
		
		m_level.communityFile = _file;
		m_level.title = _title;
		m_level.ScreenVoidWidth = 3; // added void screen for new levels
		m_level.ScreenVoidWidthForSave = 3;
		m_level.ScreenVoidHeight = 3;
		m_level.ScreenVoidHeightForSave = 3;
		m_level.screenSize = _screenSize;
		m_level.CreateDefaultScreen(m_level.ScreenWforSave, m_level.ScreenHforSave);

		m_level.CreateEditor();

		// Edit levels skip the activation delay, so Update goes straight to m_level.Update.
		m_numFrameBeforeActivateLevel = 0;
		_onLevelLoading();
		_onLevelLoaded();
	}
	
	
	/// <summary>
	/// Does nothing when no level is loaded.
	/// </summary>
	public void ReloadLevel(BtmLevel.LevelMode _mode, bool _bReloadFeedback = false)
	{
		if (m_level != null)
		{
			reloadLevelInternal(_mode, _bReloadFeedback);
		}
	}

	/// <summary>
	/// Reloads from the packaged TextAsset when the level has one, otherwise from its community
	/// file, and keeps the same Context.
	/// </summary>
	private void reloadLevelInternal(BtmLevel.LevelMode _startMode, bool _bReloadFeedback = false)
	{
		if (m_level.packageFile)
			LoadLevel(m_level.packageFile, _startMode, _bReloadFeedback, m_level.Context);
		else
			LoadLevel(m_level.communityFile, _startMode, _bReloadFeedback, m_level.Context);
	}

	/// <summary>
	/// Puts the level in the Finished state and fades. It records the result in the chapter profile
	/// or the community save, raises onLevelFinished and shows the level-end menu.
	/// </summary>
	public void LevelFinished()
	{
		// state
		m_level.GoToState(BtmLevel.LevelState.Finished);
		
		LevelFadeIn(false);

		LevelInfo levelInfo = getLevelInfo();

		// if game
		if (m_chapter != null)
		{
			// save level finished
			BtmGameProfile.current.onLevelFinished(levelInfo, MainPlayer.Inventory, m_level);

			// save
			BtmGameSave.save();
		}
		// if community
		else if (m_level.Context == LevelContext.CommunityPlay)
		{
			// save level finished
			BtmGameSave.onCommunityLevelFinished(m_level, MainPlayer.Inventory);

			// save
			BtmGameSave.save();
		}

		// callback
		if (onLevelFinished != null)
		{
			onLevelFinished(levelInfo, MainPlayer.Inventory, m_level);
		}

		// ui
		if (m_level.Context == LevelContext.EditorValidateForPublishing)
		{
			loadLevelEndMenu(levelInfo, MainPlayer.Inventory);
		}
		else
		{
			loadLevelEndMenu(levelInfo, MainPlayer.Inventory);
		}
	}

	public void LevelFadeOut(bool _instant = false)
	{
		if (levelFade)
		{
			// Instant fades pass a duration of 0 to the camera.
			MainCamera.FadeOut(_instant ? 0 : levelFadeDuration, null, levelFadeColor);
		}
	}
	public void LevelFadeIn(bool _instant = false)
	{
		if (levelFade)
		{
			MainCamera.FadeIn(_instant ? 0 : levelFadeDuration, null, levelFadeColor); 
		}
	}

	/// <summary>
	/// True when no level is loaded; with a level, only true while it is Active and no player has a
	/// portal grabbed.
	/// </summary>
	public bool CanUndoUntilLastKeyFrame()
	{
		if (Level != null)
		{
			if (Level.State != BtmLevel.LevelState.Active)
			{
				return false;
			}
			if (PlayerManager.AnyPlayerPortalGrabbed)
			{
				return false;
			}
		}

		return true;
	}

	public void LevelStartSequenceShowTitle()
	{
		levelTitle.text = GetLevelTitle();
		levelTitleAnim.play(false, false);
	}

	public string GetLevelTitle()
	{
		return GetLevelTitle(levelTitleFormat);
	}

	/// <summary>
	/// Non-chapter levels return the raw title. For a chapter level at levelIndex 2, the chapter's
	/// levelLabelFormat gets 3 as {0}; that label and the title then fill _format's {0} and {1}.
	/// </summary>
	public string GetLevelTitle(string _format)
	{
		if (m_chapter == null)
		{
			return m_level.title;
		}

		LevelInfo level = getLevelInfo();
		string format = level.chapterSave.gameChapter.levelLabelFormat;
		return _format.format(format.format(level.levelIndex + 1), m_level.title);
	}

	public void PlayLevel(int _iChapter, int _iLevel)
	{
		// m_chapter is set before loading so that loadLevelInternal keeps it and records chapter
		// progress.
		m_chapter = GameplayTable.m_defaultChapters.Chapters[_iChapter];
		LoadLevel(m_chapter.Levels[_iLevel], BtmLevel.LevelMode.Play);
	}
	public void LoadNextChapterLevel()
	{
		_LoadChapterLevel(1);
	}
	/// <summary>
	/// _step is an offset from the current level's index. A null level at that index is treated as
	/// the end of the chapter and returns to the Play menu.
	/// </summary>
	private void _LoadChapterLevel(int _step)
	{
		if (m_chapter == null)
		{
			UnityEngine.Debug.LogWarning("_LoadNextChapterLevel but I don't have a chapter");
			return;
		}

		// A negative index means the loaded level is not in the current chapter.
		int currentLevelIndex = m_chapter.findLevelIndex(m_level);
		if (currentLevelIndex >= 0)
		{
			TextAsset textAttempt = m_chapter.GetLevel(currentLevelIndex + _step);
			if (textAttempt != null)
			{
				LoadLevel(textAttempt, BtmLevel.LevelMode.Play);
			}
			else
			{
				// last level
				goToMainMenu(MainMenuScreen.Play);
			}
		}
		else
		{
			DebugExt.LogWarning("level '{0}' not found in current chapter", m_level.id);
			goToMainMenu(MainMenuScreen.Play);
		}
	}
	
	private void forceHideMenu()
	{
		unloadMainMenu();
		LevelFadeOut();
	}

	/// <summary>
	/// Closes the main menu and fades out before loading, with no retry sound.
	/// </summary>
	public void forceLoadLevel(TextAsset _file, BtmLevel.LevelMode _startMode, LevelContext _context)
	{
		forceHideMenu();

		LoadLevel(_file, _startMode, false, _context);
	}
	
	public void forceLoadLevel(FileInfo _file, BtmLevel.LevelMode _startMode, LevelContext _context)
	{
		forceHideMenu();

		LoadLevel(_file, _startMode, false, _context);
	}
	
	/// <summary>
	/// TextAssets load as GamePackage levels and FileInfos as Community levels.
	/// </summary>
	public void LoadLevel(TextAsset _file, BtmLevel.LevelMode _startMode, bool _bReloadFeedback = false, LevelContext _context = LevelContext.None)
	{
		loadLevelInternal(BtmLevel.LevelType.GamePackage, _file, null, _startMode, _bReloadFeedback, _context);
	}
	
	public void LoadLevel(FileInfo _file, BtmLevel.LevelMode _startMode, bool _bReloadFeedback = false, LevelContext _context = LevelContext.None)
	{
		loadLevelInternal(BtmLevel.LevelType.Community, null, _file, _startMode, _bReloadFeedback, _context);
	}

	/// <summary>
	/// Order: unload the old level (raising its callbacks), optionally play the retry sound,
	/// suppress start one-shots, create and fill the new level, run the mode-specific activation,
	/// then clear or use m_chapter for saving.
	/// </summary>
	private void loadLevelInternal(BtmLevel.LevelType _type, TextAsset _packageFile, FileInfo _communityFile, BtmLevel.LevelMode _startMode, bool _bReloadFeedback = false, LevelContext _context = LevelContext.None)
	{
		MainCamera.CenteringAllowed = true;

		UnloadLevel();

		if (_bReloadFeedback)
		{
			// play retry sound
			Manager.feedback.play(FeedbackBank.gui.guiRetry, null);
		}
		
		// skip level start retry
		Manager.feedback.SkipOneshotAndStartLoop = true;

		CreateDefaultLevel(_startMode, _type);
		
		// Context is stored on the level so that reloadLevelInternal can reuse it.
		m_level.Context = _context;
		BtmLevelFactory.LoadLevel(m_level, _packageFile, _communityFile);

		switch (_startMode)
		{
		case BtmLevel.LevelMode.Play:
		case BtmLevel.LevelMode.Test:
			// Play and Test levels wait two Updates with the root hidden (see Update).
			m_numFrameBeforeActivateLevel = 2;
			m_levelDataRoot.SetActive(false);

			_onLevelLoading();
			break;
			
		case BtmLevel.LevelMode.Edit:
			m_numFrameBeforeActivateLevel = 0;

			_onLevelLoading();
			_onLevelLoaded();
			
			break;
			
		default:
			// Reached after the old level was unloaded and the new one created.
			throw new ArgumentOutOfRangeException("_startMode");
		}
		
		
		// if 'saveable'
		if (m_chapter != null && m_chapter.findLevelIndex(m_level) == -1)
		{
			// not a game level
			m_chapter = null;
		}

		// A chapter level records its start in the profile; a community-play level records it in
		// the community save; either one saves at once.
		if (m_chapter != null)
		{
			// save level started
			BtmGameProfile.current.onLevelStarted(m_chapter.id, m_level.id);

			// save
			BtmGameSave.save();
		}
		// if community
		else if (m_level.Context == LevelContext.CommunityPlay)
		{
			// save level started
			BtmGameSave.onCommunityLevelStarted(m_level);

			// save
			BtmGameSave.save();
		}
	}

	/// <summary>
	/// Unload listeners run before Destroy, while m_level is still set.
	/// </summary>
	public void UnloadLevel()
	{
		if (m_level != null)
		{
			_onLevelUnloaded();
			
			m_level.Destroy();
			m_level = null;
		}
	}
	
	/// <summary>
	/// Only sets flags; the reload happens in the next LateUpdate that has a current screen, and
	/// always in Edit mode.
	/// </summary>
	public void HotReloadLoadLevel()
	{
		m_bHotReload = true;
		m_levelMode = BtmLevel.LevelMode.Edit;
	}
	
	public void ExitEditModeDeferred(BtmLevel.LevelMode _startMode)
	{
		m_levelMode = _startMode;
		m_bHotEditorExit = true;
	}

	// misc
	private void _onLevelUnloaded()
	{
		m_playerManager.OnLevelUnloaded();
		m_canonRejectShieldManager.OnLevelUnloaded();
		
		if (onLevelUnloaded != null)
		{
			onLevelUnloaded();
		}
	}

	private void _onLevelLoading()
	{
		// Needs m_level, so this is called only after the level exists.
		m_camera.AdjustSize(m_hud, m_level.PlayableScreenW, m_level.PlayableScreenH);

		m_playerManager.OnLevelLoaded();
		m_level.OnLevelLoaded();

		_dbgTextVisible(false);

		if (onLevelLoading != null)
		{
			onLevelLoading();
		}
	}

	private void _onLevelLoaded()
	{
		// user callback
		if (onLevelLoaded != null)
		{
			onLevelLoaded();
		}
	}
	
	/// <summary>
	/// Set together with input pausing by the start-sequence pair below.
	/// </summary>
	public bool levelStartSequencePlaying { get; private set; }
	public void onStartStartSequence()
	{
		levelStartSequencePlaying = true;
		Manager.input.paused = true;
	}
	public void onEndStartSequence()
	{
		Manager.input.paused = false;
		levelStartSequencePlaying = false;
	}
	
	/// <summary>
	/// Parents the debug text to the HUD camera at its bottom-left viewport corner, just past the
	/// near clip plane.
	/// </summary>
	private void _dbgTextPositionnate()
	{
		if (!m_textMeshDebug)
			return;

		m_textMeshDebug.transform.parent = m_camera.m_HudCamera.transform;
		Vector3 pos = m_camera.m_HudCamera.ViewportToWorldPoint(Vector3.zero);
		pos.z = m_camera.m_HudCamera.transform.position.z + m_camera.m_HudCamera.nearClipPlane + 0.01f;

		m_textMeshDebug.transform.position = pos;
	}
	private void _dbgTextVisible(bool _bVisible)
	{
		if (!m_textMeshDebug)
			return;

		m_textMeshDebug.renderer.enabled = _bVisible;
	}

	private void _dbgTextSetText(string _text)
	{
		if (!m_textMeshDebug)
			return;

		m_textMeshDebug.text = _text;
	}

	void OnGUI()
	{
		if (m_level != null)
		{
			m_level.onGUI();
		}
	}

	public bool Rewinding
	{
		get { return m_Rewind.Paused; }
	}
	
	public VersionInfo versionInfo;
	
	public LoadableScene mainMenuScene;
	public GalleryTab defaultMainMenuTab;
	
	public LoadableScene ingameMenuScene;
	public GalleryTab defaultPauseTab = GalleryTab.Options;
	
	public LoadableScene levelEndScene;
	
	/// <summary>
	/// Moves NotPaused to Pausing to Paused through loadIngameMenuCoroutine, to Unpausing through
	/// hideIngameMenuCoroutine, and back to NotPaused only in unloadIngameMenu.
	/// </summary>
	private PauseState pauseState;
	private enum PauseState
	{
		NotPaused,
		Pausing,
		Paused,
		Unpausing,
		PausedForDebug,
	}
	
	private void goToMainMenu(MainMenuScreen _screen, bool _comingFromIngame = false)
	{
		StartCoroutine(goToMainMenuCoroutine(_screen, _comingFromIngame));
	}
	private IEnumerator goToMainMenuCoroutine(MainMenuScreen _screen, bool _comingFromIngame)
	{
		// load returns null when the scene is already loaded, so this then waits one frame before
		// activating.
		yield return preloadMainMenu(_screen, _comingFromIngame);
		activateMainMenu();
	}
	public Coroutine preloadMainMenu(MainMenuScreen _screen, bool _comingFromIngame = false)
	{
		// The static start settings are written before the load, so the menu scene can read them
		// when it starts.
		MainMenu.startScreen = _screen;
		MainMenu.comingFromIngame = _comingFromIngame;
		MenuScreenGallery.startTab = defaultMainMenuTab;

		return mainMenuScene.load();
	}
	public void activateMainMenu()
	{
		mainMenuScene.activate();
		// The level is unloaded only after the menu is activated.
		UnloadLevel();
	}
	public void unloadMainMenu()
	{
		mainMenuScene.unload();
		if (Manager.mainMenu)
		{
			Manager.mainMenu.unload();
		}
		if (onExitMainMenu != null) { onExitMainMenu(); }
	}
	
	public void loadIngameMenu(GalleryTab _tab, BtmBlockPalette.PaletteSlot _faceblockBlock = BtmBlockPalette.PaletteSlot.Count)
	{
		StartCoroutine(loadIngameMenuCoroutine(_tab, _faceblockBlock, 0));
	}
	public void loadIngameMenu(GalleryTab _tab, int _pictureIndex)
	{
		DebugExt.Log("load IGM for '{0}' picture '{1}'", _tab, _pictureIndex);
		StartCoroutine(loadIngameMenuCoroutine(_tab, BtmBlockPalette.PaletteSlot.Count, _pictureIndex, true));
	}
	/// <summary>
	/// Pauses input, stores the start tab and page for the menu tabs, waits for the scene to load
	/// and the menu to show, then marks Paused.
	/// </summary>
	private IEnumerator loadIngameMenuCoroutine(GalleryTab _tab, BtmBlockPalette.PaletteSlot _faceblockBlock = BtmBlockPalette.PaletteSlot.Count, int _pictureIndex = 0, bool _disableButtons = false)
	{
		pauseState = PauseState.Pausing;
		Manager.input.paused = true;

		MenuScreenGallery.startTab = _tab;
		MenuTabFaceblock.startBlock = _faceblockBlock;
		MenuTabMaya.startPage = _pictureIndex;
		MenuTabRobot.startPage = _pictureIndex;
		MenuTabAchievement.startAchievement = _pictureIndex;

		yield return ingameMenuScene.load();
		
		yield return Manager.ingameMenu.show(_disableButtons);

		pauseState = PauseState.Paused;
	}
	/// <summary>
	/// Resets the pause state and input at once, before the scene is torn down.
	/// </summary>
	public void unloadIngameMenu()
	{
		pauseState = PauseState.NotPaused;
		Manager.input.paused = false;

		ingameMenuScene.unload();
		if (Manager.ingameMenu)
		{
			Manager.ingameMenu.unload();
		}
	}

	private void loadLevelEndMenu(LevelInfo _levelInfo, BtmAlimentaryStack _inventory)
	{
		// Init runs before the load so that the level-end scene can read the level info and
		// inventory.
		ScreenLevelEnd.init(_levelInfo, _inventory);
		levelEndScene.load();
	}
	public void unloadLevelEndMenu()
	{
		levelEndScene.unload();
		if (Manager.levelEnd)
		{
			Manager.levelEnd.unload();
		}
	}
	
	public void retry()
	{
		// Reloads in Play mode with the retry sound.
		ReloadLevel(BtmLevel.LevelMode.Play, true);
	}

	public bool paused
	{
		// True in every state other than NotPaused, including the transition states.
		get { return pauseState != PauseState.NotPaused; }
	}
	
	public void toggleIngameMenu()
	{
		// Acts only in NotPaused or Paused; any other state ignores the toggle.
		switch (pauseState)
		{
			case PauseState.NotPaused:
				loadIngameMenu(defaultPauseTab);
				break;
			
			case PauseState.Paused:
				StartCoroutine(hideIngameMenuCoroutine());
				break;
		}
	}
	
	private IEnumerator hideIngameMenuCoroutine()
	{
		DebugExt.AssertError(Manager.ingameMenu, "game is paused but ingameMenu is null??");
		
		if (!Manager.ingameMenu)
		{
			yield break;
		}
		
		// Leaves the state at Unpausing; NotPaused comes back only through unloadIngameMenu.
		pauseState = PauseState.Unpausing;

		yield return Manager.ingameMenu.hide();
	}

	public ChapterSave getChapterSave()
	{
		if (m_chapter == null)
		{
			return null;
		}

		return BtmGameProfile.current.getChapter(m_chapter.id);
	}

	/// <summary>
	/// Returns null with no level. Without a chapter, the community save for the level id is
	/// returned.
	/// </summary>
	public LevelSave getLevelSave()
	{
		if (m_level == null)
		{
			return null;
		}

		if (m_chapter == null)
		{
			return BtmGameSave.getCommunityLevel(m_level.id);
		}

		return BtmGameProfile.current.getLevel(m_chapter.id, m_level.id);
	}

	/// <summary>
	/// Outside a chapter, the info is built from the level's context, goal and workshop id instead
	/// of the profile.
	/// </summary>
	public LevelInfo getLevelInfo()
	{
		if (m_level == null)
		{
			return null;
		}

		if (m_chapter == null)
		{
			return new LevelInfo(m_level.Context, m_level.goal, m_level.workshopId);
		}
		else
		{
			return BtmGameProfile.current.getLevelInfo(m_chapter, m_level);
		}
	}

	// MEMBERS
	protected ShaderTweaker					m_shaderTweaker					= null;

	protected BtmLevel						m_level							= null;

	protected GameObject					m_levelDataRoot					= null;
	/// <summary>
	/// Updates left before a loaded level activates; 0 means active.
	/// </summary>
	protected int							m_numFrameBeforeActivateLevel	= 0;

	protected BtmInputManager				m_inputManager					= null;
	protected DepthSorter					m_depthSorter					= null;
	protected BtmPlayerManager				m_playerManager					= null;

	protected RejectCanonShieldManager		m_canonRejectShieldManager		= null;

	protected BtmCamera						m_camera						= null;
	
	protected BtmHud						m_hud							= null;

	protected  bool							m_bHotReload					= false;
	protected  bool							m_bHotEditorExit				= false;

	protected BtmLevel.LevelMode			m_levelMode;

	/// <summary>
	/// Cleared in loadLevelInternal when the loaded level is not part of it.
	/// </summary>
	protected BtmLevelChapter				m_chapter						= null;
}
