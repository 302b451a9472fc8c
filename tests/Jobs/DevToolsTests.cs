/*
 * Opens the menus, attaches the dev tools to the menu canvas, and checks the error panel, the
 * input arrows, the framerate readout and the vSync fallback, driven by a logged error and queued
 * keys.
 */
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class DevToolsTests
{
    [Fact]
    public void ErrorPanelFramerateArrowsAndVSyncCheckWorkInADevBuild()
    {
        var dir = Play.ToMenus("devtools");
        var canvas = MenuManager.instance.canvas.transform;
        Host.DevTools.Game(canvas);
        // The error panel starts inactive, so the search has to include inactive children.
        var debugger = canvas.GetComponentInChildren<Debugger>(true);
        var arrows = canvas.GetComponentInChildren<InputDebug>();
        var fps = canvas.GetComponentInChildren<FramerateDebugger>();
        Play.Frames(1);
        Assert.False(debugger.gameObject.activeSelf);

        Debug.LogError("something broke");
        Assert.True(debugger.gameObject.activeSelf);
        Assert.StartsWith("something broke", debugger.label.text);
        // Clicking the panel's button hides it again.
        debugger.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(debugger.gameObject.activeSelf);

        UserSettings.vSync = true;
        // Both keys are held for 100 frames from the next frame on, so they are still down at the
        // 90-frame check. That makes the right arrow white and the left one half transparent.
        EngineLoop.PressKey(KeyCode.F11, Time.frameCount + 1, 100);
        EngineLoop.PressKey(KeyCode.RightArrow, Time.frameCount + 1, 100);
        Play.Frames(90);
        Assert.Equal(Color.white, arrows.right.color);
        Assert.Equal(new Color(1f, 1f, 1f, 0.5f), arrows.left.color);
        // With vSync requested, the settings report a failure and vSyncCount ends at 0.
        Assert.True(UserSettings.vSyncFailed);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal("60", fps.lblHz.text);
        Assert.NotEqual("0", fps.lblFPS.text);
        Assert.False(Object.FindObjectOfType<Screenshotter>().enabled);
        // The Screenshots folder is checked under the directory that ToMenus returned, and must
        // not exist.
        Assert.False(Directory.Exists(Path.Combine(dir, "Screenshots")));
    }
}
