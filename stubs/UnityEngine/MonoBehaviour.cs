// Stand-in for Unity's UnityEngine.MonoBehaviour: a script component whose coroutines EngineLoop runs.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { EngineLoop.StopCoroutines(this); }
	}
}
