/*
 * Fades a full-screen image and loading panel to opaque with game time frozen, then either calls a
 * reload callback or loads a scene asynchronously. Show records the request and starts the fade,
 * and Update raises the alpha each frame until it reaches 1, then branches on reloadLevel. Static
 * calls go through instance, which Awake assigns.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Transition : MonoBehaviour
{
    public static Transition instance;

    [NonSerialized]
    public bool visible;

    public static Action<bool> reloadAction;

    public static Action disableClocksAction;

    public CanvasGroup loadingGroup;

    public Image image;

	private string scene;

	private bool reloadLevel;

	private bool deathScripts;

	private bool loading;

	private bool showing;

	private void Awake()
	{
		instance = this;
		// visible is not serialized, so unless it was set before Awake, the overlay starts
		// inactive.
		if (!this.visible)
		{
			base.gameObject.SetActive(false);
		}
	}

	public static void Show(string scene, bool stopMusic = false, bool reloadLevel = false, bool deathScripts = false)
	{
		Transition.instance.ShowInternal(scene, stopMusic, reloadLevel, deathScripts);
	}

	public static void Hide()
	{
		Transition.instance.HideInternal();
	}

	public float alpha
	{
		get
		{
			return this.image.color.a;
		}
		set
		{
			Color color = this.image.color;
			color.a = value;
			this.image.color = color;
			this.loadingGroup.alpha = value;
		}
	}

	private void ShowInternal(string scene, bool stopMusic, bool reloadLevel, bool deathScripts)
	{
		// A Show call made while the overlay is visible is ignored, so the first request wins.
		if (this.visible)
		{
			return;
		}
		SplitInfo.instance.mode = SplitInfo.Mode.Transitioning;
		this.visible = true;
		base.gameObject.SetActive(true);
		this.scene = scene;
		this.reloadLevel = reloadLevel;
		this.deathScripts = deathScripts;
		if (stopMusic)
		{
			FModMusicPlayer.Stop();
		}
		FmodSoundPlayer.laser.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		FmodSoundPlayer.laserPlaying = false;
		this.alpha = 0f;
		// Game time stops here; the fade in Update uses unscaledDeltaTime, so it keeps running.
		Time.timeScale = 0f;
		this.showing = true;
		// The loading panel appears only for scene loads, not reloads.
		this.loadingGroup.gameObject.SetActive(!reloadLevel);
	}

	private void HideInternal()
	{
		this.visible = false;
		base.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (this.loading)
		{
			return;
		}
		if (!this.showing)
		{
			this.HideInternal();
			return;
		}
		// This moves a fixed fraction of the remaining distance each frame, so alpha only
		// approaches 1. At 60 fps the fraction is 0.2, so alpha goes 0 → 0.2 → 0.36.
		this.alpha = Mathf.Lerp(this.alpha, 1f, Time.unscaledDeltaTime * 12f);
		if (this.alpha == 1f)
		{
			this.showing = false;
			SplitInfo.instance.mode = SplitInfo.Mode.Loading;
			if (this.reloadLevel)
			{
				Time.timeScale = 1f;
				if (Transition.reloadAction != null)
				{
					Transition.reloadAction(this.deathScripts);
				}
				// showing is now false, so the next Update hides the overlay.
				this.visible = false;
				return;
			}
			if (Transition.disableClocksAction != null)
			{
				Transition.disableClocksAction();
			}
			base.StartCoroutine(this.LoadScene(this.scene));
			return;
		}
		else if (this.alpha >= 0.99f)
		{
			if (!this.reloadLevel && Transition.disableClocksAction != null)
			{
				Transition.disableClocksAction();
			}
			this.alpha = 1f;
		}
	}

	private IEnumerator LoadScene(string scene)
	{
		Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Normal;
		GC.Collect();
		// loading is never cleared, so Update stays idle on this instance from now on.
		this.loading = true;
		Time.captureFramerate = 0;
		AsyncOperation async = SceneManager.LoadSceneAsync(scene);
		while (!async.isDone)
		{
			yield return null;
		}
		GC.Collect();
		yield break;
	}
}
