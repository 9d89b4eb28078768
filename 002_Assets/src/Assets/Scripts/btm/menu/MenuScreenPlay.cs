/*
 * Runs the play screen of the main menu: the back button, launching a level (with the intro
 * cinematic first if the profile has not seen it), replaying cinematics, and a letter overlay.
 * Each long action runs as a coroutine that clears MenuManager.allowInput at its start and sets it
 * again at its end. The letter state flags block input as well, through allowInput. Level and
 * cinematic sequences share the same steps: hide the level list, play animHideAll, then play
 * animOpenPanels.
 */
using UnityEngine;
using System.Collections;

public class MenuScreenPlay : MenuScreen {
	public SimpleScreenButton buttonBack;
	public MenuLevelList levelList;
	public AnimationGroupWithDelay animHideAll;
	public AnimationGroupWithDelay animOpenPanels;

	public GameObject letterRoot;
	public UILabel letterContent;
	public string[] letterKeys;
	public AnimationGroupWithDelay animShowLetter;
	private bool letterVisible;
	private bool letterInTransition;
	private MenuChapter letterChapter;

	public float delayAfterIntro = 0.5f;

	/// <summary>
	/// Input needs screen focus, the global menu flag, and a letter that is neither shown nor
	/// animating.
	/// </summary>
	public bool allowInput {
		get {
			if (!focused) return false;
			if (!MenuManager.allowInput) return false;
			if (letterVisible || letterInTransition) return false;
			return true;
		}
	}

	protected void Awake() {
		initLetter();
	}
	
	protected override void Update() {
		updateLetter();
		// This is set before the early return so the back button is disabled during cinematics and
		// while a letter is up.
		buttonBack.button.enabled = allowInput;
		if (!allowInput) return;
		base.Update();
		if (buttonBack.isClicked) {
			Manager.mainMenu.goToScreen(MainMenuScreen.Main);
			return;
		}
	}

	public void playLevel(int _iChapter, int _iLevel) {
		StartCoroutine(playLevelCoroutine(_iChapter, _iLevel));
	}
	private IEnumerator playLevelCoroutine(int _iChapter, int _iLevel) {
		MenuManager.allowInput = false;
		var main = BtmMain.Instance;
		// With no BtmMain instance, the level is not started; only the hide and panel animations
		// play, and input is restored.
		if (!main) {
			Debug.Log("play level " + _iLevel);
			levelList.hide();
			yield return animHideAll.playAndWait(false);
			yield return animOpenPanels.playAndWait(false);
			MenuManager.allowInput = true;
			yield break;
		}
		// The flag is saved before the cinematic starts, so later plays take the else branch. The
		// level then runs with _hideAll false because playCinematicSequence has already hidden the
		// list.
		if (!BtmGameProfile.current.introViewed) {
			BtmGameProfile.current.introViewed = true;
			BtmGameSave.save();
			var introChapter = MetaGame.table.introCinematic;
			yield return StartCoroutine(playCinematicSequence(introChapter.cinematicScene, false));
			yield return waitForSeconds(delayAfterIntro);
			yield return StartCoroutine(playLevelSequence(_iChapter, _iLevel, false));
		}
		else {
			yield return StartCoroutine(playLevelSequence(_iChapter, _iLevel, true));
		}
		MenuManager.allowInput = true;
	}

	public void playCinematic(LoadableScene _cinematicScene) {
		StartCoroutine(playCinematicCoroutine(_cinematicScene));
	}
	private IEnumerator playCinematicCoroutine(LoadableScene _cinematicScene) {
		MenuManager.allowInput = false;
		yield return StartCoroutine(playCinematicSequence(_cinematicScene, true));
		yield return waitForSeconds(delayAfterIntro);
		levelList.show();
		yield return animHideAll.playAndWait(true);
		MenuManager.allowInput = true;
	}

