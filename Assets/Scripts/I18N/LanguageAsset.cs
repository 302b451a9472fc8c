/*
 * Holds one language's strings as serialized key/value lists for UI and dialog text, plus a native
 * display name and an optional replacement font; OnEnable turns the lists into per-group
 * dictionaries that Translator looks up.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[CreateAssetMenu()]
public class LanguageAsset : ScriptableObject
{
    [System.Serializable]
    public class Item
    {
        public string key;

        [TextArea]
        public string value;

        [System.NonSerialized]
        public int useCount = 0;

        public Translator.Group group = Translator.Group.Unknown;

        [System.NonSerialized]
        public int orderCounter = -1;
    }

    public string nativeName;

    public TMP_FontAsset replacementFont;

    [HideInInspector]
    public List<Item> itemsUnused = new List<Item>();
    [Space]
    public List<Item> itemsUI;
    public List<Item> itemsDialog;

    private void OnEnable()
    {
        // Clearing first lets OnEnable run again on the same asset without Add throwing on group
        // keys that already exist.
        dictionaries.Clear();
        dictionaries.Add(Translator.Group.Dialog, new Dictionary<string, string>());
        dictionaries.Add(Translator.Group.UI, new Dictionary<string, string>());

        for (int i = 0; i < itemsUI.Count; i++)
        {
            var item = itemsUI[i];
            // When a key is duplicated the first entry wins and later ones are skipped.
            if (!dictionaries[Translator.Group.UI].ContainsKey(item.key))
            {
                dictionaries[Translator.Group.UI].Add(item.key, item.value);
            }
        }

        for (int i = 0; i < itemsDialog.Count; i++)
        {
            var item = itemsDialog[i];
            if (!dictionaries[Translator.Group.Dialog].ContainsKey(item.key))
            {
                dictionaries[Translator.Group.Dialog].Add(item.key, item.value);
            }
        }
    }

    public Dictionary<Translator.Group, Dictionary<string, string>> dictionaries = new Dictionary<Translator.Group, Dictionary<string, string>>();

    public static LanguageAsset GetAsset(string lang)
    {
        // lang is a file name, e.g. "German" loads Languages/German; a missing asset gives null.
        return Resources.Load<LanguageAsset>("Languages/" + lang);
    }
}
