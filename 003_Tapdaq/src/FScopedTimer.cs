/*
 * Times the span from construction to Dispose with a Stopwatch and passes the elapsed seconds to a
 * callback, which may be null. FScopedTimerLog supplies a callback that logs the time.
 */
using UnityEngine;
using System;

public class FScopedTimer : IDisposable
{
    protected System.Diagnostics.Stopwatch mStopwatch;
    protected Action<double> mOnComplete;

    public FScopedTimer(Action<double> onComplete)
    {
        mOnComplete = onComplete;
        mStopwatch = System.Diagnostics.Stopwatch.StartNew();
    }

    public void Dispose()
    {
        mStopwatch.Stop();

        double elapsed = mStopwatch.Elapsed.TotalSeconds;

        if (mOnComplete != null)
        {
            mOnComplete(elapsed);
        }
    }
}

public class FScopedTimerLog : FScopedTimer
{
    public FScopedTimerLog(string description = null, bool warning = false, bool inMS = false) : base(null)
    {
        // Formats "description: time", or "elapsed: time" when there is no description. With inMS
        // set, 0.0125 seconds is logged as 12.5.
        mOnComplete = delegate(double elapsed)
        {
            string output;
            if (description != null)
            {
                output = description + ": ";
            }
            else
            {
                output = "elapsed: ";
            }

            if (inMS)
            {
                output += (1000 * elapsed).ToString();
            }
            else
            {
                output += elapsed.ToString();
            }

            if (warning)
            {
                Debug.LogWarning(output);
            }
            else
            {
                Debug.Log(output);
            }
        };
    }
}
