/*
 * Forwards Unity's OnBecameVisible and OnBecameInvisible messages to two delegates. Each Register
 * call replaces both delegates, so passing null silences that event, and a null delegate is
 * skipped when its message arrives.
 */
using UnityEngine;

public class OnBecameVisibleProxy : MonoBehaviour
{
	protected OnBecameVisibleCallback			m_OnBecameVisibleCallback;
	protected OnBecameInvisibleCallback			m_OnBecameInvisibleCallback;

	public delegate void						OnBecameVisibleCallback();
	public delegate void						OnBecameInvisibleCallback();

	public void Register(	OnBecameVisibleCallback _visibleCallback,
							OnBecameInvisibleCallback _invisibleCallback)
	{
		m_OnBecameVisibleCallback = _visibleCallback;
		m_OnBecameInvisibleCallback = _invisibleCallback;
	}

	protected void OnBecameVisible()
	{
		if(m_OnBecameVisibleCallback != null)
			m_OnBecameVisibleCallback();
	}

	protected void OnBecameInvisible()
	{
		if(m_OnBecameInvisibleCallback != null)
			m_OnBecameInvisibleCallback();
	}
}
