/*
 * Serializable pair of a scene object and the name used to load and match it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class SceneReference
{
	public Object scene;
	public string name;
}
