using System;
using UnityEngine;
using Object = UnityEngine.Object;

// The menu scenes that BtmMain loads by name.
public static class Menus
{
	public static void MainMenu()
	{
		EngineLoop.BeginScene();
		GameObject root = SceneRoot("MainMenu");
		GameObject go = Scene.Child(root, "mainMenu");
		MainMenu menu = go.AddComponent<MainMenu>();
		menu.screenTitle = Scene.Child(go, "screenTitle").AddComponent<MenuScreenTitle>();
		menu.screenMain = Scene.Child(go, "screenMain").AddComponent<MenuScreenMain>();
		menu.screenPlay = Scene.Child(go, "screenPlay").AddComponent<MenuScreenPlay>();
		menu.screenGallery = Scene.Child(go, "screenGallery").AddComponent<MenuScreenGallery>();
		menu.screenCommunity = Scene.Child(go, "screenCommunity").AddComponent<MenuScreenCommunity>();
		MenuScreenTitleDisk[] disks = new MenuScreenTitleDisk[3];
		for (int i = 0; i < disks.Length; i++)
		{
			disks[i] = Scene.Child(menu.screenTitle.gameObject, "profile" + (i + 1)).AddComponent<MenuScreenTitleDisk>();
			disks[i].profileIndex = i;
		}
		menu.screenTitle.profileDisks = disks;
		MenuLevelList levels = Scene.Child(menu.screenPlay.gameObject, "levelList").AddComponent<MenuLevelList>();
		menu.screenPlay.levelList = levels;
		levels.chapterList = Scene.Child(levels.gameObject, "chapterList").AddComponent<MenuChapterList>();
		levels.chapterList.chapterSlots = Children<MenuChapterSlot>(levels.chapterList.gameObject, "chapter", 7);
		levels.menuLevels = Children<MenuLevel>(levels.gameObject, "level", 6);
		foreach (MenuLevel level in levels.menuLevels)
			level.memoryBlocks = Children<MenuMemoryBlock>(level.gameObject, "memoryBlock", 3);
		Tabs(menu.screenGallery);
		Scene.Wire(root);
		// the chapter list's cycle clips tell it when they are done
		levels.chapterList.clipLeft.AddEvent(new AnimationEvent { time = levels.chapterList.clipLeft.length, functionName = "animEvent_cycleFinished", intParameter = 0 });
		levels.chapterList.clipRight.AddEvent(new AnimationEvent { time = levels.chapterList.clipRight.length, functionName = "animEvent_cycleFinished", intParameter = 1 });
		EngineLoop.EndScene();
	}

	// a cinematic: one shot of a few seconds, on an object of its own that the cinematic switches on and off
	public static void Cinematic(string _name)
	{
		EngineLoop.BeginScene();
		GameObject root = SceneRoot(_name);
		Cinematic cinematic = Scene.Child(root, "cinematic").AddComponent<Cinematic>();
		cinematic.sceneRoot = root.GetComponent<LoadableSceneRoot>();
		cinematic.sceneRoot.registeredObjects = new Object[] { cinematic };
		Cinematic.Shot shot = new Cinematic.Shot { clips = Animation(Scene.Child(cinematic.gameObject, "shot"), _name, 3f) };
		cinematic.shots = new[] { shot };
		Scene.Wire(root);
		EngineLoop.EndScene();
	}

