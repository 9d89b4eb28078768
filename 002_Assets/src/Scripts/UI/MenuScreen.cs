using System;
using System.Collections.Generic;

/// <summary>
/// Base for menu screens. Buttons registered with initButton are enabled only while the screen is
/// focused.
/// </summary>
public class MenuScreen : BaseScreenButtonBehavior {
	private MenuScreenState _focusState;
	public Action onFocusStateChanged;

	private readonly List<SimpleScreenButton> simpleButtons = new List<SimpleScreenButton>();

	//--------------------------------------------------------------
	//-- FOCUS
	//--------------------------------------------------------------

	public MenuScreenState focusState {
		get {
			return _focusState;
		}
		set {
			//don't send event if state unchanged
			if (_focusState == value) {
				return;
			}

			_focusState = value;

			// The callback runs before the buttons are enabled or disabled.
			if (onFocusStateChanged != null) {
				onFocusStateChanged();
			}

			//activate/deactivate buttons
			enableButtons(focused);
		}
	}

	/// <summary>
	/// Transition counts as unfocused, so no input is handled while an animation is running.
	/// </summary>
	public bool focused {
		get {
			switch (focusState) {
				case MenuScreenState.Unfocused:
				case MenuScreenState.Transition:
					return false;
				case MenuScreenState.Focused:
				case MenuScreenState.FocusedInstant:
					return true;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	//--------------------------------------------------------------
	//-- EVENTS
	//--------------------------------------------------------------

	protected override void Update() {
		//only update buttons of focused screens (buttons of parent/child screens may still be enabled)
		if (focused) {
			updateButtons();
		}
	}

	//--------------------------------------------------------------
	//-- API
	//--------------------------------------------------------------

	protected void initButton(SimpleScreenButton _button) {
		simpleButtons.Add(_button);
	}

	//at any point in transition, do not process button input
	private void enableButtons(bool _enabled) {
		foreach (var button in simpleButtons) {
			button.enabled = _enabled;
		}
	}
}
