/*
 * A main menu screen that turns button clicks into navigation while it is focused. The title
 * buttons go back to Title, gallery and play open their screens, options opens the gallery and
 * switches it to the Options tab, and quit exits the application. Only the first clicked button in
 * this order is handled each frame.
 */
using UnityEngine;

#pragma warning disable CS0414

public class MenuScreenMain : MenuScreen {
	//set in editor
	public AnimatedScreenButton buttonTitleUp;
	public SimpleScreenButton buttonGallery;
	public SimpleScreenButton buttonCommunity;
	public SimpleScreenButton buttonPlay;
	public SimpleScreenButton buttonOptions;
	public SimpleScreenButton buttonTitle;
	public SimpleScreenButton buttonQuit;

	protected void Awake() {
		//init
		initButton(buttonTitleUp);
		initButton(buttonTitle);
		initButton(buttonGallery);
		initButton(buttonPlay);
		initButton(buttonOptions);
	}

	protected override void Update() {
		//event dispatcher
		if (!focused) {
			return;
		}
		base.Update();

		//check button event
		if (buttonTitle.isClicked || buttonTitleUp.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Title);
			return;
		}
			
		if (buttonGallery.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Gallery);
			return;
		}

		if (buttonPlay.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Play);
			return;
		}

		if (buttonOptions.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Gallery);
			// The tab switch runs even when goToScreen refuses a move because a transition is
			// still playing.
			Manager.mainMenu.screenGallery.goToTab(GalleryTab.Options);
			return;
		}

		if (buttonQuit.isClicked) {
			Application.Quit();
			return;
		}
	}
}