	// the gallery's tabs, in the main menu and in the pause menu
	private static void Tabs(MenuScreenGallery _gallery)
	{
		GameObject go = _gallery.gameObject;
		_gallery.tabBlock = Tab<MenuTabFaceblock>(go, "tabBlock");
		_gallery.tabMaya = Tab<MenuTabMaya>(go, "tabMaya");
		_gallery.tabRobot = Tab<MenuTabRobot>(go, "tabRobot");
		_gallery.tabMusic = Tab<MenuTabMusic>(go, "tabMusic");
		_gallery.tabAchievement = Tab<MenuTabAchievement>(go, "tabAchievement");
		Pages(_gallery);
		// the achievements' page: the game's table, six to a page
		MenuTabAchievement achievements = (MenuTabAchievement)_gallery.tabAchievement.controller;
		achievements.achievementTable = BtmMain.Instance.GameplayTable.achievements;
		achievements.slots = Children<MenuTabAchievementSlot>(achievements.gameObject, "achievement", 6);
		_gallery.tabOptions = Tab<MenuTabOptions>(go, "tabOptions");
		OptionPages((MenuTabOptions)_gallery.tabOptions.controller);
		_gallery.tabHelp = Tab<MenuTab>(go, "tabHelp");
		// the help: a page of blank art for each of the player's moves
		MenuTab help = (MenuTab)_gallery.tabHelp.controller;
		help.pages = Array.ConvertAll(new[] { "move", "collect", "reject" }, n => Scene.Blank(Scene.Child(help.gameObject, n)));
	}

	// The gallery's pages: a faceblock a block the palette shows (two to a spread), a picture of Maya a step of the
	// unlocks, a robot a chapter of levels; each shows a child while locked, another once unlocked (a robot's once repaired).
	// The music: four slots of tracks on a sketch.
	private static void Pages(MenuScreenGallery _gallery)
	{
		BtmGameplayTable table = BtmMain.Instance.GameplayTable;
		MenuTab blocks = (MenuTab)_gallery.tabBlock.controller;
		blocks.mode = MenuTab.Mode.TwoPage;
		int[] faceblocks = Array.FindAll(BtmBlockPalette.SlotIds, id => table.m_defaultBlockPalette[(BtmBlockPalette.PaletteSlot)id].showInFaceblock);
		blocks.pages = Array.ConvertAll(faceblocks, id => Page<FaceblockPage>(blocks, ((BtmBlockPalette.PaletteSlot)id).ToString()));
		for (int i = 0; i < faceblocks.Length; i++)
			blocks.pages[i].GetComponent<FaceblockPage>().blockType = (BtmBlockPalette.PaletteSlot)faceblocks[i];
		MenuTab maya = (MenuTab)_gallery.tabMaya.controller;
		maya.pages = Array.ConvertAll(table.m_defaultChapters.mayaUnlocks, n => Page<MenuPageGallery>(maya, "picture" + n));
		MenuTab robots = (MenuTab)_gallery.tabRobot.controller;
		robots.pages = Array.ConvertAll(Array.FindAll(table.m_defaultChapters.Chapters, c => c.isGame && c.Levels.Length != 1), c => Page<MenuPageRobot>(robots, c.id));
		MenuTabMusic music = (MenuTabMusic)_gallery.tabMusic.controller;
		music.trackSlots = Children<MenuTabMusicSlot>(music.gameObject, "track", 4);
		music.sketchPages = new[] { Scene.Child(music.gameObject, "sketch") };
		// the scene's jitter of the slots: a few pixels
		music.slotPositionRandom = 0.1f;
	}

	private static GameObject Page<T>(MenuTab _tab, string _name) where T : Component
	{
		GameObject go = Scene.Child(_tab.gameObject, _name);
		GameObject locked = Scene.Child(go, "locked"), unlocked = Scene.Child(go, "unlocked");
		T page = go.AddComponent<T>();
		if (page is MenuPageRobot robot)
		{
			GameObject repaired = Scene.Child(go, "repaired");
			robot.inactiveWhenLocked = new[] { unlocked, repaired };
			robot.inactiveWhenUnlocked = new[] { locked, repaired };
			robot.inactiveWhenRepaired = new[] { locked, unlocked };
			return go;
		}
		Assets.SetField(page, "lockedObjects", new[] { locked });
		Assets.SetField(page, "unlockedObjects", new[] { unlocked });
		return go;
	}

