/*
 * Shows the level's chapter code and number while the pause menu is open, sliding in, fading up
 * and growing to 30 units tall, then collapsing when it closes.
 */
using UnityEngine;

public class LevelWidget : MonoBehaviour {
    float hideIn;
    public RectTransform container;
    public TMPro.TextMeshProUGUI lblLevel;

    public CanvasGroup canvasGroup;

    private RectTransform rectTransform {
        get { return transform as RectTransform; }
    }

    void Start() {
        Vector2 position = container.anchoredPosition;
        position.x = 103;
        canvasGroup.alpha = 0;
        container.anchoredPosition = position;
    }

    private bool prevVis = false;
    void Update() {
        bool visible = PauseMenu.instance.visible;

        Miremex.Player player = Miremex.LevelManager.instance.player;
        
        // The text is built only on the frame the pause menu opens, not every frame.
        if (visible && !prevVis) {
            // levelIndex is zero-based: with chapter code 2 and index 2 the label reads 2-3.
            lblLevel.text = "<color=#d0d0d0>" + Translator.TranslateUI("level", "Level") + "</color> " + LevelData.chapters[Miremex.LevelManager.instance.chapterIndex].code + "-" + (Miremex.LevelManager.instance.levelIndex+1);
        }

        prevVis = visible;
        
        Vector2 position = container.anchoredPosition;
        position.x = Mathf.Lerp(position.x, visible ? 0 : 103f, Time.unscaledDeltaTime * (visible ? 10 : 5f));
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, visible ? 1 : 0, Time.unscaledDeltaTime * (visible ? 10 : 5f));
        container.anchoredPosition = position;
        
        Vector2 sizeDelta = rectTransform.sizeDelta;
        // Height eases between 0 and 30, so the widget takes no vertical space while hidden.
        sizeDelta.y = Mathf.Lerp(rectTransform.sizeDelta.y, visible ? 30 : 0, Time.unscaledDeltaTime * 10);
        rectTransform.sizeDelta = sizeDelta;
    }
}
