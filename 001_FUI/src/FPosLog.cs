/*
 * Keeps (time, position) samples in the order they were added and drops the ones older than the
 * age limit when asked. Purging assumes the entries were added with non-decreasing times.
 */
using System.Collections.Generic;
using UnityEngine;

// Time-stamped history of a position, keeping only the entries of the last MaxAge seconds.
public class FPosLog
{
    protected struct Entry
    {
        public float Time;
        public Vector3 Pos;
    }

    protected float mMaxAge;
    protected List<Entry> mEntries = new List<Entry>();

    public FPosLog(float maxAge)
    {
        mMaxAge = maxAge;
    }

    public void AddEntry(float time, Vector3 pos)
    {
        Entry entry;
        entry.Time = time;
        entry.Pos = pos;
        mEntries.Add(entry);
    }

    public void PurgeExpiredEntries(float time)
    {
        // Counts from the oldest entry and stops at the first one within MaxAge, so an entry
        // exactly MaxAge old stays. With MaxAge 2 at time 10, entries at 7 and 8.5 lose only the
        // first.
        int numExpired = 0;
        while (numExpired < mEntries.Count && time - mEntries[numExpired].Time > mMaxAge)
        {
            numExpired++;
        }

        if (numExpired > 0)
        {
            mEntries.RemoveRange(0, numExpired);
        }
    }
}
