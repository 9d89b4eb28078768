/*
 * Static audio settings (mute, plus master, music, effect and voice volumes) persisted through
 * PlayerPrefsUtility preference objects. Each property reads the stored value and writes through
 * the object's value member.
 */
using UnityEngine;

public static class AudioPrefs
{
	public static bool mute
	{
		get { return m_mute; }
		set { m_mute.value = value; }
	}
	
	public static float masterVolume
	{
		get { return m_masterVolume; }
		set { m_masterVolume.value = value; }
	}
	
	public static float	musicVolume
	{
		get { return m_musicVolume; }
		set { m_musicVolume.value = value; }
	}
	
	public static float fxVolume
	{
		get { return m_fxVolume; }
		set { m_fxVolume.value = value; }
	}

	public static float	voiceVolume
	{
		get { return m_voiceVolume; }
		set { m_voiceVolume.value = value; }
	}

	/// <summary>
	/// Keys and defaults: every volume defaults to 1 and mute to false, except music, which
	/// defaults to 0.65.
	/// </summary>
	static readonly PlayerPrefsUtility.BoolPref		m_mute = new PlayerPrefsUtility.BoolPref("Audio/Mute", false);
	static readonly PlayerPrefsUtility.FloatPref	m_masterVolume = new PlayerPrefsUtility.FloatPref("Audio/MasterVolume", 1f);
	static readonly PlayerPrefsUtility.FloatPref	m_musicVolume = new PlayerPrefsUtility.FloatPref("Audio/MusicVolume", 0.65f);
	static readonly PlayerPrefsUtility.FloatPref	m_fxVolume = new PlayerPrefsUtility.FloatPref("Audio/FxVolume", 1f);
	static readonly PlayerPrefsUtility.FloatPref	m_voiceVolume = new PlayerPrefsUtility.FloatPref("Audio/VoiceVolume", 1f);
}
