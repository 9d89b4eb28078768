/*
 * Extension helpers that convert NGUI slider and popup values to and from zero-based step indices,
 * and switch a panel's alpha and colliders together.
 */
using UnityEngine;
using System.Collections.Generic;

public static class NGUIExtensions {
	#region Sliders
	public static int valueIndex(this UISlider _slider) {
		// The 0 to 1 slider value is scaled across numberOfSteps - 1 gaps and rounded, so 0.5 with
		// 3 steps gives index 1.
		return Mathf.RoundToInt(_slider.value * (_slider.numberOfSteps - 1));
	}

	public static void valueIndex(this UISlider _slider, int _valueIndex) {
		_slider.value = (float) _valueIndex / (_slider.numberOfSteps - 1);
	}
	#endregion

	#region Popup Lists
	public static void fillWithItems(this UIPopupList _popup, List<string> _itemsValues) {
		if (_itemsValues.Count == 0) {
			return;
		}
		// copy the list into the popup
		_popup.items = new List<string>(_itemsValues);
	}

	public static int valueIndex(this UIPopupList _popup) {
		// Returns -1 when the current value is not among the items.
		return _popup.items.IndexOf(_popup.value);
	}

	public static void valueIndex(this UIPopupList _popup, int _valueIndex) {
		_popup.value = _popup.items[_valueIndex];
	}
	#endregion

	#region Panels
	public static void setActive(this UIPanel _panel, BoxCollider[] _panelColliders, bool _active, float _inactiveAlpha = 0) {
		_panel.alpha = _active ? 1f : _inactiveAlpha;
		for (int i = 0; i < _panelColliders.Length; ++i) {
			BoxCollider collider = _panelColliders[i];
			collider.enabled = _active;
		}
	}
	#endregion
}
