/*
 * Hides the community menu when this object is clicked.
 */
using UnityEngine;

public class ButtonCloseMenu : BaseMonoBehaviour {
	protected void OnClick() {
		Manager.communityMenu.hide();
	}
}
