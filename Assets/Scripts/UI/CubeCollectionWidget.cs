/*
 * Shows the current chapter's gem count, collected over total, sliding and fading in when Show is
 * called and retreating three seconds later. Show fills the label and sets the timer; Update
 * counts it down on unscaled time.
 */
using System.Text;
using UnityEngine;

public class CubeCollectionWidget : MonoBehaviour {
    public static CubeCollectionWidget instance;
    public CanvasGroup canvasGroup;
    public RectTransform container;
    public TMPro.TextMeshProUGUI label;

    bool visible;
    private float hideIn;

    void Start() {
        instance = this;
        Vector2 position = container.anchoredPosition;
        // 103 is the hidden x offset; Update eases toward 0 while visible.
        position.x = 103;
        canvasGroup.alpha = 0;
        container.anchoredPosition = position;
    }

    static StringBuilder sb = new StringBuilder();

    public void Show() {
        visible = true;
        hideIn = 3;
        sb.Clear();
        sb.Append(State.Current.chapter.gemsPersistent.Count);
        sb.Append('/');
        sb.Append(LevelData.chapters[State.Current.ChapterIndex].gems.Count);
        label.text = sb.ToString();
    }

    void Update() {
        if (visible) {
            hideIn -= Time.unscaledDeltaTime;
            if (hideIn <= 0) {
                visible = false;
            }
        }

        Vector2 position = container.anchoredPosition;
        // A per-frame lerp factor makes the approach exponential, faster when showing (10) than
        // hiding (5).
        position.x = Mathf.Lerp(position.x, visible ? 0 : 103f, Time.unscaledDeltaTime * (visible ? 10 : 5f));
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, visible ? 1 : 0, Time.unscaledDeltaTime * (visible ? 10 : 5f));
        container.anchoredPosition = position;
    }
}
