/*
 * Passes guiArea to initButton on Awake so this behavior handles that screen button.
 */
using UnityEngine;

public class MenuTabOptionsButtons : BaseScreenButtonBehavior {
    public ScreenButton guiArea;

	protected void Awake() {
		initButton(guiArea);
	}
}
