using UnityEngine;

// Base of the game's data assets.
public class BaseScriptableObject : ScriptableObject
{
	protected virtual void OnEnable()
	{
	}
}
