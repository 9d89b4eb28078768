/*
 * Controls the main menu's five screens and the animation groups that move between them, keeping
 * one current screen and at most one tracked transition. Awake registers the menu with Manager,
 * activates every screen and snaps the transitions to their start. The initial screen is set once,
 * either during Awake when returning from the game or otherwise in Start. goToScreen applies music
 * and then either teleports through a chain of screens or asks goToScreenInternal, which maps each
 * allowed from/to pair to one animation played forward or reversed. Screens stay in Transition
 * until Update sees the tracked animation stop.
 */
#pragma warning disable 108

using System.Collections;
using System;

public class MainMenu : BaseMonoBehaviour {
	/// <summary>
	/// Read by setInitialScreen. The default Unknown value reaches the throwing default branch of
	/// goToScreen.
	/// </summary>
	public static MainMenuScreen startScreen = MainMenuScreen.Unknown;
	/// <summary>
	/// When set, the initial screen is applied during Awake and the ingame-to-play animation plays.
	/// playScreenIngameToPlay clears the flag once that animation has finished.
	/// </summary>
	public static bool comingFromIngame;

	private MainMenuScreen currentScreen;
	private AnimationGroup currentAnim;

	public MenuScreenTitle screenTitle;
	public MenuScreen screenMain;
	public MenuScreenPlay screenPlay;
	public MenuScreenGallery screenGallery;
	public MenuScreen screenCommunity;
	private MenuScreen[] screens;
	private bool initialScreenSet;

	public AnimationGroup screenTitleToMain;
	public AnimationGroup screenMainToPlay;
	public AnimationGroup screenIngameToPlay;
	public AnimationGroup screenMainToGallery;
	public AnimationGroup screenMainToCommunity;

	public AnimationGroup animsToResetOnStart;

	public AudioNodes defaultBackgroundMusic;
	[NonSerialized] public AudioNodes backgroundMusic;

	/// <summary>
	/// setScreenState indexes this array by (int)MainMenuScreen, so its order has to follow the
	/// enum's order.
	/// </summary>
	private void initScreens() {
		//set active status
		screens = new MenuScreen[] {
			screenTitle,
			screenMain,
			screenPlay,
			screenGallery,
			screenCommunity
		};
		foreach (var screen in screens) {
			if (screen) {
				screen.gameObject.SetActive(true);
			}
		}

		//teleport anims to start
		screenMainToCommunity.goToStart();
		screenMainToGallery.goToStart();
		screenMainToPlay.goToStart();
		screenTitleToMain.goToStart();
		animsToResetOnStart.goToStart();
		if (comingFromIngame) {
			screenIngameToPlay.goToStart();
			setInitialScreen();
		}
	}

	private void setInitialScreen() {
		//don't init twice
		if (initialScreenSet) {
			return;
		}
		initialScreenSet = true;

		//teleport to start screen
		setScreenState(MainMenuScreen.Title, MenuScreenState.Focused);
		goToScreen(startScreen, true);
	}

	private void setScreenState(MainMenuScreen _screen, MenuScreenState _value) {
		var screen = screens[(int)_screen];
		if (screen) {
			screen.focusState = _value;
		}
	}

	protected void Awake() {
		Manager.mainMenu = this;

		//initial music
		backgroundMusic = defaultBackgroundMusic;

		initScreens();

		if (BtmMain.onEnterMainMenu != null) {
			BtmMain.onEnterMainMenu();
		}
	}

	protected void Start() {
		//apply initial screen
		setInitialScreen();
	}

	public void unload() {
		//destroy
		Destroy(gameObject);

		//reset
		Manager.mainMenu = null;
	}

	protected void Update() {
		//anim done?
		if (currentAnim != null && !currentAnim.isPlaying) {
			//unmark all transitions
			foreach (var screen in screens) {
				// Both screens of a finished move are in Transition. They are reset to Unfocused
				// before the destination is focused, so the source screen ends up unfocused.
				if (screen) {
					if (screen.focusState == MenuScreenState.Transition) {
						screen.focusState = MenuScreenState.Unfocused;
					}
				}
			}

			//set current focus
			setScreenState(currentScreen, MenuScreenState.Focused);

			//stop tracking anim
			currentAnim = null;
		}
	}

	public bool goToScreen(MainMenuScreen _screen, bool _instant = false) {
		//special non-transition cases
		if (_instant) {
			// Instant moves are built by chaining. Play, Gallery and Community first teleport to
			// Main, which plays the title intro and snaps Title to Main, then teleport one step
			// further. The nested call also applies Main's music before the target's music.
			switch (_screen) {
				case MainMenuScreen.Title:
					screenTitle.playIntro(false);
					break;
				case MainMenuScreen.Main:
					screenTitle.playIntro(true);
					screenTitle.teleportProfile();
					goToScreenInternal(MainMenuScreen.Main, true);
					break;
				case MainMenuScreen.Play:
					goToScreen(MainMenuScreen.Main, true);
					goToScreenInternal(MainMenuScreen.Play, true);
					if (comingFromIngame) {
						StartCoroutine(playScreenIngameToPlay());
					}
					break;
				case MainMenuScreen.Gallery:
				case MainMenuScreen.Community:
					goToScreen(MainMenuScreen.Main, true);
					goToScreenInternal(_screen, true);
					break;
				default:
					// Unknown and any other value throw here.
					throw new ArgumentOutOfRangeException();
			}

			//music
			applyBackgroundMusic(_screen);

			return true;
		}

		//music
		applyBackgroundMusic(_screen);

		//default transition case
		return goToScreenInternal(_screen);
	}

