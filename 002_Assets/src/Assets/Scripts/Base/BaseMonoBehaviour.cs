using System.Collections;
using UnityEngine;

// Base of the game's behaviours: small helpers shared by the menus and screens.
public class BaseMonoBehaviour : MonoBehaviour
{
	// Waits the given time inside a coroutine.
	protected WaitForSeconds waitForSeconds(float _seconds)
	{
		return new WaitForSeconds(_seconds);
	}

	// Runs the routines side by side and waits until all of them are done.
	protected Coroutine waitForSimultaneous(params IEnumerator[] _routines)
	{
		return StartCoroutine(waitForAll(_routines));
	}

	private IEnumerator waitForAll(IEnumerator[] _routines)
	{
		Coroutine[] running = new Coroutine[_routines.Length];
		for (int i = 0; i < _routines.Length; ++i)
		{
			running[i] = StartCoroutine(_routines[i]);
		}
		for (int i = 0; i < running.Length; ++i)
		{
			yield return running[i];
		}
	}

	// Nearest component of that type on a parent of this object.
	protected T getComponentInAncestors<T>() where T : Component
	{
		return transform.getComponentInAncestors<T>();
	}

	// Nearest component of that type on this object or a parent.
	protected T getComponentInAncestorsOrSelf<T>() where T : Component
	{
		return transform.getComponentInAncestorsOrSelf<T>();
	}
}
