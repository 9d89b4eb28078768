/*
 * Holds default master, music, effects and voice volumes plus music fade-in and fade-out times as
 * editable asset fields.
 */
using UnityEngine;

public class BtmDefaultVolumes : BaseScriptableObject
{
	public float DefaultMasterVolume = 1f;
	public float DefaultMusicVolume = 0.65f;
	public float DefaultFXVolume = 1f;
	public float DefaultVoiceVolume = 1f;
	public float DefaultMusicFadeInMs = 1000f;
	public float DefaultMusicFadeOutMs = 500f;
}
