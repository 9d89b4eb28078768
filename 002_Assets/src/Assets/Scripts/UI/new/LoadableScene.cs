/*
 * Tracks a scene loaded additively by name. A static list of loaded instances lets each scene's
 * LoadableSceneRoot find its LoadableScene when the root wakes. load marks the scene loaded at
 * once and starts the async load on a proxy MonoBehaviour. The root registers itself from Awake
 * and stays inactive until activate is called; unload destroys the root and clears the mark.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class LoadableScene : SceneReference
{
	// private
	private AsyncOperation loadOperation;
	
	// static
	private static readonly List<LoadableScene> loadedScenes = new List<LoadableScene>();
	
	// properties
	public bool loaded { get; private set; }
	/// <summary>
	/// True only while the async operation is in flight.
	/// </summary>
	public bool loading { get { return loadOperation != null; } }
	
	// methods
	public Coroutine load()
	{
		// loaded is set before the async load ends, so a second load during loading is rejected
		// and returns null.
		if (loaded)
		{
			DebugExt.LogWarning("'{0}' already loaded ({1} scenes loaded)", name, loadedScenes.Count);
			return null;
		}
		
		loaded = true;
		loadedScenes.Add(this);
		
		// Coroutines run on the proxy because this class is not a MonoBehaviour.
		MonoBehaviourProxy.init();
		return MonoBehaviourProxy.instance.StartCoroutine(loadCoroutine());
	}
	private IEnumerator loadCoroutine()
	{
		DateTime t0 = DateTime.Now;

		loadOperation = Application.LoadLevelAdditiveAsync(name);
		yield return loadOperation;
		loadOperation = null;
		
		TimeSpan ts = DateTime.Now - t0;
		DebugExt.LogTime("scene '{0}' loaded in {1:ss.ff} s", name, new DateTime(ts.Ticks));
	}
	
	public void unload()
	{
		if (!loaded)
		{
			DebugExt.LogWarning("'{0}' is not loaded ({1} scenes loaded)", name, loadedScenes.Count);
			return;
		}
		
		loaded = false;
		loadedScenes.Remove(this);
		
		if (root)
		{
			root.unload();
			root = null;
		}
	}

	public static bool isLoaded(SceneReference _scene)
	{
		// Matches by name, not by instance.
		return loadedScenes.Exists(l => l.name == _scene.name);
	}
	
	// lifetime
	public LoadableSceneRoot root { get; private set; }
	public static LoadableScene registerRoot(LoadableSceneRoot _root)
	{
		// Matching by name means the first loaded entry with that name gets the root.
		LoadableScene loadableScene = loadedScenes.Find(l => l.name == _root.scene.name);
		if (loadableScene == null)
		{
			Debug.LogError("scene '{0}' is not loaded, cannot register its root".format(_root.scene.name), _root);
			return null;
		}
		
		if (loadableScene.root != null)
		{
			Debug.LogError("scene '{0}' already has a registered root".format(_root.scene.name), loadableScene.root);
			return loadableScene;
		}
		
		loadableScene.root = _root;

		return loadableScene;
	}
	
	// methods
	public void activate()
	{
		if (!loaded)
		{
			DebugExt.LogError("scene '{0}' is not loaded, cannot activate it", name);
			return;
		}
		// A scene with no registered root cannot be activated.
		if (!root)
		{
			DebugExt.LogError("scene '{0}' does not have a registered root, cannot activate it", name);
			return;
		}
		
		DebugExt.LogTime("scene '{0}' activating", name);
		root.activate();
	}
}
