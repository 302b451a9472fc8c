using System.Diagnostics;
using System.Threading;
using UnityEngine;

// Holds each frame to 1/frameRate of real time when vsync does not (Time.captureFramerate alone runs as fast as it can)
public class ForceRenderRate : MonoBehaviour
{
    public int frameRate = 60;

    private Stopwatch stopwatch = new Stopwatch();
    private long nextFrame;

    public void Reset()
    {
        stopwatch.Restart();
        nextFrame = 0;
    }

    private void LateUpdate()
    {
        // Does nothing while frameRate is not positive or vsync is on.
        if (frameRate <= 0 || QualitySettings.vSyncCount != 0)
        {
            return;
        }
        if (!stopwatch.IsRunning)
        {
            Reset();
        }
        // The target moves one frame per call. At 10,000,000 ticks per second and 60 fps that is
        // 166,666 ticks, with the remainder dropped.
        nextFrame += Stopwatch.Frequency / frameRate;
        long wait = nextFrame - stopwatch.ElapsedTicks;
        if (wait > 0)
        {
            Thread.Sleep((int)(wait * 1000 / Stopwatch.Frequency));
        }
        else
        {
            // A late frame resets the target to now instead of racing to catch up.
            nextFrame = stopwatch.ElapsedTicks;
        }
    }
}
