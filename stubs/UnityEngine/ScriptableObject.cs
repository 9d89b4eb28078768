// Stand-in for Unity's UnityEngine.ScriptableObject: a data object; CreateInstance sends Awake and OnEnable.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T so = (T)Activator.CreateInstance(typeof(T), true);
			if (EngineLoop.Loading)
				Serialization.FillDefaults(so);
			EngineLoop.Awaken(so);
			return so;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			// Bad types throw; Unity returns null.
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			if (EngineLoop.Loading)
				Serialization.FillDefaults(so);
			EngineLoop.Awaken(so);
			return so;
		}
	}
}