	private void applyBackgroundMusic(MainMenuScreen _screen) {
		// The Play song depends on profile completion, which is 0 when no profile is loaded.
		if (_screen == MainMenuScreen.Play) {
			//special song for the play menu using progression
			FeedbackBank.gui.helperPlayBackgroundMusicDependingProgression(BtmGameProfile.current != null ? BtmGameProfile.current.completion : 0f);
		} else {
			Manager.audio.MusicPlayer.PlayTrack(backgroundMusic, false);
		}
	}

	public void resumeBackgroundMusic() {
		applyBackgroundMusic(currentScreen);
	}

	private IEnumerator playScreenIngameToPlay() {
		setScreenState(currentScreen, MenuScreenState.Transition);
		screenIngameToPlay.goToStart();
		screenIngameToPlay.play(false, false);
		// The current screen stays in Transition, with its buttons disabled, for the whole
		// animation length before it is focused.
		yield return waitForSeconds(screenIngameToPlay.length);
		setScreenState(currentScreen, MenuScreenState.Focused);
		comingFromIngame = false;
	}

	/// <summary>
	/// Only Title↔Main and Main↔Play/Gallery/Community are allowed, and going back replays the same
	/// group reversed. Any other pair logs an error and returns false without changing state.
	/// </summary>
	private bool goToScreenInternal(MainMenuScreen _screen, bool _instant = false) {
		switch (currentScreen) {
			case MainMenuScreen.Title:
				switch (_screen) {
					case MainMenuScreen.Main:
						return play(screenTitleToMain, false, MainMenuScreen.Main, _instant);
				}
				break;
			case MainMenuScreen.Main:
				switch (_screen) {
					case MainMenuScreen.Title:
						// backToTitle runs only when the reversed animation was accepted.
						if (play(screenTitleToMain, true, MainMenuScreen.Title, _instant)) {
							screenTitle.backToTitle();
							return true;
						}
						return false;
					case MainMenuScreen.Gallery:
						return play(screenMainToGallery, false, MainMenuScreen.Gallery, _instant);
					case MainMenuScreen.Community:
						return play(screenMainToCommunity, false, MainMenuScreen.Community, _instant);
					case MainMenuScreen.Play:
						return play(screenMainToPlay, false, MainMenuScreen.Play, _instant);
				}
				break;
			case MainMenuScreen.Play:
				switch (_screen) {
					case MainMenuScreen.Main:
						return play(screenMainToPlay, true, MainMenuScreen.Main, _instant);
				}
				break;
			case MainMenuScreen.Gallery:
				switch (_screen) {
					case MainMenuScreen.Main:
						return play(screenMainToGallery, true, MainMenuScreen.Main, _instant);
				}
				break;
			case MainMenuScreen.Community:
				switch (_screen) {
					case MainMenuScreen.Main:
						return play(screenMainToCommunity, true, MainMenuScreen.Main, _instant);
				}
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		DebugExt.LogError("cannot go from screen {0} to {1}", currentScreen, _screen);
		return false;
	}

	private bool play(AnimationGroup _anim, bool _reverse, MainMenuScreen _screen, bool _instant) {
		if (play(_anim, _reverse, _instant)) {
			// An instant move unfocuses the old screen and marks the new one FocusedInstant right
			// away. An animated move marks both screens Transition until Update sees the animation
			// finish.
			if (_instant) {
				setScreenState(currentScreen, MenuScreenState.Unfocused);
				currentScreen = _screen;
				setScreenState(currentScreen, MenuScreenState.FocusedInstant);
			} else {
				setScreenState(currentScreen, MenuScreenState.Transition);
				currentScreen = _screen;
				setScreenState(currentScreen, MenuScreenState.Transition);
			}
			return true;
		}
		return false;
	}

	private bool play(AnimationGroup _anim, bool _reverse, bool _instant) {
		//already playing something
		if (currentAnim != null && currentAnim != _anim) {
			//instant asked and transition already underway
			DebugExt.AssertError(!_instant, "asking to teleport to '{1}' while already playing '{0}', may lead to unexpected state...", currentAnim, _anim);
			
			//forbid transitions during transitions
			if (!_instant) {
				return false;
			}
		}
		
		//go
		_anim.play(_reverse, _instant);
		
		//track
		currentAnim = _instant ? null : _anim;
		return true;
	}
}
