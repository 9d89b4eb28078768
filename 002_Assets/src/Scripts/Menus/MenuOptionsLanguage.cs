using UnityEngine;
using System.Linq;

public class MenuOptionsLanguage : BaseMonoBehaviour {
	// public prop references
	public UIPopupList languagePopup;

	protected void Awake() {
		// fill the popup with the available languages
		Localization.Language[] languages = Localization.instance.languages;
		languagePopup.items = languages.ToList().ConvertAll(l => l.name);
		languagePopup.value = Localization.instance.currentLanguageName;
	}

	protected void Update() {
		// Written every frame, so a popup change takes effect without an event handler.
		Localization.instance.currentLanguageName = languagePopup.value;
	}
}
