using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Boomlagoon.Json;
using UnityEngine;
using Object = UnityEngine.Object;

// What the game's scene and asset files would hold, built in code: BtmMain and the objects its fields name.
public static class Scene
{
	// The scenes by name, the splash first; then the first scene is built.
	public static void Build(string _dataFolder)
	{
		Application.RegisterLevel("Splash", Splash);
		Application.RegisterLevel("Game", () => Game(_dataFolder));
		Application.RegisterLevel("MainMenu", Menus.MainMenu);
		Application.RegisterLevel("LevelEnd", Menus.LevelEnd);
		Application.RegisterLevel("IngameMenu", Menus.IngameMenu);
		foreach (string cinematic in new[] { "Intro", "Outro", "Credits" })
			Application.RegisterLevel(cinematic, () => Menus.Cinematic(cinematic));
		Splash();
	}

	// The first scene: the splash, whose MenuSplashScreen loads the game scene, then shows the main menu.
	private static void Splash()
	{
		EngineLoop.BeginScene();
		GameObject splash = new GameObject("splash");
		MenuSplashScreen screen = splash.AddComponent<MenuSplashScreen>();
		screen.gameScene = new LoadableScene { name = "Game" };
		screen.animSplash = Menus.Animation(splash, "splash", 2f);
		Wire(splash);
		EngineLoop.EndScene();
	}

	// The game scene: BtmMain, its camera, the managers.
	public static void Game(string _dataFolder)
	{
		EngineLoop.BeginScene();

		BtmGameplayTable table = Assets.GameplayTable(_dataFolder);

		GameObject root = new GameObject("main");
		BtmMain main = root.AddComponent<BtmMain>();
		main.m_gameplayTable = table;
		Palettes.Main(main);
		main.versionInfo = new VersionInfo { versionNumber = "1.0" };
		main.levelTitleFormat = "{0} {1}";
		main.m_MainCamera = Cameras(root);
		main.m_Rewind = root.AddComponent<BtmRewind>();
		main.mainMenuScene = new LoadableScene { name = "MainMenu" };
		main.ingameMenuScene = new LoadableScene { name = "IngameMenu" };
		main.levelEndScene = new LoadableScene { name = "LevelEnd" };

		Managers(root);
		// the one menu manager: its camera, at the origin, sees the menu scenes and the in-game buttons
		Camera menuCamera = Child(root, "menuCamera").AddComponent<Camera>();
		menuCamera.orthographic = true;
		menuCamera.orthographicSize = 5f;
		root.AddComponent<MenuManager>().camera = menuCamera;
		Menus.Ingame(root, menuCamera);
		Wire(root);

		EngineLoop.EndScene();
	}

	// the game camera, the HUD camera and the fade sprite
	private static BtmCamera Cameras(GameObject _root)
	{
		GameObject go = Child(_root, "camera");
		BtmCamera camera = go.AddComponent<BtmCamera>();
		camera.m_MainCamera = Child(go, "mainCamera").AddComponent<Camera>();
		camera.m_HudCamera = Child(go, "hudCamera").AddComponent<Camera>();
		camera.m_MainCamera.orthographic = true;
		camera.m_HudCamera.orthographic = true;
		camera.m_FadeSprite = Child(go, "fade");
		camera.m_FadeSprite.AddComponent<tk2dSprite>();
		camera.m_FadeSprite.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial();
		camera.m_Vignettage = Child(go, "vignetting").AddComponent<TestVignetting>();
		return camera;
	}

	private static void Managers(GameObject _root)
	{
		GameObject go = Child(_root, "managers");
		AudioManager audio = go.AddComponent<AudioManager>();
		audio.MusicPlayer = Child(go, "music").AddComponent<AudioBackgroundMusicPlayer>();
		audio.DefaultVolumes = ScriptableObject.CreateInstance<BtmDefaultVolumes>();
		FeedbackManager feedback = go.AddComponent<FeedbackManager>();
		feedback.guiFeedbackBank = ScriptableObject.CreateInstance<GuiFeedbackBank>();
		feedback.HighlightGroupMaterial = new Material(Shader.Find("HighlightGroup"));
		feedback.DefaultPremulConstantColorMaterial = new Material(Shader.Find("PremulConstantColor"));
		// the menu music and notes by progression: one item a ninth of the way
		ProgressionBasedChapterMenuItem[] items = feedback.guiFeedbackBank.guiChapterProgressionBased;
		for (int i = 0; i < items.Length; i++)
			items[i].usedUpToProgressionPercentage = 100f * (i + 1) / items.Length;
		go.AddComponent<UpdateManager>();
		go.AddComponent<ParticleManager>();
		go.AddComponent<CustomManager>();
		go.AddComponent<CameraEffectManager>();
		go.AddComponent<BtmGamepadManager>();
		go.AddComponent<UserSettingsManager>();
		BtmInputManager input = go.AddComponent<BtmInputManager>();
		input.defaultMouseProfile = Assets.InputProfile(false);
		input.defaultGamepadProfile = Assets.InputProfile(true);
		// the scene's pad cursor speed: about a screen height a second
		input.classicSpeed = 1f;
		QualitySettingsManager quality = go.AddComponent<QualitySettingsManager>();
		quality.qualityLevels = new[] { new QualityLevel { name = "Default" }, new QualityLevel { name = "Custom" } };
		// the languages the options offer; no text of the scenes built here is looked up by key
		go.AddComponent<Localization>().languages = new[] { new Localization.Language { name = "English" }, new Localization.Language { name = "French" } };
		go.AddComponent<AchievementManager>();
		go.AddComponent<LeaderboardManager>();
		go.AddComponent<ScreenshotManager>();
		go.AddComponent<IngameLabelManager>();
	}

