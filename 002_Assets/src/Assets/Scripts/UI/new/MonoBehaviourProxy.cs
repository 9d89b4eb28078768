using UnityEngine;

// A hidden behaviour that runs coroutines for classes that are not behaviours.
public class MonoBehaviourProxy : MonoBehaviour
{
	// static
	public static MonoBehaviourProxy instance { get; private set; }

	// methods
	public static void init()
	{
		if (instance)
		{
			return;
		}

		GameObject go = new GameObject("MonoBehaviourProxy");
		instance = go.AddComponent<MonoBehaviourProxy>();
	}
}
