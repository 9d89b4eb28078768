using UnityEngine;

// Preferences kept in PlayerPrefs under a key, read back with a default value when the key was never set.
public static class PlayerPrefsUtility
{
	public class BoolPref
	{
		private readonly string m_key;
		private readonly bool m_default;

		public BoolPref(string _key, bool _default)
		{
			m_key = _key;
			m_default = _default;
		}

		// stored as an int: 1 true, 0 false
		public bool value
		{
			get { return PlayerPrefs.GetInt(m_key, m_default ? 1 : 0) != 0; }
			set { PlayerPrefs.SetInt(m_key, value ? 1 : 0); }
		}

		public static implicit operator bool(BoolPref _pref)
		{
			return _pref.value;
		}
	}

	public class FloatPref
	{
		private readonly string m_key;
		private readonly float m_default;

		public FloatPref(string _key, float _default)
		{
			m_key = _key;
			m_default = _default;
		}

		public float value
		{
			get { return PlayerPrefs.GetFloat(m_key, m_default); }
			set { PlayerPrefs.SetFloat(m_key, value); }
		}

		public static implicit operator float(FloatPref _pref)
		{
			return _pref.value;
		}
	}
}
