using System;
using System.Collections;
using System.Collections.Generic;

/*
 * A fixed-capacity ring of the newest items. Put appends; when the ring is full and overflow is
 * allowed the oldest item is dropped. Peek(n) counts from the newest starting at 1, PeekBack(i)
 * from the newest starting at 0, and enumeration goes from the oldest to the newest.
 */
public class CircularBuffer<T> : IEnumerable<T>
{
    protected T[] mItems;
    protected int mStart = 0;
    protected int mCount = 0;
    protected bool mAllowOverflow;

    public CircularBuffer(int capacity, bool allowOverflow)
    {
        mItems = new T[capacity];
        mAllowOverflow = allowOverflow;
    }

    public int Count
    {
        get { return mCount; }
    }

    public int Size
    {
        get { return mCount; }
    }

    public void Put(T item)
    {
        if (mCount < mItems.Length)
        {
            mItems[(mStart + mCount) % mItems.Length] = item;
            mCount++;
            return;
        }

        if (!mAllowOverflow)
        {
            throw new InvalidOperationException("CircularBuffer is full.");
        }

        // full: the newest takes the place of the oldest
        mItems[mStart] = item;
        mStart = (mStart + 1) % mItems.Length;
    }

    /** The n-th newest item: Peek(1) is the last one Put */
    public T Peek(int n)
    {
        return PeekBack(n - 1);
    }

    /** The item i places back from the newest: PeekBack(0) is the last one Put */
    public T PeekBack(int i)
    {
        if (i < 0 || i >= mCount)
        {
            throw new ArgumentOutOfRangeException("i");
        }
        return mItems[(mStart + mCount - 1 - i) % mItems.Length];
    }

    /** The last item Put */
    public T PeekLast()
    {
        return PeekBack(0);
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < mCount; i++)
        {
            yield return mItems[(mStart + i) % mItems.Length];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
