/*
 * Shows the first error or exception message and stack trace on an on-screen panel in dev builds,
 * and ignores later errors until Hide is called. Awake hides the panel and subscribes to Unity's
 * log event, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Debugger : MonoBehaviour
{
    public TextMeshProUGUI label;
    private bool visible = false;

    public void Awake()
    {
        if (!visible)
        {
            gameObject.SetActive(false);
        }
        // The handler stays subscribed while the object is inactive, so an error can reactivate
        // the panel.
        Application.logMessageReceived += HandleLog;
    }

    private void HandleLog(string condition, string stackTrace, LogType type)
    {
        if (!BuildManager.instance.devBuild)
        {
            return;
        }

        // Later errors are ignored while the panel is showing, so the first error stays on screen.
        if (visible)
        {
            return;
        }

        if (type == LogType.Error || type == LogType.Exception)
        {
            label.text = $"{condition}\n{stackTrace}";
            visible = true;
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        visible = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
    }
}
