// Stand-in for NGUI's UISlider: a value in 0..1, snapped to its steps, that runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public int numberOfSteps = 0;

	float m_value = 1f;

	public float value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1)
				v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (m_value == v)
				return;
			m_value = v;
			EventDelegate.Execute(onChange);
		}
	}
}
