/*
 * Shows only the page of the first checked toggle. Awake checks and shows startOption alone.
 * Update polls the toggles every frame and, when the first checked one changes, hides every other
 * page and shows its page.
 */
using UnityEngine;
using System;

public class RadioButtonGroup : BaseMonoBehaviour {
	[System.Serializable]
	public class RadioButton {
		public UIToggle toggle;
		public GameObject page;

		public void init(bool _visible) {
			toggle.value = _visible;
			setActive(_visible);
		}

		public void setActive(bool _visible) {
			NGUITools.SetActive(page.gameObject, _visible);
		}
	}

	public RadioButton[] radioButtons;
	public int startOption = 0;

	private int lastSelected = -1;

	protected void Awake() {
		for (int i = 0; i < radioButtons.Length; ++i) {
			RadioButton rb = radioButtons[i];
			rb.init(i == startOption);
		}

		// Recorded so that Update switches no pages until a different toggle becomes the first
		// checked one.
		lastSelected = startOption;
	}

	protected void Update() {
		int idx = Array.FindIndex(radioButtons, r => r.toggle.value);
		if (idx == lastSelected) {
			return;
		}

		for (int i = 0; i < radioButtons.Length; ++i) {
			if (i != idx) {
				radioButtons[i].setActive(false);
			}
		}
		radioButtons[idx].setActive(true);

		lastSelected = idx;
	}
}
