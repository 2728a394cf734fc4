/*
 * The tween API and its per-frame driver. The first tween added creates a hidden host object
 * (kept across scene loads) with this component, whose Update and LateUpdate advance the tweens of
 * their GoUpdateType (TimeScaleIndependentUpdate ones in Update, by unscaled time). duplicatePropertyRule
 * decides what happens when a new tween drives a property that a running tween on the same target
 * already drives.
 */
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    public static GoEaseType defaultEaseType = GoEaseType.Linear;
    public static GoDuplicatePropertyRuleType duplicatePropertyRule = GoDuplicatePropertyRuleType.None;

    private static Go sInstance;
    private static List<AbstractGoTween> sTweens = new List<AbstractGoTween>();
    private static List<AbstractGoTween> sUpdateBuffer = new List<AbstractGoTween>();

    private static void EnsureInstance()
    {
        if (sInstance == null)
        {
            // tweens left from a driver that was destroyed (an engine reset) go with it
            sTweens.Clear();

            GameObject host = new GameObject("GoKit");
            DontDestroyOnLoad(host);
            sInstance = host.AddComponent<Go>();
        }
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (sTweens.Contains(tween))
        {
            return;
        }

        EnsureInstance();

        GoTween newTween = tween as GoTween;
        if (newTween != null && duplicatePropertyRule != GoDuplicatePropertyRuleType.None)
        {
            List<string> names = newTween.propertyNames();
            for (int i = 0; i < sTweens.Count; i++)
            {
                GoTween running = sTweens[i] as GoTween;
                if (running == null || running.target != newTween.target || running.state == GoTweenState.Destroyed)
                {
                    continue;
                }

                for (int n = 0; n < names.Count; n++)
                {
                    if (!running.containsTweenProperty(names[n]))
                    {
                        continue;
                    }

                    if (duplicatePropertyRule == GoDuplicatePropertyRuleType.RemoveRunningProperty)
                    {
                        running.removeTweenProperty(names[n]);
                    }
                    else
                    {
                        newTween.removeTweenProperty(names[n]);
                    }
                }
            }
        }

        sTweens.Add(tween);
    }

    /// <summary>
    /// Stops the tweens of that target where they are; their completion handlers do not fire.
    /// </summary>
    public static void killAllTweensWithTarget(object target)
    {
        for (int i = sTweens.Count - 1; i >= 0; i--)
        {
            GoTween tween = sTweens[i] as GoTween;
            if (tween != null && tween.target == target)
            {
                tween.destroy();
                sTweens.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Every tween kind here is a GoTween, so this is killAllTweensWithTarget.
    /// </summary>
    public static void killAllAbstractTweensWithTarget(object target)
    {
        killAllTweensWithTarget(target);
    }

    private static void UpdateTweens(GoUpdateType updateType, float deltaTime)
    {
        sUpdateBuffer.Clear();
        for (int i = 0; i < sTweens.Count; i++)
        {
            if (sTweens[i].updateType == updateType)
            {
                sUpdateBuffer.Add(sTweens[i]);
            }
        }

        // handlers may add or kill tweens, so the pass runs over a copy
        for (int i = 0; i < sUpdateBuffer.Count; i++)
        {
            AbstractGoTween tween = sUpdateBuffer[i];
            if (tween.state == GoTweenState.Destroyed)
            {
                continue;
            }

            if (tween.update(deltaTime))
            {
                sTweens.Remove(tween);
            }
        }
        sUpdateBuffer.Clear();
    }

    protected void Update()
    {
        UpdateTweens(GoUpdateType.Update, Time.deltaTime);
        UpdateTweens(GoUpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
    }

    protected void LateUpdate()
    {
        UpdateTweens(GoUpdateType.LateUpdate, Time.deltaTime);
    }
}