	// A scene made in the editor has every reference field set: what the code above leaves empty gets an object of its
	// own, named after the field (a child with that component, a new asset); prefab fields get an inactive prefab.
	public static void Wire(GameObject _root, int _depth = 0)
	{
		foreach (Component c in _root.GetComponentsInChildren<Component>(true))
			Wire(c, c.gameObject, _depth);
	}

	public static void Wire(Component _owner, int _depth)
	{
		Wire(_owner, _owner.gameObject, _depth);
	}

	public static void Wire(object _owner, GameObject _go, int _depth)
	{
		if (_depth > 4 || _owner is Transform)
			return;
		// each node of an animation player gets a clip named after the node
		if (_owner is AnimationPlayerBase player)
			Palettes.Clips(player);
		int buttons = 0;
		for (Type t = _owner.GetType(); t != null && t.Assembly == typeof(BtmMain).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// an "OrNil" reference is meant to be left empty
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsNotSerialized || f.IsInitOnly || f.Name.EndsWith("OrNil"))
					continue;
				Type type = f.FieldType;
				object current = f.GetValue(_owner);
				// a curve of the asset: from 0 to 1 in a second; a material: a blank one of the field's name; a texture: 1x1
				if (type == typeof(AnimationCurve) && (current == null || ((AnimationCurve)current).length == 0))
				{
					f.SetValue(_owner, AnimationCurve.Linear(0f, 0f, 1f, 1f));
					continue;
				}
				if ((type == typeof(Material) || type == typeof(Texture2D)) && current as Object == null)
				{
					f.SetValue(_owner, type == typeof(Material) ? new Material(Shader.Find(f.Name)) : new Texture2D(1, 1));
					continue;
				}
				object special = current as Object == null ? Palettes.Asset(_owner, f) : null;
				if (special != null)
				{
					f.SetValue(_owner, special);
					continue;
				}
				if (current is ScriptableObject asset && s_wired.Add(asset))
					Wire(asset, _go, _depth + 1);
				if (type.IsAbstract || current as Object != null)
					continue;
				if (current is Array array && !typeof(Object).IsAssignableFrom(type.GetElementType()))
				{
					foreach (object item in array)
						if (item != null && !(item is string) && !item.GetType().IsValueType)
							Wire(item, _go, _depth + 1);
					continue;
				}
				if (typeof(ScriptableObject).IsAssignableFrom(type))
				{
					// a feedback's own effect is of a kind that makes something: the stick's highlight; the others have none
					if (type == typeof(CustomOneshot) && !(_owner is Object feedback && feedback.name == "blockStick"))
						continue;
					// a sound asset is a set of audio nodes
					ScriptableObject so = ScriptableObject.CreateInstance(type == typeof(AudioNodesBase) ? typeof(AudioNodes) : type == typeof(CustomOneshot) ? typeof(BlockStickOneshot) : type);
					so.name = f.Name;
					f.SetValue(_owner, so);
					Wire(so, _go, _depth + 1);
				}
				else if (type == typeof(Animation))
				{
					// the object's own Animation, that its clips are added to
					f.SetValue(_owner, OwnAnimation(_go));
				}
				else if (type == typeof(AnimationClip))
					f.SetValue(_owner, Clip(_go, f.Name, 0.25f));
				else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				{
					// a reference to an object that holds this one is a reference back to it
					Component holder = type == typeof(GameObject) || type == typeof(Transform) ? null : Ancestor(_go, type);
					if (holder != null && !(_owner is ScriptableObject))
					{
						f.SetValue(_owner, holder);
						continue;
					}
					Type concrete;
					f.SetValue(_owner, NewObject(f.Name, s_concreteTypes.TryGetValue(f.Name, out concrete) ? concrete : type, _owner, _go, _depth));
				}
				else if (type.IsClass && type.IsSerializable && type.Assembly == typeof(BtmMain).Assembly && !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray)
				{
					// a serializable class held by value: built, and wired inside
					if (current == null)
					{
						if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
							continue;
						current = Activator.CreateInstance(type, true);
						f.SetValue(_owner, current);
					}
					// a button's rect: small, and beside the other buttons of the same behaviour
					if (current is ScreenButton button)
						button.rect = new Rect(-0.1f + 0.3f * buttons++, -0.1f, 0.2f, 0.2f);
					// an animation of the scene: a short clip of its own on the object's Animation
					if (current is AnimationNode node && node.clip == null)
					{
						node.clip = Clip(_go, f.Name, 0.25f);
						node.animation = _go.GetComponent<Animation>();
					}
					Wire(current, _go, _depth + 1);
				}
			}
		}
	}

	private static Component Ancestor(GameObject _go, Type _type)
	{
		for (Transform t = _go.transform; t != null; t = t.parent)
			foreach (Component c in t.gameObject.GetComponents<Component>())
				if (_type.IsInstanceOfType(c))
					return c;
		return null;
	}

	// fields whose prefab is of a class derived from the field's type
	private static readonly Dictionary<string, Type> s_concreteTypes = new Dictionary<string, Type>
	{
		{ "hiddenRobotPrefab", typeof(MenuChapterHidden) },
		{ "boxRobotPrefab", typeof(MenuChapterBox) },
		{ "lockedBoxRobotPrefab", typeof(MenuChapterBoxLocked) },
		{ "defaultBrokenRobotPrefab", typeof(MenuChapterRobotBroken) },
		{ "brokenRobotPrefab", typeof(MenuChapterRobotBroken) },
		{ "defaultSolvedRobotPrefab", typeof(MenuChapterRobotSolved) },
		{ "solvedRobotPrefab", typeof(MenuChapterRobotSolved) },
	};

	private static int s_place;
	private static readonly HashSet<object> s_wired = new HashSet<object>();

	// each on a spot of its own inside the view, so that a mouse can point at one: x from -6.25 to 5.5 lies inside
	// the narrowest screen the options offer (4:3: x up to 6.67 under a camera of size 5)
	public static void Place(GameObject _go)
	{
		_go.transform.position = new Vector3(-6.25f + (s_place % 48) * 0.25f, 4.5f - (s_place / 48 % 36) * 0.25f, 0f);
		s_place++;
	}

	// a new object for the field: a child of the owner's object placed apart from the others, or a prefab
	private static object NewObject(string _name, Type _type, object _owner, GameObject _go, int _depth)
	{
		// an asset can only point at a prefab
		bool prefab = _owner is ScriptableObject || _name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
		GameObject go = prefab ? Prefab(_name) : Child(_go, _name);
		if (!prefab && !EngineLoop.IsPrefab(go))
			Place(go);
		Blank(go);
		go.AddComponent<Animation>();
		if (_type == typeof(GameObject))
			return go;
		if (_type == typeof(Transform))
			return go.transform;
		// a renderer field points at the object's own renderer
		if (_type == typeof(Renderer))
			return go.GetComponent<MeshRenderer>();
		Component c = typeof(ActorBase).IsAssignableFrom(_type) ? Palettes.NewActor(go, _type, eMaterial.None) : go.AddComponent(_type);
		Wire(c, go, _depth + 1);
		return c;
	}

	public static Animation OwnAnimation(GameObject _go)
	{
		return _go.GetComponent<Animation>() ?? _go.AddComponent<Animation>();
	}

	// a clip of that name and length on the object's Animation
	public static AnimationClip Clip(GameObject _go, string _name, float _length)
	{
		AnimationClip clip = new AnimationClip { name = _name, length = _length };
		OwnAnimation(_go).AddClip(clip, _name);
		return clip;
	}

	// blank art: a renderer with a 1x1 texture
	public static GameObject Blank(GameObject _go)
	{
		_go.AddComponent<MeshFilter>();
		_go.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial();
		return _go;
	}

	// a prefab: never live itself, only its instances
	public static GameObject Prefab(string _name)
	{
		GameObject go = new GameObject(_name);
		EngineLoop.MarkAsPrefab(go);
		return go;
	}

	public static Material BlankMaterial()
	{
		Material material = new Material(Shader.Find("blank"));
		material.mainTexture = new Texture2D(1, 1);
		return material;
	}

	public static GameObject Child(GameObject _parent, string _name)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent.transform;
		return go;
	}
}
