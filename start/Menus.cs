using System;
using UnityEngine;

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
		Scene.Wire(root);
		EngineLoop.EndScene();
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
