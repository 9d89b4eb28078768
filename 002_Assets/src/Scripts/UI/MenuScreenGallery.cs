/*
 * Runs the gallery screen: seven tabs, each pairing a tab button, a controller and select and
 * mouse-over animations, plus back and page buttons. Awake wires the buttons into the tab data,
 * registers them with the screen, initialises each controller, selects startTab instantly, and
 * sets up the page buttons and the 'new' icon. While the screen is focused, Update handles the
 * back button first, then tab switching by keys or clicks. The current controller then gets to
 * consume input before any page change is processed.
 */
#pragma warning disable CS0414

using System;
using UnityEngine;

public class MenuScreenGallery : MenuScreen {
	private const GalleryTab minTab = GalleryTab.Block;
	private const GalleryTab maxTab = GalleryTab.Help;

	//set in editor
	public SimpleScreenButton buttonBack;
	public SimpleScreenButton buttonPrevPage;
	public SimpleScreenButton buttonNextPage;

	public ScreenButton buttonBlock;
	public ScreenButton buttonMaya;
	public ScreenButton buttonRobot;
	public ScreenButton buttonMusic;
	public ScreenButton buttonAchievement;
	public ScreenButton buttonOptions;
	public ScreenButton buttonHelp;

	public TabData tabBlock;
	public TabData tabMaya;
	public TabData tabRobot;
	public TabData tabMusic;
	public TabData tabAchievement;
	public TabData tabOptions;
	public TabData tabHelp;

	public FeedbackOneshot changePageFeedback;

	public UILabel pageNumber1;
	public UILabel pageNumber2;
	public string pageNumberFormat = "- {0} / {1} -";
	[Angle] public float pageNumberAngleRandom = 0.08726646f;

	private TabData[] tabs;
	
	private GalleryTab currentTab; //not static because we DO NEED to initialize every gallery below to properly init their state
	public static GalleryTab startTab;

	//--------------------------------------------------------------
	//-- TAB DATA
	//--------------------------------------------------------------

	private TabData currentTabData {
		get {
			return tabs[(int)currentTab];
		}
	}

	//--------------------------------------------------------------
	//-- EVENTS
	//--------------------------------------------------------------

	protected void Awake() {
		//init tabs
		tabBlock.button		= buttonBlock;
		tabMaya.button 		= buttonMaya;
		tabRobot.button 	= buttonRobot;
		tabMusic.button 	= buttonMusic;
		tabAchievement.button = buttonAchievement;
		tabOptions.button 	= buttonOptions;
		tabHelp.button 		= buttonHelp;
		// currentTabData indexes this array by (int)GalleryTab, so the order here has to follow
		// the enum from Block to Help.
		tabs = new [] {
			tabBlock,
			tabMaya,
			tabRobot,
			tabMusic,
			tabAchievement,
			tabOptions,
			tabHelp,
		};

		//init buttons
		foreach (var tab in tabs) {
			initButton(tab.button);
		}
		// The back button is optional here, and Update checks it again before using it.
		if (buttonBack) {
			initButton(buttonBack);
		}
		initButton(buttonPrevPage);
		initButton(buttonNextPage);

		for (int i = 0; i < tabs.Length; i++) {
			var tab = tabs[i];
			// init calls the controller's onScreenAwake and unselects the tab instantly, so every
			// tab starts deselected before startTab is selected.
			tab.init(this);
		}

		//init tab
		currentTab = startTab;
		// The start tab is selected instantly, which skips its select animation.
		currentTabData.focus(true);

		initCurrentTab();

		updateIconNew();
	}

	protected void OnDestroy() {
		for (int i = 0; i < tabs.Length; i++) {
			var tab = tabs[i];
			// Only tabs with an assigned controller are notified.
			if (tab.controller) {
				tab.controller.onScreenDestroy();
			}
		}
	}

	protected override void Update() {
		if (!focused) {
			return;
		}
		base.Update();

		//dispatch buttons
		if (Manager.mainMenu && buttonBack && buttonBack.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Main);
			return;
		}

		//check change tab
		checkChangeTab();

		//let current controller update
		if (currentTabData.controller.checkInput()) {
			buttonPrevPage.button.enabled = false;
			buttonNextPage.button.enabled = false;
			return;
		}

		//enable page change buttons
		enableChangePageButtonsIfNeeded();

		//actual page change
		if (buttonPrevPage.isClicked) {
			currentTabData.controller.goToPrevPage();
			return;
		}

