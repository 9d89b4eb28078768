// Stand-in for NGUI's UIPanel: keeps the alpha applied to its widgets.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
}
