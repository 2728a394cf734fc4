// Stand-in for UnityEngine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float mWaitUntil = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (mWaitUntil < 0f)
                {
                    mWaitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < mWaitUntil;
                if (!wait)
                {
                    mWaitUntil = -1f;
                }
                return wait;
            }
        }
    }

    /// <summary>An operation that completes later; the engine or a stand-in marks it done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool mIsDone;
        internal float mProgress;
        /// <summary>Work to run once the operation may complete (e.g. the scene switch of LoadSceneAsync).</summary>
        internal Action mOnComplete;

        /// <summary>
        /// Unlike Unity's AsyncOperation, there is no public completed event, so callers poll
        /// isDone or yield the operation.
        /// </summary>
        public virtual bool isDone
        {
            get { return mIsDone; }
        }

        public virtual float progress
        {
            get { return mIsDone ? 1f : mProgress; }
        }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Marks the operation done.</summary>
        internal void Complete()
        {
            if (mIsDone)
            {
                return;
            }
            mProgress = 1f;
            mIsDone = true;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object mAsset;

        public Object asset
        {
            get { return mAsset; }
        }
    }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside their caller).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        internal readonly string mMethodName;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWaitFor;
        internal int mYieldFrame;
        internal float mResumeTime;
        internal bool mDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            mOwner = owner;
            mRoutine = routine;
            mMethodName = methodName;
            mStack.Push(routine);
        }

        internal void Stop()
        {
            mDone = true;
            mStack.Clear();
        }

        /// <summary>Whether the wait of the last yield is over in this phase of the frame.</summary>
        internal bool ReadyToResume(bool endOfFramePhase)
        {
            object wait = mWaitFor;
            if (wait is WaitForEndOfFrame)
            {
                return endOfFramePhase;
            }
            if (endOfFramePhase)
            {
                return false;
            }
            if (Time.frameCount <= mYieldFrame)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= mResumeTime;
            }
            if (wait is Coroutine other)
            {
                return other.mDone;
            }
            if (wait is AsyncOperation op)
            {
                return op.isDone;
            }
            return true;
        }

        /// <summary>Runs the coroutine until its next yield (or its end).</summary>
        internal void Advance()
        {
            while (!mDone && mStack.Count > 0)
            {
                IEnumerator top = mStack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, mOwner);
                    Stop();
                    return;
                }
                if (mDone)
                {
                    return;
                }
                if (!moved)
                {
                    mStack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    mStack.Push(nested);
                    continue;
                }
                mWaitFor = current;
                mYieldFrame = Time.frameCount;
                if (current is WaitForSeconds wfs)
                {
                    mResumeTime = Time.time + wfs.mSeconds;
                }
                return;
            }
            mDone = true;
        }
    }
}
