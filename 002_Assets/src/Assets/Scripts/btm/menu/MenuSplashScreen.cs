/*
 * Plays the splash animation at startup while the game scene begins loading. Escape or the Start,
 * Back or B pad button cuts the splash short. The code then activates the main menu, fades the
 * fader out and destroys this object. Start begins the menu music unless it is already playing.
 */
using UnityEngine;
using System.Collections;

public class MenuSplashScreen : BaseMonoBehaviour {
	
	public LoadableScene gameScene;
	public AnimationGroup animSplash;
	public MenuSprite fader;
	public MasterColor layout;
	public AudioNodes BackgroundMusicTEMP;

	public float fadeDuration = 0.5f;

	protected void Awake() {
		StartCoroutine(playSequence());
	}

	protected void Start() {
		if (!Manager.audio.MusicPlayer.IsTrackPlaying(BackgroundMusicTEMP)) {
			Manager.audio.MusicPlayer.PlayTrack(BackgroundMusicTEMP, true);
		}
	}

	private IEnumerator playSequence() {
		// The load is started but not awaited here.
		gameScene.load();
		animSplash.goToStart();
		animSplash.play();
		float endTime = Time.time + animSplash.length;
		while (Time.time < endTime) {
			if (Input.GetKey(KeyCode.Escape)
			|| (Manager.action
			&& (Manager.action.isPressed(XboxInput.ButtonStart)
			|| Manager.action.isPressed(XboxInput.ButtonBack)
			|| Manager.action.isPressed(XboxInput.ButtonB))
			)) {
				// On a skip, the layout alpha drops to 0 so the splash vanishes at once instead of
				// finishing its animation.
				layout.color.a = 0;
				break;
			}
			yield return null;
		}
		BtmMain.Instance.activateMainMenu();
		fader.fadeOut(fadeDuration);
		yield return waitForSeconds(fadeDuration);
		// The object is destroyed only after the fade duration has passed.
		Destroy(gameObject);
	}
}
