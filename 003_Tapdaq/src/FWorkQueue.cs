/*
 * Runs work items on a fixed set of background threads. When an item's work has run, its
 * completion is queued for the main thread and called from Update (FUnityServices calls Update
 * every frame). Every completion is called, also when the work threw: the exception is then
 * logged as an error on the main thread before the completion runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class FWorkQueue
{
    protected class FWorkItem
    {
        public Action Work;
        public Action OnComplete;
        public Exception Error;
    }

    protected readonly Queue<FWorkItem> mPending = new Queue<FWorkItem>();
    protected readonly Queue<FWorkItem> mCompleted = new Queue<FWorkItem>();
    protected readonly Thread[] mThreads;

    public FWorkQueue(int threadCount)
    {
        mThreads = new Thread[threadCount];
        for (int i = 0; i < threadCount; i++)
        {
            mThreads[i] = new Thread(WorkerLoop);
            mThreads[i].IsBackground = true;
            mThreads[i].Name = "FWorkQueue " + i;
            mThreads[i].Start();
        }
    }

    // Queues work for a worker thread; onComplete (may be null) is called later from Update.
    public void DoWork(Action work, Action onComplete)
    {
        FWorkItem item = new FWorkItem();
        item.Work = work;
        item.OnComplete = onComplete;
        lock (mPending)
        {
            mPending.Enqueue(item);
            Monitor.Pulse(mPending);
        }
    }

    // Main thread: calls the completions of all items finished so far, in the order they finished.
    public void Update()
    {
        while (true)
        {
            FWorkItem item;
            lock (mCompleted)
            {
                if (mCompleted.Count == 0)
                {
                    return;
                }
                item = mCompleted.Dequeue();
            }

            if (item.Error != null)
            {
                Debug.LogError("FWorkQueue: work item failed: " + item.Error);
            }
            if (item.OnComplete != null)
            {
                item.OnComplete();
            }
        }
    }

    protected void WorkerLoop()
    {
        while (true)
        {
            FWorkItem item;
            lock (mPending)
            {
                while (mPending.Count == 0)
                {
                    Monitor.Wait(mPending);
                }
                item = mPending.Dequeue();
            }

            try
            {
                if (item.Work != null)
                {
                    item.Work();
                }
            }
            catch (Exception e)
            {
                item.Error = e;
            }

            lock (mCompleted)
            {
                mCompleted.Enqueue(item);
            }
        }
    }
}
