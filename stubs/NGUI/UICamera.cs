// Stand-in for NGUI's UICamera: the UI event camera; the mouse it reads can be replaced.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static IMouseOrGamepad mouseInterface;
}
