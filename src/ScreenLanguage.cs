/*
 * Builds a language picker with one button per entry in the settings' language dictionary, laid
 * out in a grid, and checks the entry whose key equals the current Localization.language.
 * Selecting a button unchecks every child, checks the chosen one, sets Localization.language to
 * its value and re-localizes the title. ValidateLanguage maps any key missing from that dictionary
 * to "English".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ScreenLanguage : ScreenBase {
    public UIGrid   oGrid;
    public UILabel  oTitle;

    private GameObject _prefab;
    private GameObject[] _children;

    private void Start() {
        _prefab = Resources.Load("UI/Prefabs/Parts/LanguageButton", typeof(GameObject)) as GameObject;

        Dictionary<string, string> languages = GameSettings.GetInstance().loc;
        // The keys are copied to an array so that one index ties each child to its code and its
        // display name.
        string[] languageCodes = languages.Keys.ToArray();

        _children = new GameObject[languageCodes.Length];

        for (int i = 0; i < _children.Length; ++i) {
            _children[i] = NGUITools.AddChild(oGrid.gameObject, _prefab);

            ButtonLanguage component = _children[i].GetComponent<ButtonLanguage>();
            component.SetLanguage(languages[languageCodes[i]], languageCodes[i]);

            if (languageCodes[i] == Localization.language) {
                component.Check();
            } else {
                component.Uncheck();
            }
        }
    }

    private void OnDestroy()
    {
        _children = null;
        _prefab = null;
    }

    public void ActionSelect(GameObject source) {
        // Every check is cleared first, so the chosen button ends up as the one marked.
        foreach (GameObject child in _children) {
            if (child != null) {
                ButtonLanguage component = child.GetComponent<ButtonLanguage>();
                
                // Make sure we actually got the component
                if (component == null) {
                    Debug.LogError("Unable to find the ButtonLanguage script!");
                }

                component.Uncheck();
            }
        }

        ButtonLanguage sourceComponent = source.GetComponent<ButtonLanguage>();
        sourceComponent.Check();

        Debug.Log("Set the language to " + sourceComponent.GetLanguage());

        // Set the language to the language which has just been chosen
        Localization.language = sourceComponent.GetLanguage();
        // The title is read after the language changes, so it appears in the newly chosen
        // language.
        oTitle.text = Localization.Get("STR_SELECT_LANGUAGE");
    }

    public static string ValidateLanguage(string language) {
		Dictionary<string, string> languages = GameSettings.GetInstance().loc;
		
		// A null language makes ContainsKey throw instead of falling back to the default.
		if (languages.ContainsKey(language)) {
			return language;
		}
		
        // Return the default language
        return "English";
    }
}