		if (buttonNextPage.isClicked) {
			currentTabData.controller.goToNextPage();
			return;
		}
	}

	private void checkChangeTab() {
		// Tab changes are ignored entirely while MenuManager blocks input.
		if (!MenuManager.allowInput) {
			return;
		}

		//switch by keys
		if (Manager.action.tabLeft.isJustUp) {
			// Keys wrap around: left from Block lands on Help, right from Help lands on Block.
			// Otherwise the tab steps by one enum value.
			if (currentTab == minTab) {
				goToTab(maxTab);
			} else {
				goToTab(currentTab - 1);
			}
			return;
		}

		if (Manager.action.tabRight.isJustUp) {
			if (currentTab == maxTab) {
				goToTab(minTab);
			} else {
				goToTab(currentTab + 1);
			}
			return;
		}

		//switch by clicks
		for (int i = 0; i < tabs.Length; i++) {
			var tab = tabs[i];
			// The loop index doubles as the tab's enum value.
			var tabType = (GalleryTab)i;

			//skip activated tab
			if (tabType == currentTab) {
				// The selected tab keeps its mouse-over pose from focus, so hover events are
				// ignored for it.
				continue;
			}

			//listen to mouse over state change
			if (tab.button.isMouseEnter) {
				tab.onMouseEnter();
			} else if (tab.button.isMouseExit) {
				tab.onMouseExit();
			}

			//check click/switch
			if (tab.button.isClicked) {
				goToTab(tabType);
			}
		}
	}

	//--------------------------------------------------------------
	//-- API
	//--------------------------------------------------------------

	public void goToTab(GalleryTab _newTab) {
		//ignore nothing
		if (_newTab == currentTab) {
			return;
		}

		//switch tabs
		currentTabData.unfocus();
		currentTab = _newTab;
		currentTabData.focus();

		//init new tab
		initCurrentTab();
	}

	private void initCurrentTab() {
		enableChangePageButtonsIfNeeded();
	}

	private void enableChangePageButtonsIfNeeded() {
		// The page buttons are enabled only when the current controller has at least one page.
		var enable = currentTabData.controller.pageCount > 0;
		buttonPrevPage.button.enabled = enable;
		buttonNextPage.button.enabled = enable;
	}

	public void setPageNumbers(int _iDoublePage, int _doublePageCount) {
		//1 double page = no page numbers, 2 double pages = page numbers, etc
		if (_doublePageCount > 1) {
			// Example: _iDoublePage 1 with 3 double pages shows 3 and 4 over (3+1)*2 = 8. Each
			// label then gets a random tilt within ±pageNumberAngleRandom.
			pageNumber1.text = pageNumberFormat.format(_iDoublePage * 2 + 1, (_doublePageCount + 1) * 2);
			pageNumber2.text = pageNumberFormat.format(_iDoublePage * 2 + 2, (_doublePageCount + 1) * 2);
			pageNumber1.transform.localAngle(UnityEngine.Random.Range(-pageNumberAngleRandom, pageNumberAngleRandom));
			pageNumber2.transform.localAngle(UnityEngine.Random.Range(-pageNumberAngleRandom, pageNumberAngleRandom));
		} else {
			pageNumber1.text = string.Empty;
			pageNumber2.text = string.Empty;
		}
	}

	public MenuSprite iconNew;
	public void updateIconNew() {
		if (iconNew) {
			// The icon is visible when at least one tab's controller has iconNewVisible set.
			var iconNewVisible = !Array.TrueForAll(tabs, t => !t.controller.iconNewVisible);
			iconNew.gameObject.SetActive(iconNewVisible);
		}
	}

	//--------------------------------------------------------------
	//-- CLASSES
	//--------------------------------------------------------------

	[Serializable]
	public class TabData {
		public BaseMenuTab controller;
		/// <summary>
		/// This field is not serialized, so Awake has to fill it from the screen's own button
		/// fields before init runs.
		/// </summary>
		[NonSerialized] public ScreenButton button;
		public AnimationGroup select;
		public AnimationGroup mouseOver;

		public void init(MenuScreenGallery _screen) {
			controller.onScreenAwake(_screen);
			unfocus(true);
		}

		/// <summary>
		/// focus and unfocus play the same select group forward or reversed, and they snap the
		/// mouse-over group to its end or its start.
		/// </summary>
		public void focus(bool _instant = false) {
			controller.focused = true;
			select.play(false, _instant);
			onMouseEnter();
		}

		public void unfocus(bool _instant = false) {
			controller.focused = false;
			select.play(true, _instant);
			onMouseExit();
		}

		public void onMouseEnter() {
			mouseOver.goToEnd();
		}

		public void onMouseExit() {
			mouseOver.goToStart();
		}
	}
}
