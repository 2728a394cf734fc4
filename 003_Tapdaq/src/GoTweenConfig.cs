/*
 * Fluent setup of a tween: the properties to drive and their end values, the ease, the delay, the
 * iterations and loop type and the completion handler. Every method returns the config. Starting
 * a tween copies what it needs, so one config may start several tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
    protected List<GoTweenProperty> mTweenProperties = new List<GoTweenProperty>();

    public float delay;
    public int iterations = 1;                  // -1 repeats forever
    public GoLoopType loopType = GoLoopType.RestartFromBeginning;
    public GoEaseType easeType;
    public Action<AbstractGoTween> onCompleteHandler;

    public GoTweenConfig()
    {
        easeType = Go.defaultEaseType;
    }

    public List<GoTweenProperty> tweenProperties
    {
        get { return mTweenProperties; }
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        mTweenProperties.Add(new GoFloatTweenProperty(propertyName, endValue, isRelative));
        return this;
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        mTweenProperties.Add(new GoColorTweenProperty(propertyName, endValue, isRelative));
        return this;
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        mTweenProperties.Add(new GoVector2TweenProperty(propertyName, endValue, isRelative));
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    /// <summary>
    /// Plays the tween that many times (-1 forever); PingPong plays every second one backwards.
    /// </summary>
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }
}
