public class MenuScreenCommunity : MenuScreen {
	//set in editor
	public SimpleScreenButton buttonBack;

	protected void Awake() {
		initButton(buttonBack);
	}

	/// <summary>
	/// Back returns to Main. Clicks are ignored while unfocused.
	/// </summary>
	protected void Update() {
		//event dispatcher
		if (!focused) {
			return;
		}

		base.Update();

		//check button event
		if (buttonBack.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Main);
			return;
		}
	}
}
