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
		GameObject gallery = menu.screenGallery.gameObject;
		menu.screenGallery.tabBlock = Tab<MenuTabFaceblock>(gallery, "tabBlock");
		menu.screenGallery.tabMaya = Tab<MenuTabMaya>(gallery, "tabMaya");
		menu.screenGallery.tabRobot = Tab<MenuTabRobot>(gallery, "tabRobot");
		menu.screenGallery.tabMusic = Tab<MenuTabMusic>(gallery, "tabMusic");
		menu.screenGallery.tabAchievement = Tab<MenuTabAchievement>(gallery, "tabAchievement");
		menu.screenGallery.tabOptions = Tab<MenuTabOptions>(gallery, "tabOptions");
		menu.screenGallery.tabHelp = Tab<MenuTab>(gallery, "tabHelp");
		Scene.Wire(root);
		// the chapter list's cycle clips tell it when they are done
		levels.chapterList.clipLeft.AddEvent(new AnimationEvent { time = levels.chapterList.clipLeft.length, functionName = "animEvent_cycleFinished", intParameter = 0 });
		levels.chapterList.clipRight.AddEvent(new AnimationEvent { time = levels.chapterList.clipRight.length, functionName = "animEvent_cycleFinished", intParameter = 1 });
		EngineLoop.EndScene();
	}

	// a cinematic: one shot of a few seconds
	public static void Cinematic(string _name)
	{
		EngineLoop.BeginScene();
		GameObject root = SceneRoot(_name);
		Cinematic cinematic = Scene.Child(root, "cinematic").AddComponent<Cinematic>();
		cinematic.sceneRoot = root.GetComponent<LoadableSceneRoot>();
		cinematic.sceneRoot.registeredObjects = new Object[] { cinematic };
		Cinematic.Shot shot = new Cinematic.Shot { clips = Animation(cinematic.gameObject, _name, 3f) };
		cinematic.shots = new[] { shot };
		Scene.Wire(root);
		EngineLoop.EndScene();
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

	// the root of a scene loaded by name: LoadableSceneRoot registers it, a MenuManager and a camera take the mouse
	public static GameObject SceneRoot(string _name)
	{
		GameObject root = new GameObject(_name);
		LoadableSceneRoot sceneRoot = root.AddComponent<LoadableSceneRoot>();
		sceneRoot.scene = new SceneReference { name = _name };
		Camera camera = Scene.Child(root, "camera").AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 5f;
		root.AddComponent<MenuManager>().camera = camera;
		return root;
	}

	// an animation group of one clip of that length on the object
	public static AnimationGroup Animation(GameObject _go, string _clip, float _length)
	{
		Animation animation = _go.GetComponent<Animation>() ?? _go.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip { name = _clip, length = _length };
		animation.AddClip(clip, _clip);
		AnimationNode node = new AnimationNode { animation = animation, clip = clip };
		AnimationGroup group = new AnimationGroup();
		Assets.SetField(group, "items", new[] { node });
		return group;
	}
}
