/*
 * Runs deferred actions from one hidden Runner object that is created on first use and kept across
 * scene loads. Each task is a function polled every Update and dropped once it returns true. The
 * Delay overloads wrap an action in such a task, counting down seconds or waiting for a frame
 * number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DelayManager
{
    private class Runner : MonoBehaviour
    {
        internal List<Func<bool>> tasks = new List<Func<bool>>();

        private void Update()
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                // Removing at i and stepping i back keeps the next task from being skipped. Tasks
                // added during the loop run in this same frame.
                if (tasks[i]())
                {
                    tasks.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    private static Runner runner;

    // seconds of unscaled game time; paused holds the timer, skip fires at once
    public static void Delay(float seconds, Action action, Func<bool> skip = null, Func<bool> paused = null)
    {
        RepeatUntilTrue(() =>
        {
            if (paused == null || !paused())
            {
                seconds -= Utilities.unscaledDeltaTime;
            }
            if (seconds > 0f && (skip == null || !skip()))
            {
                return false;
            }
            action();
            return true;
        });
    }

    public static void Delay(int frames, Action action)
    {
        // The target frame is fixed at call time, so Delay(2, a) called on frame 100 runs a on the
        // first Runner update at frame 102 or later.
        int frame = Time.frameCount + frames;
        RepeatUntilTrue(() =>
        {
            if (Time.frameCount < frame)
            {
                return false;
            }
            action();
            return true;
        });
    }

    public static void RepeatUntilTrue(Func<bool> task)
    {
        if (runner == null)
        {
            runner = new GameObject("DelayManager").AddComponent<Runner>();
            UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
        }
        runner.tasks.Add(task);
    }
}