	// the options' pages, the audio first: each its behaviour, its widgets made by Scene.Wire after its fields
	private static void OptionPages(MenuTabOptions _tab)
	{
		Type[] pages = { typeof(MenuOptionsAudio), typeof(MenuOptionsGraphicsQuality), typeof(MenuOptionsGraphicsResolution), typeof(MenuOptionsLanguage), typeof(MenuOptionsControls), typeof(MenuOptionsCheats) };
		_tab.pages = Array.ConvertAll(pages, t => Scene.Child(_tab.gameObject, "page" + t.Name.Substring("MenuOptions".Length)));
		for (int i = 0; i < pages.Length; i++)
			_tab.pages[i].AddComponent(pages[i]);
		// the antialiasing popup lists the game's levels of it
		MenuOptionsGraphicsQuality quality = _tab.pages[1].GetComponent<MenuOptionsGraphicsQuality>();
		quality.antialiasingPopup = Scene.Child(quality.gameObject, "antialiasingPopup").AddComponent<UIPopupList>();
		quality.antialiasingPopup.items.AddRange(Quality.AntialiasingNames);
		Scene.Place(quality.antialiasingPopup.gameObject);
		// the controls' page asks for each input of the pad's mappings, in their order
		MenuOptionsControls controls = _tab.pages[4].GetComponent<MenuOptionsControls>();
		string[] inputs = "AxisLeftThumbLeft AxisLeftThumbRight AxisLeftThumbDown AxisLeftThumbUp AxisDpadLeft AxisDpadRight AxisDpadDown AxisDpadUp ButtonA ButtonB ButtonX ButtonY ButtonBack ButtonStart ButtonLeftShoulder ButtonRightShoulder AxisLeftTrigger AxisRightTrigger".Split(' ');
		controls.inputConfigs = Array.ConvertAll(inputs, n => new MenuOptionsControls.InputConfig { name = n, input = Enum.Parse<XboxInput>(n), pivot = Scene.Child(controls.gameObject, n).transform });
	}

	// The level end: the result page, its buttons and picture popups; the clips of the memory blocks, bonus block and Big
	// Mama's eyes call the bridge's feedback, as the page's animations do.
	public static void LevelEnd()
	{
		EngineLoop.BeginScene();
		GameObject root = new GameObject("LevelEnd");
		GameObject go = Scene.Child(root, "screenLevelEnd");
		ScreenLevelEnd screen = go.AddComponent<ScreenLevelEnd>();
		go.AddComponent<ScreenLevelEndAnimationBridge>();
		screen.animMemoryBlock1 = Reward(go, "memoryBlock1");
		screen.animMemoryBlock1Missing = Reward(go, "memoryBlock1Missing");
		screen.animMemoryBlock2 = Reward(go, "memoryBlock2");
		screen.animMemoryBlock2Missing = Reward(go, "memoryBlock2Missing");
		screen.animMemoryBlock3 = Reward(go, "memoryBlock3");
		screen.animMemoryBlock3Missing = Reward(go, "memoryBlock3Missing");
		screen.animBonusBlock = Reward(go, "bonusBlock");
		screen.animBonusBlockMissing = Reward(go, "bonusBlockMissing");
		screen.animBigMama1 = Reward(go, "bigMama1");
		screen.animBigMama2 = Reward(go, "bigMama2");
		screen.animBigMama3 = Reward(go, "bigMama3");
		screen.feedbackMemoryBlockLevels = Feedbacks("memoryBlockLevel", 3);
		screen.feedbackBigMamaEyesLevels = Feedbacks("bigMamaEyesLevel", 3);
		Scene.Wire(root);
		EngineLoop.EndScene();
	}

