/*
 * Two profiling timers that log a text summary through FLog.FinalUnityLog. FCumulativeStopwatch
 * keeps one clock running and charges the time since the last call to a label. FMultiStopwatch
 * keeps an independent named stopwatch per label, measured between Start and Stop or Restart, and
 * records every sample plus a running total. Methods marked Conditional("STOPWATCH") are compiled
 * out of callers unless that symbol is defined. The constructors are not, so the cumulative clock
 * starts at construction regardless.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

public class FCumulativeStopwatch
{
    public enum Sorting
    {
        cUnsorted,
        cAscending,
        cDescending
    }

    private string mStopwatchName;
    private Stopwatch mStopwatch;
    private Dictionary<string, double> mCumulativeTimes;
    private double mCumulativeTime;

    public FCumulativeStopwatch(string name)
    {
        mStopwatchName = name;
        mStopwatch = new Stopwatch();
        mCumulativeTimes = new Dictionary<string, double>();
        mCumulativeTime = 0;

        // Running from construction means the first AddTimingInterval measures from here.
        mStopwatch.Start();
    }

    [Conditional("STOPWATCH")]
    public void AddTimingInterval(string str)
    {
        // Each call ends the current interval and starts the next. For example, "load" after 5 ms
        // then "parse" after 3 ms gives a total of 8 ms. A repeated label adds to its earlier sum.
        mStopwatch.Stop();

        double time = mStopwatch.Elapsed.TotalMilliseconds;
        mCumulativeTime += time;

        double cumulativeTime = 0;
        // A new label leaves cumulativeTime at 0, so its first interval becomes its sum.
        mCumulativeTimes.TryGetValue(str, out cumulativeTime);
        mCumulativeTimes[str] = cumulativeTime + time;

        mStopwatch.Reset();
        mStopwatch.Start();
    }

    [Conditional("STOPWATCH")]
    public void Restart(string name)
    {
        // Renames, drops all labels and the total, and restarts the clock from zero.
        mStopwatchName = name;

        mCumulativeTimes.Clear();
        mCumulativeTime = 0;

        mStopwatch.Reset();
        mStopwatch.Start();
    }

    [Conditional("STOPWATCH")]
    public void LogStopwatchData(Sorting sort)
    {
        StringBuilder sb = new StringBuilder();

        List<KeyValuePair<string, double>> sortedTimes = new List<KeyValuePair<string, double>>(mCumulativeTimes.Count);

        // The longest label sets the pad width so the columns line up, e.g. labels "io" and
        // "render" are both padded to six characters.
        int maxKeyLength = 0;
        foreach (KeyValuePair<string, double> cumulativeTime in mCumulativeTimes)
        {
            sortedTimes.Add(cumulativeTime);
            if (cumulativeTime.Key.Length > maxKeyLength)
            {
                maxKeyLength = cumulativeTime.Key.Length;
            }
        }

        // With cUnsorted the rows keep the dictionary's enumeration order.
        if (sort == Sorting.cAscending)
        {
            sortedTimes.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b)
            {
                if (a.Value < b.Value) return -1;
                if (a.Value > b.Value) return 1;
                return 0;
            });
        }
        else if (sort == Sorting.cDescending)
        {
            sortedTimes.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b)
            {
                if (a.Value < b.Value) return 1;
                if (a.Value > b.Value) return -1;
                return 0;
            });
        }

        sb.AppendLine("********************************************************************************");
        sb.AppendFormat("*** BEGIN CUMULATIVE STOPWATCH SUMMARY ({0})\n", mStopwatchName);
        sb.AppendLine("********************************************************************************");

        sb.AppendFormat("{0}: {1}, ({2:P2})\n", "Total".PadRight(maxKeyLength), mCumulativeTime, mCumulativeTime / mCumulativeTime);

        for (int i = 0; i < mCumulativeTimes.Count; i++)
        {
            // P2 prints each label's share of the total as a percentage, e.g. 2 ms of 8 ms prints
            // 25.00 %.
            sb.AppendFormat("{0}: {1}, ({2:P2})\n", sortedTimes[i].Key.PadRight(maxKeyLength), sortedTimes[i].Value, sortedTimes[i].Value / mCumulativeTime);
        }

        sb.AppendLine("********************************************************************************");
        sb.AppendFormat("*** END CUMULATIVE STOPWATCH SUMMARY ({0})\n", mStopwatchName);
        sb.AppendLine("********************************************************************************");
        FLog.FinalUnityLog(sb.ToString());

        sb = null;
        sortedTimes = null;
    }
}

public class FMultiStopwatch
{
    public enum Sorting
    {
        cUnsorted,
        cAscending,
        cDescending
    }

    private string mStopwatchName;
    /// <summary>
    /// One stopwatch per label; mSampleTimes and mCumulativeTimes are filled together, so they
    /// share the same keys.
    /// </summary>
    private Dictionary<string, Stopwatch> mStopwatches;
    private Dictionary<string, List<double>> mSampleTimes;
    private Dictionary<string, double> mCumulativeTimes;

    public FMultiStopwatch(string name)
    {
        mStopwatchName = name;
        mStopwatches = new Dictionary<string, Stopwatch>();
        mSampleTimes = new Dictionary<string, List<double>>();
        mCumulativeTimes = new Dictionary<string, double>();
    }

    [Conditional("STOPWATCH")]
    public void Start(string name)
    {
        Stopwatch stopwatch = null;
        // The stopwatch is created on first use; starting one that is already running leaves it
        // running.
        if (!mStopwatches.TryGetValue(name, out stopwatch))
        {
            stopwatch = new Stopwatch();
            mStopwatches[name] = stopwatch;
        }
        stopwatch.Start();
    }

    [Conditional("STOPWATCH")]
    public void Stop(string name)
    {
        Stopwatch stopwatch = null;
        // A name that was never started is ignored. Otherwise the elapsed time becomes one sample
        // and is added to the total. The reset means the next Start measures a fresh sample: two
        // runs of 2 ms and 4 ms give samples [2, 4], total 6, count 2.
        if (mStopwatches.TryGetValue(name, out stopwatch))
        {
            stopwatch.Stop();

            List<double> sampleTimes = null;
            if (!mSampleTimes.TryGetValue(name, out sampleTimes))
            {
                sampleTimes = new List<double>();
                mSampleTimes[name] = sampleTimes;
            }
            double time = stopwatch.Elapsed.TotalMilliseconds;
            sampleTimes.Add(time);

            double cumulativeTime = 0;
            mCumulativeTimes.TryGetValue(name, out cumulativeTime);
            cumulativeTime += time;
            mCumulativeTimes[name] = cumulativeTime;

            stopwatch.Reset();
        }
    }

    [Conditional("STOPWATCH")]
    public void Restart(string name)
    {
        Stopwatch stopwatch = null;
        // For a known name, this closes the current sample exactly as Stop does; for an unknown
        // name it only creates the stopwatch. Either way timing begins again below.
        if (mStopwatches.TryGetValue(name, out stopwatch))
        {
            stopwatch.Stop();

            List<double> sampleTimes = null;
            if (!mSampleTimes.TryGetValue(name, out sampleTimes))
            {
                sampleTimes = new List<double>();
                mSampleTimes[name] = sampleTimes;
            }
            double time = stopwatch.Elapsed.TotalMilliseconds;
            sampleTimes.Add(time);

            double cumulativeTime = 0;
            mCumulativeTimes.TryGetValue(name, out cumulativeTime);
            cumulativeTime += time;
            mCumulativeTimes[name] = cumulativeTime;

            stopwatch.Reset();
        }
        else
        {
            stopwatch = new Stopwatch();
            mStopwatches[name] = stopwatch;
        }

        stopwatch.Start();
    }

    [Conditional("STOPWATCH")]
    public void LogStopwatchData(Sorting sort)
    {
        StringBuilder sb = new StringBuilder();

        List<KeyValuePair<string, double>> sortedTimes = new List<KeyValuePair<string, double>>(mCumulativeTimes.Count);

        int maxKeyLength = 0;
        foreach (KeyValuePair<string, double> cumulativeTime in mCumulativeTimes)
        {
            sortedTimes.Add(cumulativeTime);
            if (cumulativeTime.Key.Length > maxKeyLength)
            {
                maxKeyLength = cumulativeTime.Key.Length;
            }
        }

        if (sort == Sorting.cAscending)
        {
            sortedTimes.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b)
            {
                if (a.Value < b.Value) return -1;
                if (a.Value > b.Value) return 1;
                return 0;
            });
        }
        else if (sort == Sorting.cDescending)
        {
            sortedTimes.Sort(delegate(KeyValuePair<string, double> a, KeyValuePair<string, double> b)
            {
                if (a.Value < b.Value) return 1;
                if (a.Value > b.Value) return -1;
                return 0;
            });
        }

        sb.AppendLine("********************************************************************************");
        sb.AppendFormat("*** BEGIN MULTI STOPWATCH SUMMARY ({0})\n", mStopwatchName);
        sb.AppendLine("********************************************************************************");

        for (int i = 0; i < mCumulativeTimes.Count; i++)
        {
            // t is the label's total in milliseconds and ct its sample count; the lookup relies on
            // both dictionaries sharing keys.
            sb.AppendFormat("{0},     t={1},     ct={2}\n", sortedTimes[i].Key, sortedTimes[i].Value, mSampleTimes[sortedTimes[i].Key].Count);
        }

        sb.AppendLine("********************************************************************************");
        sb.AppendFormat("*** END MULTI STOPWATCH SUMMARY ({0})\n", mStopwatchName);
        sb.AppendLine("********************************************************************************");
        FLog.FinalUnityLog(sb.ToString());

        sb = null;
        sortedTimes = null;
    }
}
