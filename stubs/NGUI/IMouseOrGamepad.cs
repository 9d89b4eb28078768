// Stand-in for the mouse interface that the project's NGUI UICamera reads (UICamera.mouseInterface).
using UnityEngine;

public interface IMouseOrGamepad
{
	bool GetMouseButton(int index);
	bool GetMouseButtonUp(int index);
	bool GetMouseButtonDown(int index);
	Vector2 mousePosition { get; }
}
