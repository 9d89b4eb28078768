// Stand-in for NGUI's UIButton: runs its onClick list when the object is clicked.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	bool m_isEnabled = true;

	public bool isEnabled { get { return enabled && m_isEnabled; } set { m_isEnabled = value; } }

	// A click as the UI camera gives it: OnClick is sent to every component of the object.
	public void Click()
	{
		if (!isEnabled || !gameObject.activeInHierarchy)
			return;
		gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}

	void OnClick()
	{
		if (isEnabled)
			EventDelegate.Execute(onClick);
	}
}
