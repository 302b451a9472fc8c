/*
 * In the editor only, captures a numbered PNG into a Screenshots folder under persistent data
 * every frame while game state exists. In builds the component disables itself.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class Screenshotter : MonoBehaviour {

	/// <summary>
	/// Static, so frame numbers keep counting across instances.
	/// </summary>
	static int count;

	IEnumerator Start() {
		if (Application.isEditor) {
			while (true) {
				yield return null;
				TakeScreenshot();
			}
		} else {
			enabled = false;
		}
	}

	void TakeScreenshot() {
		if (State.Current != null) {
			var screenshotPath = Path.Combine(Application.persistentDataPath, "Screenshots");

			if (!Directory.Exists(screenshotPath)) {
				Directory.CreateDirectory(screenshotPath);
			}

			ScreenCapture.CaptureScreenshot(Path.Combine(screenshotPath, "frame " + count++ + ".png"));
		}
	}
}
