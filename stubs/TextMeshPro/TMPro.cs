// Stand-in for TextMesh Pro (namespace TMPro), written for this .NET build of the game.
// Texts only hold what the game sets: the string exactly as given (rich-text tags untouched),
// the font asset (a ScriptableObject, loaded from Resources like any asset) and the font material.
// Nothing is laid out or drawn.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_fontMaterial;

        public string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public Material fontMaterial { get => m_fontMaterial; set => m_fontMaterial = value; }

        public void SetText(string sourceText) => m_text = sourceText;
        public void SetText(StringBuilder sourceText) => m_text = sourceText?.ToString();
    }

    public class TextMeshProUGUI : TMP_Text
    {
        /// <summary>
        /// Empty here; TextMesh Pro recomputes the text's clipping and masking.
        /// </summary>
        public void RecalculateClipping() { }
        public void RecalculateMasking() { }
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] protected string m_Text = "";

        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
