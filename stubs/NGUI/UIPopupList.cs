// Stand-in for NGUI's UIPopupList: a list of items and the chosen one; runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string m_value;

	public string value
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
