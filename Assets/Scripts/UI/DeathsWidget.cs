/*
 * Displays the death count from State.Current, sliding, fading and growing vertically into view
 * while the player is in the death state or the level is paused, but only with
 * UserSettings.deathCounter on. Update eases x position, alpha and y scale toward the shown or
 * hidden values on unscaled time.
 */
using UnityEngine;

public class DeathsWidget : MonoBehaviour {
    public RectTransform container;
    public TMPro.TextMeshProUGUI lblDeaths;

    public int prevDeaths = 0;

    public CanvasGroup canvasGroup;

    void Start() {
        int deaths = State.Current.deaths;
        Vector2 position = container.anchoredPosition;
        position.x =103;
        canvasGroup.alpha = 0;
        container.anchoredPosition = position;
        
        // Starts at zero height, so the first show grows the widget in.
        transform.localScale = new Vector3 {
            x = 1,
            y = 0,
        };
        
        prevDeaths = State.Current.deaths;
        
        lblDeaths.text = State.Current.deaths.ToString();
    }

    void Update() {
        bool visible = false;

        Miremex.Player player = Miremex.LevelManager.instance.player;
        if (player.state == player.states.death && UserSettings.deathCounter) {
            visible = true;
        }

        // The label is rewritten only when the count differs from prevDeaths, avoiding a new
        // string every frame.
        if (prevDeaths != State.Current.deaths) {
            lblDeaths.text = State.Current.deaths.ToString();
            prevDeaths = State.Current.deaths;
        }


        if (Miremex.LevelManager.instance.paused && UserSettings.deathCounter) {
            visible = true;
        }
        
        Vector2 position = container.anchoredPosition;
        position.x = Mathf.Lerp(position.x, visible ? 0 : 103f, Time.unscaledDeltaTime * (visible ? 10 : 5f));
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, visible ? 1 : 0, Time.unscaledDeltaTime * (visible ? 10 : 5f));
        transform.localScale = new Vector3 {
            x = 1,
            y = Mathf.Lerp(transform.localScale.y, visible ? 1 : 0, Time.unscaledDeltaTime * (visible ? 10 : 5f)),
        };
        container.anchoredPosition = position;
    }
}
