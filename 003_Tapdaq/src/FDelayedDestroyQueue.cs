/*
 * Lets any thread ask for GameObjects to be destroyed or IDelayedDispose objects to be disposed,
 * and carries out the work on the next Update of a persistent component. Both queues are static
 * and guarded by locks, since requests may arrive from other threads while Update drains them.
 * Awake records the thread that created the component as the main thread, and IsMainThread
 * compares against it.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class FDelayedDestroyQueue : MonoBehaviour
{
    protected static bool mInitialized = false;
    protected static int mMainThreadID;
    protected static List<GameObject> mQueue = new List<GameObject>();
    protected static List<IDelayedDispose> mDisposeQueue = new List<IDelayedDispose>();

    public static void Init()
    {
        // Outside play mode no component is created, so queued requests are never drained and
        // IsMainThread keeps throwing.
        if (Application.isPlaying)
        {
            GameObject go = new GameObject("zDelayedDestroyQueue");
            DontDestroyOnLoad(go);
            go.AddComponent<FDelayedDestroyQueue>();
        }
    }


    public void Awake()
    {
        mMainThreadID = Thread.CurrentThread.ManagedThreadId;

        mInitialized = true;
    }

    public void Update()
    {
        lock (mQueue)
        {
            foreach (GameObject go in mQueue)
            {
                Destroy(go);
            }

            mQueue.Clear();
        }

        lock (mDisposeQueue)
        {
            // Copying and clearing before the calls means an object queued from inside
            // DelayedDispose goes into the emptied list. It is then handled on the next Update
            // rather than during this loop.
            var disposeList = mDisposeQueue.ToArray();
            mDisposeQueue.Clear();

            foreach (var obj in disposeList)
            {
                obj.DelayedDispose();
            }
        }
    }

    public static bool IsMainThread()
    {
        if (!mInitialized)
        {
            throw new System.InvalidOperationException("FDelayedDestroyQueue not yet initialized");
        }

        if (Thread.CurrentThread.ManagedThreadId == mMainThreadID)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Can be called from threads
    /// </summary>
    public static void RequestDestroy(GameObject obj, bool alwaysDelay = false)
    {
        lock (mQueue)
        {
            mQueue.Add(obj);
        }
    }

    public static void RequestDelayedDispose(IDelayedDispose obj, bool alwaysDelay = false)
    {
        lock (mDisposeQueue)
        {
            mDisposeQueue.Add(obj);
        }
    }
}

public interface IDelayedDispose
{
    void DelayedDispose();
}
