/*
 * On click, waits for the main menu to preload at targetScreen, hides the in-game community menu,
 * then activates the main menu.
 */
using System.Collections;
using UnityEngine;

public class ButtonMainMenu : BaseMonoBehaviour {
	public MainMenuScreen targetScreen = MainMenuScreen.Community;

	protected IEnumerator OnClick() {
		yield return BtmMain.Instance.preloadMainMenu(targetScreen, true);

		Manager.communityMenu.hideIfIngame();

		BtmMain.Instance.activateMainMenu();
	}
}
