// Stand-in for NGUI's UIWidget: the base of the drawn widgets; keeps colour and alpha.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	Color m_color = Color.white;

	public virtual Color color { get { return m_color; } set { m_color = value; } }

	public float alpha
	{
		get { return m_color.a; }
		set { m_color.a = value; }
	}

	// Nothing is drawn: there is no geometry to rebuild.
	public void MarkAsChanged()
	{
	}

	public virtual void Update()
	{
	}
}
