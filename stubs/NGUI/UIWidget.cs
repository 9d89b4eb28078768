// Stand-in for NGUI's UIWidget: the base of the drawn widgets; keeps the colour.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	Color m_color = Color.white;

	public virtual Color color { get { return m_color; } set { m_color = value; } }

	// Nothing is drawn: there is no geometry to rebuild.
	public void MarkAsChanged()
	{
	}

	public virtual void Update()
	{
	}
}
