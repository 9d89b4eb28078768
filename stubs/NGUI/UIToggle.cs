// Stand-in for NGUI's UIToggle: a checked state that runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool m_value;

	public bool value
	{
		get { return m_value; }
		set
		{
			if (m_value == value)
				return;
			m_value = value;
			EventDelegate.Execute(onChange);
		}
	}
}
