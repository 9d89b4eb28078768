/*
 * Binds two sliders and a toggle to AudioPrefs: on Awake the widgets take the current prefs, and
 * each later change is written back.
 */
using UnityEngine;

public class MenuOptionsAudio : BaseMonoBehaviour {
	public UISlider fxVolume;
	public UISlider musicVolume;
	public UIToggle mute;

	protected void Awake() {
		// Values are assigned before the handlers are added, so this initial copy does not write
		// back to AudioPrefs.
		fxVolume.value = AudioPrefs.fxVolume;
		musicVolume.value = AudioPrefs.musicVolume;
		mute.value = AudioPrefs.mute;

		EventDelegate.Add(fxVolume.onChange, () => {
			AudioPrefs.fxVolume = fxVolume.value;
		});
		EventDelegate.Add(musicVolume.onChange, () => {
			AudioPrefs.musicVolume = musicVolume.value;
		});
		EventDelegate.Add(mute.onChange, () => {
			AudioPrefs.mute = mute.value;
		});
	}
}
