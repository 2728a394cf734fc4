/*
 * Hands actions from any thread to the main thread: Invoke queues an action, and
 * ExecutePendingActions (called every frame by FUnityServices) runs them there in the order they
 * were queued, all of them or only the oldest one. Actions queued while running are left for
 * the next call.
 */
using System;
using System.Collections.Generic;

public class FDispatcher
{
    protected readonly Queue<Action> mPendingActions = new Queue<Action>();

    public void Invoke(Action action)
    {
        lock (mPendingActions)
        {
            mPendingActions.Enqueue(action);
        }
    }

    public void ExecutePendingActions(bool executeAll)
    {
        Action[] actions;
        lock (mPendingActions)
        {
            if (mPendingActions.Count == 0)
            {
                return;
            }
            if (executeAll)
            {
                actions = mPendingActions.ToArray();
                mPendingActions.Clear();
            }
            else
            {
                actions = new Action[] { mPendingActions.Dequeue() };
            }
        }

        for (int i = 0; i < actions.Length; i++)
        {
            actions[i]();
        }
    }
}
