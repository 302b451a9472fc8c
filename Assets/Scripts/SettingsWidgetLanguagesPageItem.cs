/*
 * One language entry. It shows the language's name, using the replacement font from the language
 * asset when there is one, and a check mark set through Selected. Select switches Translator.Lang
 * and asks the page to refresh its title.
 */
using TMPro;
using UnityEngine;

public class SettingsWidgetLanguagesPageItem : MonoBehaviour {

public Translator.Language language;
public GameObject check;
public bool Selected {
	set {
		check.SetActive(value);
	}
}
public TextMeshProUGUI label;
SettingsWidgetLanguagesPage page;

internal void Init(SettingsWidgetLanguagesPage page, Translator.Language lang) {
	language = lang;
	label.text = lang.LanguageString;
	if (lang.asset != null && lang.asset.replacementFont != null) {
		label.font = lang.asset.replacementFont;
	}
	this.page = page;
}
public void Select() {
	Translator.Lang = language;

	page.Refresh();
}
}
