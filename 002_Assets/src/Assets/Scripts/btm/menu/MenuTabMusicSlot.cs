/*
 * One play button in the music gallery. The static lastClickedSlot and lastPlayedTrack are shared
 * by every slot: clicking the playing track stops it, and clicking another track resets the
 * previous slot's visuals. Stopping goes back to the menu's default music when a main menu exists,
 * otherwise to the current level's tracklist, and otherwise to silence.
 */
using UnityEngine;

public class MenuTabMusicSlot : BaseScreenButtonBehavior {
	public UILabel label;
	public SimpleScreenButton buttonPlay;
	public MasterColor masterColor;
	public Color enabledColor = Color.white;
	public Color disabledColor = Color.white.a(.5f);

	private BtmLevelChapters.MusicTrack track;

	private static MenuTabMusicSlot lastClickedSlot;
	private static BtmLevelChapters.MusicTrack lastPlayedTrack;

	public void setup(BtmLevelChapters.MusicTrack _track, MusicTrackState _state) {
		track = _track;
		// Animations are reset first; a slot that receives the track already playing is then put
		// back in its playing pose instantly, so the mark survives page changes.
		clear();
		if (lastPlayedTrack == track) {
			setPlaying(true);
		}
		if (_track == null) {
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		switch (_state) {
		case MusicTrackState.Locked:
			label.text = "???";
			masterColor.color = disabledColor;
			buttonPlay.enabled = false;
			// onClick is cleared before each assignment so repeated setup calls never stack
			// handlers.
			buttonPlay.button.onClick = null;
			break;
		case MusicTrackState.Unlocked:
		case MusicTrackState.Viewed:
			label.text = _track.name;
			masterColor.color = enabledColor;
			buttonPlay.enabled = true;
			buttonPlay.button.onClick = null;
			buttonPlay.button.onClick += onButtonClicked;
			break;
		default:
			// Any state other than the three listed throws.
			throw new System.ArgumentOutOfRangeException("_state");
		}
	}
	private void clear() {
		buttonPlay.button.animOnClick.goToStart();
		buttonPlay.button.animOnMouseOver.goToStart();
		buttonPlay.button.animOnMouseOverMode = AnimatedScreenButton.Mode.OnMouseEnterAndExit;
	}
	private void setPlaying(bool _instant) {
		lastClickedSlot = this;
		lastPlayedTrack = track;

		// Mouse-over animation is turned off while playing so the click animation's end pose stays
		// visible.
		buttonPlay.button.animOnMouseOverMode = AnimatedScreenButton.Mode.None;
		if (_instant) {
			buttonPlay.button.animOnClick.goToEnd();
		}
	}
	private void onButtonClicked() {
		if (lastPlayedTrack == track) {
			onClickStop();
		}
		else {
			onClickPlay();
		}
	}
	private void onClickPlay() {
		if (lastClickedSlot) {
			lastClickedSlot.clear();
		}
		setPlaying(false);
		Debug.Log("play track " + track.name, track.track);
		Manager.audio.MusicPlayer.PlayTrack(track.track);
		if (Manager.mainMenu) {
			// The track is also stored as the main menu's background music.
			Manager.mainMenu.backgroundMusic = track.track;
		}
	}
	private void onClickStop() {
		lastClickedSlot = null;
		lastPlayedTrack = null;
		clear();
		if (Manager.mainMenu) {
			Manager.audio.MusicPlayer.PlayTrack(Manager.mainMenu.defaultBackgroundMusic);
		}
		else if (BtmMain.Instance.Level != null) {
			Manager.audio.MusicPlayer.PlayTracklist(BtmMain.Instance.Level);
		}
		else {
			Manager.audio.MusicPlayer.StopTrack();
		}
	}

	/// <summary>
	/// True while the pointer is over the play button.
	/// </summary>
	public bool checkInput() {
		return buttonPlay.button.isMouseOver;
	}
}
