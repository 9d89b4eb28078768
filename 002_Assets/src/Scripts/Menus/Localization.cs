using System;
using System.Collections.Generic;
using UnityEngine;

// The game's texts in the chosen language; each language is a text of "key = value" lines.
public class Localization : MonoBehaviour
{
	[Serializable]
	public class Language
	{
		public string name;
		public TextAsset texts;
	}

	// public prop references
	public Language[] languages = new Language[0];

	// private
	private static Localization m_instance;
	private string m_currentLanguageName;
	private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

	// the one a scene holds, or a new one when none does
	public static Localization instance
	{
		get
		{
			if (!m_instance)
			{
				new GameObject("Localization").AddComponent<Localization>();
			}
			return m_instance;
		}
	}

	public string currentLanguageName
	{
		get { return m_currentLanguageName; }
		set
		{
			if (value != m_currentLanguageName)
			{
				m_currentLanguageName = value;
				PlayerPrefs.SetString("Language", value);
				load();
			}
		}
	}

	protected void Awake()
	{
		m_instance = this;
		// the language chosen before, else the first
		if (m_currentLanguageName == null && languages.Length > 0)
		{
			string chosen = PlayerPrefs.GetString("Language");
			currentLanguageName = Array.Exists(languages, l => l.name == chosen) ? chosen : languages[0].name;
		}
	}

	// the text of _key, or _key itself when the language lacks it
	public string Get(string _key)
	{
		string text;
		return m_texts.TryGetValue(_key, out text) ? text : _key;
	}

	private void load()
	{
		m_texts.Clear();
		Language language = Array.Find(languages, l => l.name == m_currentLanguageName);
		if (language == null || language.texts == null)
		{
			return;
		}

		foreach (string line in language.texts.text.Split('\n'))
		{
			int equal = line.IndexOf('=');
			if (equal > 0)
			{
				m_texts[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim().Replace("\\n", "\n");
			}
		}
	}
}
