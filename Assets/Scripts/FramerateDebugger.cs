/*
 * In development builds only, shows the display refresh rate, the vSync count and a measured frame
 * rate; otherwise the object deactivates itself. A coroutine times each batch of 60 frames with
 * wall-clock time and converts the result to frames per second with two decimals.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class FramerateDebugger : MonoBehaviour
{
    public TextMeshProUGUI lblHz;
    public TextMeshProUGUI lblVSync;
    public TextMeshProUGUI lblFPS;

    void Start() {
        if (!MenuManager.DEVBUILD) {
            gameObject.SetActive(false);
            return;
        }
        lblFPS.text = 0.ToString();
        StartCoroutine(CoMeasure());
    }

    private IEnumerator CoMeasure() {
        while(true) {
            lblHz.text = Screen.currentResolution.refreshRate.ToString();
            lblVSync.text = QualitySettings.vSyncCount.ToString();

            var start = DateTime.UtcNow;
            for (int i = 0; i < 60; i++)
                yield return null;

            var interval = DateTime.UtcNow - start;
            // 60 frames in t seconds is 60/t fps; 6000/t is rounded and divided by 100 to keep two
            // decimals. For example, 1.003 s gives 5982.05, which rounds to 5982 and shows as
            // 59.82.
            lblFPS.text = (Math.Round(6000 / interval.TotalSeconds) / 100).ToString();
        }
    }

    void Update()
    {
        
    }
}