	// an animation of the page that plays the memory block feedback at its end
	private static AnimationGroupWithDelay Reward(GameObject _go, string _clip)
	{
		AnimationGroup group = Animation(_go, _clip, 0.5f);
		group.nodes[0].clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "playFeedbackMemoryBlock" });
		AnimationGroupWithDelay result = new AnimationGroupWithDelay { waitForEnd = true };
		Assets.SetField(result, "items", group.nodes);
		return result;
	}

	private static FeedbackOneshot[] Feedbacks(string _name, int _count)
	{
		FeedbackOneshot[] result = new FeedbackOneshot[_count];
		for (int i = 0; i < _count; i++)
		{
			result[i] = ScriptableObject.CreateInstance<FeedbackOneshot>();
			result[i].name = _name + (i + 1);
		}
		return result;
	}

	// The pause menu: the gallery at the tab asked for, the retry, main menu and resume buttons, the level's title.
	public static void IngameMenu()
	{
		EngineLoop.BeginScene();
		GameObject root = new GameObject("IngameMenu");
		IngameMenu menu = root.AddComponent<IngameMenu>();
		menu.screen = Scene.Child(root, "screenGallery").AddComponent<MenuScreenGallery>();
		Tabs(menu.screen);
		menu.levelTitleFormat = "{0} {1}";
		Scene.Wire(root);
		EngineLoop.EndScene();
	}

	// What the game scene holds for a level: the in-game buttons in the menu camera's view, each its own screen button
	// (the undo button also answers the pad's Y), and the faceblock popup.
	public static void Ingame(GameObject _root, Camera _camera)
	{
		GameObject go = Scene.Child(_camera.gameObject, "ingameButtons");
		IngameButtonManager buttons = go.AddComponent<IngameButtonManager>();
		buttons.buttonPause = IngameButton<IngameButtonPause>(go, "buttonPause", 0);
		buttons.buttonUndo = IngameButton<IngameButtonUndo>(go, "buttonUndo", 1);
		buttons.buttonReturnToPsychobot = IngameButton<IngameButtonReturnToPsychobot>(go, "buttonReturnToPsychobot", 2);
		buttons.buttonEdit = IngameButton<IngameButtonEdit>(go, "buttonEdit", 3);
		buttons.buttonScreenshot = IngameButton<IngameButtonScreenshot>(go, "buttonScreenshot", 4);
		buttons.buttonUndo.button.button.triggerButtons = new[] { XboxInput.ButtonY };
		Scene.Child(_root, "faceblockPopup").AddComponent<FaceblockPopup>();
	}

	private static T IngameButton<T>(GameObject _parent, string _name, int _index) where T : IngameButton
	{
		GameObject go = Scene.Child(_parent, _name);
		go.transform.localPosition = new Vector3(-2f + _index, 3f, 0f);
		T button = go.AddComponent<T>();
		button.button = go.AddComponent<SimpleScreenButton>();
		button.button.button = new AnimatedScreenButton();
		return button;
	}

	// a row of numbered children with that component
	public static T[] Children<T>(GameObject _parent, string _name, int _count) where T : Component
	{
		T[] result = new T[_count];
		for (int i = 0; i < _count; i++)
		{
			GameObject go = Scene.Child(_parent, _name + (i + 1));
			Scene.Place(go);
			result[i] = go.AddComponent<T>();
		}
		return result;
	}

	private static MenuScreenGallery.TabData Tab<T>(GameObject _gallery, string _name) where T : BaseMenuTab
	{
		return new MenuScreenGallery.TabData { controller = Scene.Child(_gallery, _name).AddComponent<T>() };
	}

	// the root of a scene loaded by name: LoadableSceneRoot registers it
	public static GameObject SceneRoot(string _name)
	{
		GameObject root = new GameObject(_name);
		LoadableSceneRoot sceneRoot = root.AddComponent<LoadableSceneRoot>();
		sceneRoot.scene = new SceneReference { name = _name };
		return root;
	}

	// an animation group of one clip of that length on the object
	public static AnimationGroup Animation(GameObject _go, string _clip, float _length)
	{
		AnimationClip clip = Scene.Clip(_go, _clip, _length);
		AnimationNode node = new AnimationNode { animation = _go.GetComponent<Animation>(), clip = clip };
		AnimationGroup group = new AnimationGroup();
		Assets.SetField(group, "items", new[] { node });
		return group;
	}
}
