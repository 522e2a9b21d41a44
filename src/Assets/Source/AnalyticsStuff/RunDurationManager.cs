/*
 * Static run clock shared by the displayer and telemetry. StartRunDuration replaces the stopwatch,
 * so each start counts from zero, and StopRunDuration freezes it. GetRunDuration adds
 * durationOffset, which is set outside this class: 5 min elapsed plus a 1 h offset gives 1:05:00.
 * Before any start it logs an error and returns zero.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class RunDurationManager : MonoBehaviour
{
    public static Stopwatch stopWatch;
    public static TimeSpan durationOffset;

    public static void StartRunDuration()
    {
        stopWatch = new Stopwatch();
        stopWatch.Start();
    }

    public static void StopRunDuration()
    {
        if (stopWatch == null)
        {
            UnityEngine.Debug.LogError("RunDurationManager.StopRunDuration() was called before StartRunDuration()");
            return;
        }

        stopWatch.Stop();
    }

    public static TimeSpan GetRunDuration()
    {
        if (stopWatch == null)
        {
            UnityEngine.Debug.LogError("RunDurationManager.StopRunDuration() was not called before GetRunDuration()");
            return TimeSpan.Zero;
        }

        if (durationOffset != TimeSpan.Zero)
        {
            return stopWatch.Elapsed + durationOffset;
        }

        return stopWatch.Elapsed;
    }
}
