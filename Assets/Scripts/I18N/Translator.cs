/*
 * Serves translated strings for the current language and keeps TextMeshPro labels showing them.
 * The language is resolved lazily from a saved PlayerPrefs choice or the system language, and its
 * LanguageAsset is cached in a static field that Translate reads. Enabled Translator components
 * register in a static list; assigning Lang saves the choice, reloads the cached asset, refreshes
 * each registered label and then raises ChangeLanguage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Translator : MonoBehaviour
{
    public enum Group
    {
        Unknown,
        UI,
        Dialog,
        Unused
    }

    /// <summary>
    /// Asset of the current language, read by Translate; filled by Init, by the Lang setter, or
    /// lazily on the first Translate call.
    /// </summary>
    static LanguageAsset asset;

    public static int orderCounter = 0;

    /// <summary>
    /// OnEnable adds and OnDisable removes, so the Lang setter refreshes only labels that are
    /// enabled at that moment.
    /// </summary>
    public static List<Translator> activeTranslators = new List<Translator>();

    public static bool UseLanguages => true;

    /// <summary>
    /// True only with no saved choice and a resolved language other than English whose ask is set,
    /// e.g. nothing saved and a Russian system language.
    /// </summary>
    public static bool ShowSelectionAtLaunch => UseLanguages && (!LanguageSet) && Lang != Language.English && Lang.ask;

    /// <summary>
    /// In the editor this reports Russian whatever the machine's setting, so play mode with no
    /// saved choice resolves to Russian.
    /// </summary>
    public static SystemLanguage SystemLanguage
    {
        get
        {
            if (Application.isEditor)
            {
                return SystemLanguage.Russian;
            }
            else
            {
                return Application.systemLanguage;
            }
        }
    }

    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        asset = Lang.asset;
    }
    public static event Action<Language> ChangeLanguage;

    /// <summary>
    /// GetLanguage only matches these, so French, Italian and the other defined but unlisted
    /// languages resolve to English.
    /// </summary>
    public static List<Language> supportedLanguages = new List<Language> {
        Language.English,
        Language.Dutch,
        Language.Finnish,
        Language.German,
        Language.Portuguese,
        Language.Russian,
        Language.Spanish,
    };

    /// <summary>
    /// Identity is the pair of englishName and systemLanguage; the static instances are the values
    /// used throughout.
    /// </summary>
    public struct Language
    {
        public static Language English = new Language(SystemLanguage.English, "English", false);
        public static Language Dutch = new Language(SystemLanguage.Dutch, "Dutch", true);
        public static Language Finnish = new Language(SystemLanguage.Finnish, "Finnish", true);
        public static Language French = new Language(SystemLanguage.French, "French", true);
        public static Language German = new Language(SystemLanguage.German, "German", true);
        public static Language Spanish = new Language(SystemLanguage.Spanish, "Spanish", true);
        public static Language Italian = new Language(SystemLanguage.Italian, "Italian", true);
        public static Language Japanese = new Language(SystemLanguage.Japanese, "Japanese", false);
        public static Language ChineseSimplified = new Language(SystemLanguage.ChineseSimplified, "ChineseSimplified", true);
        public static Language ChineseTraditional = new Language(SystemLanguage.ChineseTraditional, "ChineseTraditional", false);
        public static Language Portuguese = new Language(SystemLanguage.Portuguese, "Portuguese", true);
        public static Language Korean = new Language(SystemLanguage.Korean, "Korean", true);
        public static Language Russian = new Language(SystemLanguage.Russian, "Russian", true);
        public static Language Pirate = new Language(SystemLanguage.Unknown, "Pirate", true);
        public static Language Empty = new Language(SystemLanguage.Unknown, null, false);

        public readonly SystemLanguage systemLanguage;
        /// <summary>
        /// Inside this struct asset names the instance property below, so this loads this
        /// language's own asset and shows its nativeName, falling back to englishName.
        /// </summary>
        public string LanguageString
        {
            get
            {
                if (asset != null)
                {
                    return asset.nativeName;
                }
                return englishName;
            }
        }
        public readonly string englishName;

        public bool ask;

        public Language(SystemLanguage systemLanguage, string englishName, bool ask)
        {
            this.systemLanguage = systemLanguage;
            this.englishName = englishName;
            this.ask = ask;
        }

        public override string ToString()
        {
            return englishName;
        }
        public override int GetHashCode()
        {
            return (englishName, systemLanguage).GetHashCode();
        }
        /// <summary>
        /// A boxed SystemLanguage is compared only by systemLanguage, so Pirate and Empty both
        /// equal SystemLanguage.Unknown; a string is compared only with englishName.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is Language l)
            {
                return l == this;
            }
            else if (other is SystemLanguage sl)
            {
                return sl == this;
            }
            else if (other is string sT)
            {
                return sT == englishName;
            }

            return false;
        }
        /// <summary>
        /// Equality goes through GetHashCode, so two values match when their (englishName,
        /// systemLanguage) hashes match.
        /// </summary>
        public bool Equals(Language other)
        {
            return this.GetHashCode() == other.GetHashCode();
        }
        public bool Equals(SystemLanguage other)
        {
            return this.systemLanguage == other;
        }
        public bool Equals(string other)
        {
            return this.englishName == other;
        }
        public static bool operator ==(Language left, SystemLanguage right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(Language left, SystemLanguage right)
        {
            return !left.Equals(right);
        }
        public static bool operator ==(SystemLanguage left, Language right)
        {
            return right.Equals(left);
        }
        public static bool operator !=(SystemLanguage left, Language right)
        {
            return !right.Equals(left);
        }
        public static bool operator ==(Language left, string right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(Language left, string right)
        {
            return !left.Equals(right);
        }
        public static bool operator ==(string left, Language right)
        {
            return right.Equals(left);
        }
        public static bool operator !=(string left, Language right)
        {
            return !right.Equals(left);
        }
        public static bool operator ==(Language left, Language right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(Language left, Language right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Shared by every Language value and keyed by the equality above; a load that returns null
        /// is stored too, so a missing asset is not searched for again.
        /// </summary>
        static readonly Dictionary<Language, LanguageAsset> _assets = new Dictionary<Language, LanguageAsset>();

        public LanguageAsset asset { get { if (_assets.TryGetValue(this, out var res)) return res; var l = Resources.Load<LanguageAsset>($"Languages/{englishName}"); _assets[this] = l; return l; } }

        public bool Unlocked
        {
            get
            {
                if (systemLanguage == SystemLanguage.Unknown)
                {
                    return false;
                }
                return true;
            }
        }
    }
    public static bool LanguageSet { get { return PlayerPrefs.HasKey("language"); } }

    static Language _lang = Language.Empty;

    public static Language Lang
    {
        get
        {
            if (!UseLanguages)
                return Language.English;
            // Saved English name first, else the system language; anything unmatched becomes
            // English, e.g. a saved "French" gives English because French is not in
            // supportedLanguages.
            if (_lang == Language.Empty)
            {
                if (PlayerPrefs.HasKey("language"))
                {
                    _lang = GetLanguage(PlayerPrefs.GetString("language"));
                }
                else
                {
                    _lang = GetLanguage(SystemLanguage);
                }
            }
            return _lang;

        }
        set
        {
            // Assigning the language already in use does nothing: nothing is saved and no event
            // fires.
            if (_lang != value)
            {
                if (Application.isEditor)
                {
                    Debug.Log("Set language :: " + value);
                }
                _lang = value;
                // Saving the name makes LanguageSet true, which turns ShowSelectionAtLaunch off
                // from then on.
                PlayerPrefs.SetString("language", value.englishName);

                // The static asset must be swapped before the refresh loop, since SetText reads it
                // through Translate and would otherwise show the old language's text.
                asset = Lang.asset;
                foreach (var t in activeTranslators)
                {
                    t.SetText();
                }
                ChangeLanguage?.Invoke(value);
            }
        }
    }


    /// <summary>
    /// Linear search of supportedLanguages by English name, with English as the fallback for
    /// unknown or null names.
    /// </summary>
    private static Language GetLanguage(string englishName)
    {
        foreach (var l in supportedLanguages)
        {
            if (l == englishName)
            {
                return l;
            }
        }
        return Language.English;
    }
    private static Language GetLanguage(SystemLanguage systemLanguage)
    {
        foreach (var l in supportedLanguages)
        {
            if (l == systemLanguage)
            {
                return l;
            }
        }
        return Language.English;
    }

    public string key;

    TextMeshProUGUI label;

    TMP_FontAsset originalFont;

    public static string TranslateUI(string key, string defaultValue = null, List<string> replacements = null)
    {
        return Translate(Group.UI, key, defaultValue, replacements);
    }
    public static string TranslateDialog(string key, string defaultValue = null, List<string> replacements = null)
    {
        return Translate(Group.Dialog, key, defaultValue, replacements);
    }
    /// <summary>
    /// Looks key up in the cached asset's group dictionary and replaces each &amp;i; token with
    /// replacements[i], skipping null entries; e.g. "Score: &amp;0;" with ["12"] gives "Score: 12".
    /// A present key with a null value gives null; an absent key gives defaultValue, or key when
    /// that is null or empty.
    /// </summary>
    public static string Translate(Group group, string key, string defaultValue = null, List<string> replacements = null, MonoBehaviour behaviour = null)
    {
        if (asset == null)
        {
            asset = Lang.asset;
        }

        if (asset.dictionaries[group].TryGetValue(key, out var res))
        {
            if (res == null)
            {
                return null;
            }
            if (replacements != null)
            {
                for (int i = 0; i < replacements.Count; i++)
                {
                    if (replacements[i] != null)
                        res = res.Replace("&" + i + ";", replacements[i]);
                }
            }
            return res;
        }

        if (string.IsNullOrEmpty(defaultValue))
        {
            return key;
        }
        else
        {
            return defaultValue;
        }
    }

    void Awake()
    {
        label = GetComponent<TextMeshProUGUI>();
        CheckOriginalFont();
    }

    void CheckOriginalFont()
    {
        if (originalFont == null && label != null)
        {
            originalFont = label.font;
        }
    }

    /// <summary>
    /// Awake has already cached label, so SetText can write to it; registering afterwards lets
    /// later language changes reach this component.
    /// </summary>
    private void OnEnable()
    {
        SetText();
        CheckOriginalFont();
        activeTranslators.Add(this);
    }

    private void OnDisable()
    {
        activeTranslators.Remove(this);
    }

    public void SetText()
    {
        CheckOriginalFont();

        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        if (label != null)
        {
            // Passing the current text as default keeps the authored text when the key has no
            // translation.
            label.text = Translate(Group.UI, key, label.text, null, this);

            // A language without a replacement font gets back the font captured before any swap.
            if (Lang.asset.replacementFont == null)
            {
                label.font = originalFont;
            }
            else
            {
                label.font = Lang.asset.replacementFont;
            }
        }
    }

    /// <summary>
    /// Editor-only hook; an empty key is derived from the label text, e.g. "Start Game" becomes
    /// "start_game".
    /// </summary>
    void OnValidate()
    {
        if (string.IsNullOrEmpty(key))
        {
            this.label = GetComponent<TextMeshProUGUI>();

            if (this.label != null)
            {
                key = this.label.text.ToLower().Replace(' ', '_');
            }
        }
    }
}
