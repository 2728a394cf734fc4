/*
 * Profiling. Begin and End push and pop named events on a stack, and each End adds the elapsed
 * Stopwatch ticks to that name's FPerfEntry. FPerf.FrameEnd hands the frame's length to every
 * entry. Each entry folds its per-frame totals into sliding windows of 100 and 1000 frames, backed
 * by circular histories. Every static FPerf method is marked Conditional("FALSE"), so calls to
 * them compile away unless a FALSE symbol is defined. FPerfTimer separately measures split and
 * total seconds from its creation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class FPerfInterval
{
	public int MaxFrameCount;
	public int FrameCount;
	public long TotalTicks;
	public long TotalCalls;
	public long MaxTicks;
	public long TotalFrameLengthTicks;

	public FPerfInterval(int maxFrameCount)
	{
		MaxFrameCount = maxFrameCount;
	}

	/// <summary>
	/// Float division, so with zero calls this is 0/0, which gives NaN rather than throwing.
	/// </summary>
	public float AverageTicks { get { return (float)TotalTicks / (float)TotalCalls; } }
	public float AverageMS { get { return FPerf.cMSPerTick*AverageTicks; } }
	public float MaxMS { get { return FPerf.cMSPerTick * MaxTicks; } }

	public float AverageCallsPerFrame { get { return (float)TotalCalls / (float)FrameCount; } }
	public float AverageTicksPerFrame { get { return (float)TotalTicks / (float)FrameCount; } }
	public float AverageMSPerFrame { get { return FPerf.cMSPerTick * AverageTicksPerFrame; } }
}

public class FPerfEntry
{
	/// <summary>
	/// The history length, equal to the largest window, so the window can read back as far as it
	/// reaches.
	/// </summary>
	public const int cFrameHistory = 1000;

	protected CircularBuffer<long> mFrameTicks;
	protected CircularBuffer<long> mFrameCalls;
	protected CircularBuffer<long> mFrameMaxTicks;

	protected CircularBuffer<long> mFrameLengths;

	protected List<FPerfInterval> mIntervals;

	public FPerfEntry()
	{
		mFrameTicks = new CircularBuffer<long>(cFrameHistory, true);
		mFrameCalls = new CircularBuffer<long>(cFrameHistory, true);
		mFrameMaxTicks = new CircularBuffer<long>(cFrameHistory, true);

		mFrameLengths = new CircularBuffer<long>(cFrameHistory, true);

		List<FPerfInterval> ints = new List<FPerfInterval>();

		ints.Add(
			new FPerfInterval(100)
		);

		ints.Add(
			new FPerfInterval(cFrameHistory)
		);

		mIntervals = ints;
	}

	public string Name { get; set; }
	public int InEventRefCount { get; set; }
	public long TotalTicks { get; set; }
	public long CurrentFrameTicks { get; set; }
	public long OverallMaxTicks { get; set; }
    public long CurrentFrameMaxTicks { get; set; }
	public int TotalCalls { get; set; }
    public int CurrentFrameCalls { get; set; }

    public List<FPerfInterval> Intervals { get { return mIntervals; } }
	

	public void AddElapsed(long elapsedTicks)
	{
		TotalTicks += elapsedTicks;
		CurrentFrameTicks += elapsedTicks;
        OverallMaxTicks = System.Math.Max(OverallMaxTicks, elapsedTicks);
        CurrentFrameMaxTicks = System.Math.Max(CurrentFrameMaxTicks, elapsedTicks);
		++TotalCalls;
		++CurrentFrameCalls;
	}

	/// <summary>
	/// Each interval is a sliding window. FrameCount grows up to MaxFrameCount. Once the history
	/// holds maxFrames frames, the record read at Peek(maxFrames) is subtracted from the totals
	/// before this frame is added, so the sums span at most maxFrames frames.
	/// </summary>
	public void FrameEnd(long frameTicks)
	{
		foreach (var interval in mIntervals)
		{
			int maxFrames = interval.MaxFrameCount;

			if (interval.FrameCount < maxFrames)
			{
				interval.FrameCount++;
			}

			if (mFrameTicks.Size >= maxFrames)
			{
				interval.TotalFrameLengthTicks -= mFrameLengths.Peek(maxFrames);
				interval.TotalTicks -= mFrameTicks.Peek(maxFrames);
				interval.TotalCalls -= mFrameCalls.Peek(maxFrames);

				// If the leaving frame held the window's maximum, the maximum is rebuilt from this
				// frame and the histories at Peek(1..maxFrames-1).
				if (interval.MaxTicks == mFrameMaxTicks.Peek(maxFrames))
				{
					interval.MaxTicks = CurrentFrameMaxTicks;
					for (int frame = maxFrames - 1; frame >= 1; frame--)
					{
						interval.MaxTicks = System.Math.Max(interval.MaxTicks, mFrameMaxTicks.Peek(frame));
					}
				}
			}

			interval.TotalFrameLengthTicks += frameTicks;
			interval.TotalCalls += CurrentFrameCalls;
			interval.TotalTicks += CurrentFrameTicks;
			interval.MaxTicks = System.Math.Max(interval.MaxTicks, CurrentFrameMaxTicks);
		}

		// The histories are written only after the intervals, so the Peek reads above see the
		// history without this frame. The per-frame counters then reset for the next frame.
		mFrameLengths.Put(frameTicks);
		mFrameTicks.Put(CurrentFrameTicks);
		mFrameCalls.Put(CurrentFrameCalls);
		mFrameMaxTicks.Put(CurrentFrameMaxTicks);
		CurrentFrameTicks = 0;
		CurrentFrameCalls = 0;
		CurrentFrameMaxTicks = 0;
	}

	public void Log()
	{
	}
}

public class FPerfEvent
{

	protected long StartTimestamp;

	public FPerfEvent(string name)
	{
		Name = name;
		StartTimestamp = Stopwatch.GetTimestamp();
	}

	public string Name { get; set; }

	public long Stop() 
	{
		long curTimestamp = Stopwatch.GetTimestamp();
		return curTimestamp - StartTimestamp;
	}
}

public class FPerf
{
	protected static List<FPerfEvent> mEventStack = new List<FPerfEvent>();
	protected static Dictionary<string, FPerfEntry> mEntries = new Dictionary<string, FPerfEntry>();
	protected static UnityEngine.MonoBehaviour mHelperBehaviour;
	/// <summary>
	/// Milliseconds per Stopwatch tick: a Frequency of 10,000,000 gives 0.0001.
	/// </summary>
	public static float cMSPerTick = 1000f / (float)Stopwatch.Frequency;

	[System.Diagnostics.Conditional("FALSE")]
	public static void Init(UnityEngine.MonoBehaviour helperBehaviour)
	{
		mHelperBehaviour = helperBehaviour;
		// This coroutine only waits for the end of each frame, so frame lengths come solely from
		// the FrameTimer started below.
		mHelperBehaviour.StartCoroutine(FrameMonitor());

		FrameTimer = Stopwatch.StartNew();
	}

	protected static Stopwatch FrameTimer { get; set; }

	protected static System.Collections.IEnumerator FrameMonitor()
	{
		while (true)
		{
			yield return new UnityEngine.WaitForEndOfFrame();
		}
	}

	[System.Diagnostics.Conditional("FALSE")]
	public static void Begin(string name)
	{
		// The entry is created on the first Begin for a name, and it is kept for later frames.
		FPerfEntry entry = mEntries.Get(name);
		if (entry == null)
		{
			entry = new FPerfEntry();
			entry.Name = name;
			mEntries[name] = entry;
		}

		++entry.InEventRefCount;

		{ 
			mEventStack.Add(new FPerfEvent(name));
		}
	}

	[System.Diagnostics.Conditional("FALSE")]
	public static void End(string name)
	{
		// An event is popped only when the top of the stack has the given name, so nesting must
		// close in reverse order. Begin A, Begin B, End A records nothing and leaves both events
		// on the stack.
		int index = mEventStack.Count-1;
		if (index < 0) { return; }

		FPerfEvent ev = mEventStack[index];
		if (ev.Name != name) { return; }


		long elapsed = ev.Stop();
		mEventStack.RemoveAt(index);


		FPerfEntry entry = mEntries.Get(name);
		if (entry == null) { return; }

		entry.AddElapsed(elapsed);

		--entry.InEventRefCount;
		// Clamped so that unmatched Ends cannot drive the count below zero.
		if (entry.InEventRefCount<0)
		{
			entry.InEventRefCount = 0;
		}
	}

	[System.Diagnostics.Conditional("FALSE")]
	public static void FrameEnd()
	{
		// Measures time since the previous FrameEnd or Init, so Init must run first to create
		// FrameTimer.
		FrameTimer.Stop();
		long frameTicks = FrameTimer.ElapsedTicks;
		FrameTimer = Stopwatch.StartNew();

		foreach (var kvp in mEntries)
		{
			FPerfEntry entry = kvp.Value;
			entry.FrameEnd(frameTicks);
		}
	}

	[System.Diagnostics.Conditional("FALSE")]
	public static void LogAll()
	{
		foreach (var kvp in mEntries)
		{
			FPerfEntry entry = kvp.Value;
			entry.Log();
		}
	}
	
}

public class FPerfTimer
{
	protected Stopwatch mStopwatch;
	protected double mLastSplitTime;
	protected bool mWarning;

	public FPerfTimer(bool warning)
	{
		mWarning = warning;
		mStopwatch = Stopwatch.StartNew();
	}

	public void LogSplit(string splitName)
	{
		// Seconds since the previous split, or since construction for the first split.
		double elapsed = mStopwatch.Elapsed.TotalSeconds - mLastSplitTime;
		string message = splitName + ": " + elapsed;
		mLastSplitTime = mStopwatch.Elapsed.TotalSeconds;
	}

	public void LogTotal(string totalName)
	{
		double elapsed = mStopwatch.Elapsed.TotalSeconds;
		string message =  totalName + ": " + elapsed;
	}
}
