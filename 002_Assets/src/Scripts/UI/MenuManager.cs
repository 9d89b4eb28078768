using System;
using UnityEngine;

public class MenuManager : BaseMonoBehaviour {
	//to be set in editor
	public Camera camera;

	//-------------------------------------------------------------
	// manager mgmt
	//-------------------------------------------------------------

	private static bool _allowInput = true;

	/// <summary>
	/// The setter enables or disables this component, so Update stops polling input. OnEnable
	/// disables it again while input is blocked.
	/// </summary>
	public static bool allowInput {
		get {
			return _allowInput;
		}
		set {
			if (_allowInput == value) {
				return;
			}
			
			_allowInput = value;
			// Manager.menu may be null before Awake or after OnDestroy. The value is still stored
			// and enforced later by OnEnable.
			if (Manager.menu) {
				Manager.menu.enabled = value;
			}
		}
	}

	public static int popupCount;
	public static bool popupVisible { get; private set; }

	protected void Awake() {
		Manager.menu = this;
	}

	protected void OnDestroy() {
		Manager.menu = null;
	}

	protected void OnEnable() {
		if (!allowInput) {
			enabled = false;
		}
	}

	/// <summary>
	/// While disabled, readers see no press and a fixed (-1,-1) pointer instead of the last
	/// position.
	/// </summary>
	protected void OnDisable() {
		isJustDown = false;
		isJustUp = false;
		isPressed = false;
		mousePosition = new UnityEngine.Vector2(-1, -1);
	}

	//-------------------------------------------------------------
	// utility
	//-------------------------------------------------------------
	public bool isJustDown { get; private set; }
	public bool isJustUp { get; private set; }
	public bool isPressed { get; private set; }
	public Vector2 mousePosition { get; private set; }

	/// <summary>
	/// Reads input 0 only.
	/// </summary>
	protected void Update() {
		isJustDown = Manager.input.isInputJustDown(0);
		isJustUp = Manager.input.isInputJustUp(0);
		isPressed = Manager.input.isInputDown(0);

		//1 - screen space position
		//2 - convert mouse click coordinates to camera view space
		//      a) the intuitive way is to get the ray from where the mouse pointer hits the near plane, and intersect the ray with the
		//         plane containing the sprites. This is invalid though if the camera is 3D and/or the plane is tilted relatively to the camera.
		//      c) we could find the intersection of rays going through the camera position and belonging to the sprite planes. 
		//         This doesn't allow fake stackable layers though and requires extra storage for hits of each planes.
		//      d) if the camera is 2D and aligned to the sprite plane, a raycast is easier, and is made via ScreenToWorldPoint.

		mousePosition = camera.ScreenToWorldPoint(Manager.input.InputScreenPosition);

		// popupCount is changed elsewhere. popupVisible is recomputed only here, so it lags until
		// the next Update.
		popupVisible = popupCount > 0;
	}

	/// <summary>
	/// The pointer is moved into the button's local space before the rect test, so the button's
	/// transform is taken into account.
	/// </summary>
	public bool isFocused(ScreenButton _button) {
		var p = _button.transform.InverseTransformPoint(mousePosition);
		return _button.rect.Contains(p);
	}
}
