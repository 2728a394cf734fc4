using UnityEngine;
using System;

/// <summary>
/// Adds a component to the Gameobject to automatically destroy the objec when expired.
/// </summary>
public static class FFadeLifespanExtensions
{
    /// <summary>
    /// Adds a lifespan to the gameobject.
    /// </summary>
    /// <param name="obj">The gameobject to expire.</param>
    /// <param name="fadeDelay">How long to wait before fading.</param>
    /// <param name="fadeTime">How long the fadeout should last.</param>
    /// <param name="linger">How long to linger after fading to nothing.</param>
    /// <param name="scaleOut">If <c>true</c>, the object will scale to zero as it fades.</param>
    /// <param name="prefadeAction">Action to take just prior to fading.</param>
    /// <param name="completionAction">Action to complete when obejct destroyed.</param>
    public static void FadeLifespan(this GameObject obj, float fadeDelay = 2, float fadeTime = 0.25f, float linger = 0, bool scaleOut = true, Action prefadeAction = null, Action<GameObject> completionAction = null)
    {
        FFadeLifespan fade = obj.AddComponent<FFadeLifespan>();
        fade.FadeDelay = fadeDelay;
        fade.FadeTime = fadeTime;
        fade.Linger = linger;
        fade.ScaleOut = scaleOut;
        fade.PrefadeAction = prefadeAction;
        fade.CompletionAction = completionAction;
    }
}
