/*
 * Root object of an additive scene. On Awake it registers with the loaded LoadableScene of the
 * same name and hides itself until activate; unload destroys it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class LoadableSceneRoot : BaseMonoBehaviour
{
	// public
	public SceneReference scene;
	public Object[] registeredObjects;
	
	// properties
	public LoadableScene loadedScene { get; private set; }
	
	// lifetime
	protected void Awake()
	{
		loadedScene = LoadableScene.registerRoot(this);
		gameObject.SetActive(false);
	}
	
	// methods
	public void activate()
	{
		gameObject.SetActive(true);
	}

	public void unload()
	{
		Destroy(gameObject);
	}
	
	public T getRegisteredObject<T>() where T : Object
	{
		return (T)registeredObjects.Find(o => o is T);
	}
}
