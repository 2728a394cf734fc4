using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// The timer is to be used for performance tracking purposes.
/// </summary>
public class FHighPerfTimer
{
    private long startTime;
    private long stopTime;
    private long current;
    private long freq;

    /// <summary>
    /// Initializes a new instance of the timer class.
    /// </summary>
    public FHighPerfTimer()
    {
        startTime   = 0L;
        stopTime    = 0L;

        freq = Stopwatch.Frequency;
    }

    /// <summary>Builds an automatically started instance.</summary>
    /// <returns>An instance that is already Start()'ed</returns>
    public static FHighPerfTimer CreateAndStart()
    {
        FHighPerfTimer timer = new FHighPerfTimer();
        timer.Start();
        return timer;
    }

    /// <summary>
    /// Sets the timer to the current time as its start.
    /// </summary>
    public void Start()
    {
        //give chance to another thread to run, giving the timer a better chance to not have its results interrupted.
        Thread.Sleep(0);
        GetNow(out startTime);
    }

    /// <summary>
    /// Gets the timer's stop time as the current time for calculations of performance.
    /// </summary>
    public void Stop()
    {
        GetNow(out stopTime);
    }

    /// <summary>
    /// Returns the duration since the timer was last started (start-&gt;now)
    /// </summary>
    /// <returns>Duration in format of long</returns>
    public long CurrentDurationMilliLong
    {
        get
        {
            GetNow(out current);
            return (long)(((double)(current - startTime) / (double)freq) * 1000d);
        }
    }

    /// <summary>
    /// Returns the duration between last call of the Start() method and the Stop() method, in seconds.
    /// </summary>
    /// <returns>Duration in Seconds (decimal)</returns>
    public double Duration
    {
        get
        {
            return (double)(stopTime - startTime)/(double)freq;
        }
    }


    /// <summary>
    /// Returns the duration between last call start/stop, measured in milliseconds.
    /// </summary>
    /// <returns>Duration time in milliseconds (ms) (decimal)</returns>
    public double DurationMilli
    {
        get
        {
            return ((double) (stopTime - startTime) / (double) freq)*1000d;
        }
    }


    /// <summary>
    /// Returns the duration between start/stop calls, in microseconds.
    /// </summary>
    public double DurationMicro
    {
        get
        {
            return ((double)(stopTime - startTime) / (double)freq) * 1000000d;
        }
    }

    /// <summary>
    /// Returns the duration between last call of the Start() method and the Stop() method, in milliseconds.
    /// </summary>
    /// <returns>Duration in Milliseconds (ms) (long)</returns>
    public long DurationMilliLong
    {
        get
        {
            return (long)(((double)(stopTime - startTime) / (double)freq) * 1000d);
        }
    }

    /// <summary>
    /// Returns the duration between last call of the Start() method 
    /// and the Stop() method, in milliseconds as a string format.
    /// </summary>
    /// <returns>Duration in Milliseconds (ms) as string format.</returns>
    public string DisplayStringInMS
    {
        get
        {
            double dur = ((double)(stopTime - startTime) / (double)freq) * 1000d;
            return dur.ToString() + " ms.";
        }
    }


    /// <summary>
    /// Returns the duration between last call of the Start() method 
    /// and the Stop() method, in milliseconds as a string format,
    /// using only three decimal precision for the ms time.
    /// </summary>
    /// <returns>Duration in Milliseconds (ms) as string format with three decimal places.</returns>
    public string DisplayStringInMSRounded
    {
        get
        {
            double dur = ((double)(stopTime - startTime) / (double)freq) * 1000d;
            return (Math.Round(dur,3)).ToString() + " ms.";
        }
    }

    /// <summary>
    /// This method gets the current time to be used for performance measurement.
    /// </summary>
    /// <param name="value">OUT: A reference to assign the current time to.</param>
    protected void GetNow(out long value)
    {
        value = Stopwatch.GetTimestamp();
    }
}