	private IEnumerator playCinematicSequence(LoadableScene _cinematicScene, bool _resumeBackgroundMusicWhenDone) {
		// Loading starts before the hide animation so the two overlap; both are awaited before the
		// scene is activated.
		var loading = _cinematicScene.load();
		levelList.hide();
		var hide = animHideAll.playAndWait(false);
		yield return hide;
		yield return loading;

		_cinematicScene.activate();
		yield return animOpenPanels.playAndWait(false);

		var cinematic = _cinematicScene.root.getRegisteredObject<Cinematic>();
		bool interrupted = false;
		// The wait ends animOpenPanels.length seconds before the cinematic does, so the closing
		// animation finishes as the cinematic ends. For example, start 10, duration 30 and length
		// 1 give an end time of 39.
		float endTime = cinematic.startTime + cinematic.totalDuration - animOpenPanels.length;
		while (Time.time < endTime) {
			if (Input.GetKeyUp(KeyCode.Escape)
			|| Manager.action.isPressed(XboxInput.ButtonStart)
			|| Manager.action.isPressed(XboxInput.ButtonBack)
			|| Manager.action.isPressed(XboxInput.ButtonB)
			) {
				interrupted = true;
				break;
			}
			yield return null;
		}

		yield return animOpenPanels.playAndWait(true);

		// The interrupt is sent only after the panels have finished animating.
		if (interrupted) {
			cinematic.interrupt();
		}

		if (_resumeBackgroundMusicWhenDone) {
			Manager.mainMenu.resumeBackgroundMusic();
		}

		// The intro can also be replayed through playCinematic; both paths mark it viewed and
		// check unlocks here.
		if (_cinematicScene == MetaGame.table.introCinematic.cinematicScene) {
			BtmGameProfile.current.introViewed = true;
			BtmGameProfile.current.checkUnlock();
		}
		if (_cinematicScene == MetaGame.table.creditsCinematic.cinematicScene) {
			BtmGameSave.achievements.watchTheCredits.achieve();
		}
	}

	/// <summary>
	/// Order matters: the start sequence and fade-in begin before the level is loaded. The main
	/// menu is unloaded last, after the title is shown.
	/// </summary>
	private IEnumerator playLevelSequence(int _iChapter, int _iLevel, bool _hideAll) {
		var main = BtmMain.Instance;
		main.onStartStartSequence();
		main.LevelFadeIn(true);

		if (_hideAll) {
			levelList.hide();
			yield return animHideAll.playAndWait(false);
		}

		main.PlayLevel(_iChapter, _iLevel);

		// Waits 0.1 s after PlayLevel before opening the panels.
		yield return waitForSeconds(0.1f);
		yield return animOpenPanels.playAndWait(false);

		main.LevelFadeOut(false);
		main.LevelStartSequenceShowTitle();
		main.onEndStartSequence();
		main.unloadMainMenu();
	}

	private void initLetter() {
		animShowLetter.goToStart();
		letterRoot.SetActive(false);
	}
	private void updateLetter() {
		// A menu button release closes the letter only once it is fully shown, never during an
		// animation.
		if (letterVisible && !letterInTransition && Manager.menu.isJustUp) {
			hideLetter();
		}
	}
	/// <summary>
	/// A letter can be opened only when no letter animation is running.
	/// </summary>
	public void showLetter(int _iLetter, MenuChapter _letterChapter) {
		DebugExt.Assert(() => !letterInTransition);
		StartCoroutine(showLetterCoroutine(_iLetter, _letterChapter));
	}
	private IEnumerator showLetterCoroutine(int _iLetter, MenuChapter _letterChapter) {
		letterInTransition = true;
		letterChapter = _letterChapter;
		// The chapter's letter-open animation finishes before the text is filled in and the root
		// is activated.
		yield return letterChapter.openLetter();
		letterVisible = true;
		letterContent.text = Localization.instance.Get(letterKeys[_iLetter]);
		letterRoot.SetActive(true);
		// One frame passes after activation before the show animation plays.
		yield return null;
		yield return animShowLetter.playAndWait();
		letterInTransition = false;
	}
	private void hideLetter() {
		DebugExt.Assert(() => !letterInTransition);
		StartCoroutine(hideLetterCoroutine());
	}
	private IEnumerator hideLetterCoroutine() {
		letterInTransition = true;
		if (letterChapter) {
			letterChapter.closeLetter();
		}
		// The show animation is played in reverse, then reset to its start, so the next showLetter
		// plays from the beginning.
		yield return StartCoroutine(animShowLetter.playReversedCoroutine());
		animShowLetter.goToStart();
		letterRoot.SetActive(false);
		letterVisible = false;
		letterInTransition = false;
	}
}
