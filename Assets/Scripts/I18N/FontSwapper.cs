/*
 * Keeps a TextMeshPro label's font matching Translator.Lang: on each language change it uses that
 * language's replacement font, or restores the label's first-seen font.
 */
using UnityEngine;
using TMPro;

public class FontSwapper : MonoBehaviour
{
    TextMeshProUGUI label;

    TMP_FontAsset originalFont;

    Translator.Language prevLang;

    void Awake()
    {
        label = GetComponent<TextMeshProUGUI>();
        CheckOriginalFont();

        // Starting from Empty makes the first LateUpdate apply a font, since the Lang getter
        // resolves Empty to a real language.
        prevLang = Translator.Language.Empty;
    }
    void CheckOriginalFont()
    {
        if (originalFont == null && label != null)
        {
            originalFont = label.font;
        }
    }
    void LateUpdate()
    {
        CheckOriginalFont();

        if (prevLang != Translator.Lang)
        {
            prevLang = Translator.Lang;
            if (Translator.Lang.asset.replacementFont == null)
            {
                label.font = originalFont;
            }
            else
            {
                label.font = Translator.Lang.asset.replacementFont;
            }
        }
    }
}
