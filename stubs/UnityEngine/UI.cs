// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// canvases and uGUI components keep the values the game sets; nothing is laid out or drawn. A button clicked
// with the pointer calls onClick.
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class InputField : Behaviour
    {
        string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void MoveTextStart(bool shift) { }
    }

    public class Button : Behaviour, EventSystems.IPointerClickHandler
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; set; } = new UnityEvent();
        public void OnPointerClick(EventSystems.PointerEventData eventData) { if (interactable) onClick.Invoke(); }
    }

    public class VerticalLayoutGroup : Behaviour { }

    public class BaseMeshEffect : Behaviour { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
