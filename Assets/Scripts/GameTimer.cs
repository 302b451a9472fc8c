/*
 * Keeps the game, chapter and chapter-total times, resuming from values stored in State.Current
 * through stopwatches that carry a start offset. Update writes the elapsed ticks back each frame,
 * so they persist. Timers pause once the game has stayed paused for 0.3 s, on app pause or lost
 * focus, and resume on the first unpaused frame.
 */
using Miremex;
using System.Diagnostics;
using UnityEngine;
using System;

public class GameTimer : MonoBehaviour, ISerializationCallbackReceiver
{
	public static GameTimer instance;

	internal MyStopwatch stopWatchChapter;
	internal MyStopwatch stopWatchChapterTotal;
	internal MyStopwatch stopWatchGame;
	private int chapter;
	internal bool stopTrackingChapter;

	private float pausedTimer;

	private void Start()
	{
		ResetTimers();
		SwitchUtils.FocusChanged += SwitchUtils_FocusChanged;
	}

	public void ResetTimers()
	{
		// TrackChapter creates the chapter watches unstarted, so they are started below.
		TrackChapter();


		stopWatchGame = new MyStopwatch(TimeSpan.FromTicks(State.Current.totalTime));
		stopWatchChapter.Start();
		stopWatchChapterTotal.Start();
		stopWatchGame.Start();
		stopTrackingChapter = false;
		SplitInfo.instance.timersRunning = true;
	}

	internal void TrackChapter()
	{
		chapter = State.Current.ChapterIndex;
		stopWatchChapter = new MyStopwatch(TimeSpan.FromTicks(State.Current.chapter.timer));
		stopWatchChapterTotal = new MyStopwatch(TimeSpan.FromTicks(State.Current.chapter.totalTime));
	}

	private void Update()
	{
		State.Current.totalTime = stopWatchGame.ElapsedTicks;

		SplitInfo.instance.gameTimer = stopWatchGame.ElapsedTicks;

		// Chapter times stop updating after completion or when stopTrackingChapter is set, while
		// game time continues.
		if (!LevelManager.instance.chapterCompleted && !stopTrackingChapter)
		{
			State.Current.chapters[chapter].timer = stopWatchChapter.ElapsedTicks;
			State.Current.chapters[chapter].totalTime = stopWatchChapterTotal.ElapsedTicks;
			SplitInfo.instance.chapterTimer = stopWatchChapter.ElapsedTicks;
		}

		if (LevelManager.instance.paused)
		{
			pausedTimer += Time.unscaledDeltaTime;

			// A pause shorter than 0.3 s leaves the timers running. Past that, Pause is called
			// every frame, and Stop on a stopped watch has no effect.
			if (pausedTimer >= 0.3f)
			{
				Pause();
			}
		}
		else
		{
			// pausedTimer is above zero only on the first frame after a pause, so Resume runs
			// once.
			if (pausedTimer > 0)
			{
				Resume();
			}
			pausedTimer = 0;
		}
		
	}


	private void OnApplicationPause(bool pause)
	{
		if (pause)
			Pause();
		else
			Resume();
	}

	public void Pause()
	{
		// Guards against calls before Start has created the watches.
		if (stopWatchChapter == null)
			return;
		
		SplitInfo.instance.timersRunning = false;

		stopWatchChapter.Stop();
		stopWatchChapterTotal.Stop();
		stopWatchGame.Stop();
	}
	public void Resume()
	{
		if (stopWatchChapter == null)
			return;
		
		SplitInfo.instance.timersRunning = true;

		stopWatchChapter.Start();
		stopWatchChapterTotal.Start();
		stopWatchGame.Start();
	}

	void OnDestroy()
	{
		Pause();

		SplitInfo.instance.timersRunning = false;
		SwitchUtils.FocusChanged -= SwitchUtils_FocusChanged;
	}

	private void SwitchUtils_FocusChanged(bool focused)
	{
		OnApplicationPause(!focused);
	}

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		instance = this;
	}
}

/// <summary>
/// Stopwatch whose elapsed values include a fixed start offset.
/// </summary>
public class MyStopwatch : Stopwatch
{
	public TimeSpan StartOffset { get; private set; }

	public MyStopwatch(TimeSpan startOffset)
	{
		StartOffset = startOffset;
	}

	public TimeSpan ElapsedTime
	{
		get { return new TimeSpan(ElapsedTicks); }
	}

	public new long ElapsedMilliseconds
	{
		get { return base.ElapsedMilliseconds + (long)StartOffset.TotalMilliseconds; }
	}

	public new long ElapsedTicks
	{
		// Uses Elapsed.Ticks, which are TimeSpan ticks, not raw Stopwatch timer ticks, so the
		// units match TimeSpan.FromTicks. Example: a 10 s offset after 2 s of running gives
		// 120,000,000.
		get { return base.Elapsed.Ticks + StartOffset.Ticks; }
	}
}
