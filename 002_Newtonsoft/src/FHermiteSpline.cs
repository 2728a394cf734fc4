/*
 * Builds a piecewise cubic through keys at given times, using Catmull-Rom tangents. SetCatmullRom
 * turns each pair of neighbouring keys into four power-form coefficients and records each
 * segment's end time relative to the first time. Evaluate and EvaluateTangent find the segment for
 * a time, map the time to a parameter in [0, 1] and apply the cubic. All arithmetic on T goes
 * through the helper.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The vector operations and binary save/load a float spline needs for its key type (the engine's vectors
/// cannot implement an interface, so a helper object does it for them).
/// </summary>
public interface ISplineHelper<T>
{
    T Add(T a, T b);
    T Subtract(T a, T b);
    T MultiplyScalar(float a, T b);
    T BinRead(FBinReader reader);
    void BinWrite(FBinWriter writer, T a);
}

/// <summary>
/// Float spline of cubic Hermite segments: the float twin of FFixHermiteSpline.
/// Each segment keeps c0..c3 with value = c0 + t(c1 + t(c2 + t c3)), t in [0, 1].
/// </summary>
public class FHermiteSpline<T>
{
    protected ISplineHelper<T> mHelper;
    protected List<T[]> mCurves = new List<T[]>();
    protected List<float> mTimes = new List<float>();
    protected float mStartTime;

    public FHermiteSpline(ISplineHelper<T> helper)
    {
        mHelper = helper;
    }

    public static FHermiteSpline<T> CreateCatmullRom(ISplineHelper<T> helper, T[] keys, float[] times, bool loopTangents)
    {
        var ret = new FHermiteSpline<T>(helper);
        ret.SetCatmullRom(keys, times, loopTangents);
        return ret;
    }

    // Catmull-Rom: TCB with zero tension, continuity and bias
    protected T[] MakeCatmullRomCurve(T previousKey, T startKey, T endKey, T nextKey, float previousT, float startT, float endT, float nextT)
    {
        T deltaValue = mHelper.Subtract(endKey, startKey);
        float deltaTime = endT - startT;

        T startTan = mHelper.MultiplyScalar(0.5f, mHelper.Add(deltaValue, mHelper.Subtract(startKey, previousKey)));
        float ftime1 = endT - previousT;
        // Scales the averaged tangent to the segment's duration. For neighbouring times 0, 1, 2
        // the factor is 2*1/2 = 1, and when the neighbouring times coincide the factor is 1.
        startTan = mHelper.MultiplyScalar(ftime1 > FMath.Epsilon ? 2.0f * deltaTime / ftime1 : 1.0f, startTan);

        T endTan = mHelper.MultiplyScalar(0.5f, mHelper.Add(mHelper.Subtract(nextKey, endKey), deltaValue));
        float ftime2 = nextT - startT;
        endTan = mHelper.MultiplyScalar(ftime2 > FMath.Epsilon ? 2.0f * deltaTime / ftime2 : 1.0f, endTan);

        T[] controls = new T[4];
        controls[0] = startKey;
        controls[1] = startTan;
        // c2 = 3Δ - 2m0 - m1 and c3 = -2Δ + m0 + m1 make the cubic start at startKey with slope m0
        // and end at endKey with slope m1, because c0+c1+c2+c3 = startKey + Δ.
        controls[2] = mHelper.Subtract(mHelper.Subtract(mHelper.MultiplyScalar(3.0f, deltaValue), mHelper.MultiplyScalar(2.0f, startTan)), endTan);
        controls[3] = mHelper.Add(mHelper.Add(mHelper.MultiplyScalar(-2.0f, deltaValue), startTan), endTan);
        return controls;
    }

    public void SetCatmullRom(T[] keys, float[] times, bool loopTangents)
    {
        mCurves.Clear();
        mTimes.Clear();

        if (keys.Length != times.Length)
        {
            throw new ArgumentException("Input array lengths must match!");
        }

        int curveCount = keys.Length - 1;
        if (curveCount == 1)
        {
            // With two keys each end is its own neighbour, so the factor is 2 and both tangents
            // equal the key difference. c2 and c3 are then zero, which makes the segment a
            // straight line.
            mCurves.Add(MakeCatmullRomCurve(keys[0], keys[0], keys[1], keys[1], times[0], times[0], times[1], times[1]));
        }
        else
        {
            // This branch reads keys[2], so it needs at least three keys. Without looping, the end
            // keys stand in for their missing neighbours. With looping, the neighbours are
            // keys[curveCount - 1] and keys[1], with their times shifted by the total span: times
            // 0, 1, 2, 3 give beforeT -1 and afterT 4.
            int beforeIndex = loopTangents ? curveCount - 1 : 0;
            int afterIndex = loopTangents ? 1 : curveCount;

            float beforeT = loopTangents ? times[beforeIndex] - (times[curveCount] - times[0]) : times[beforeIndex];
            mCurves.Add(MakeCatmullRomCurve(keys[beforeIndex], keys[0], keys[1], keys[2], beforeT, times[0], times[1], times[2]));
            for (int i = 1; i < curveCount - 1; i++)
            {
                mCurves.Add(MakeCatmullRomCurve(keys[i - 1], keys[i], keys[i + 1], keys[i + 2], times[i - 1], times[i], times[i + 1], times[i + 2]));
            }
            int last = curveCount - 1;
            float afterT = loopTangents ? times[afterIndex] + (times[curveCount] - times[0]) : times[afterIndex];
            mCurves.Add(MakeCatmullRomCurve(keys[last - 1], keys[last], keys[last + 1], keys[afterIndex], times[last - 1], times[last], times[last + 1], afterT));
        }

        mStartTime = times[0];
        for (int i = 0; i < mCurves.Count; i++)
        {
            // Each segment's end time, relative to the first time, must be later than the one
            // before it.
            mTimes.Add(times[i + 1] - mStartTime);
            if (i > 0 && mTimes[i] <= mTimes[i - 1])
            {
                throw new ArgumentException("Times must be monotonically increasing!");
            }
        }
    }

    public T GetFirstKey()
    {
        return mCurves[0][0];
    }

    /// <summary>The end value of the last segment: c0 + c1 + c2 + c3.</summary>
    public T GetLastKey()
    {
        T[] c = mCurves[mCurves.Count - 1];
        return mHelper.Add(mHelper.Add(c[0], c[1]), mHelper.Add(c[2], c[3]));
    }

    protected T[] GetCurveAndParam(float time, out float param)
    {
        time -= mStartTime;
        // Times past the last end fall into the last segment, and clamping the parameter holds
        // them at the last key; times before the start evaluate to the first key. With mTimes [1,
        // 3], time 2 gives segment 1 and parameter (2 - 1) / (3 - 1) = 0.5.
        int curveIndex = mTimes.Count - 1;
        for (int i = 0; i < mTimes.Count; i++)
        {
            if (time <= mTimes[i])
            {
                curveIndex = i;
                break;
            }
        }
        float localStartTime = curveIndex == 0 ? 0.0f : mTimes[curveIndex - 1];
        param = (time - localStartTime) / (mTimes[curveIndex] - localStartTime);
        param = Math.Min(1.0f, Math.Max(0.0f, param));
        return mCurves[curveIndex];
    }

    public T Evaluate(float time)
    {
        float t;
        T[] c = GetCurveAndParam(time, out t);
        T value = mHelper.Add(mHelper.MultiplyScalar(t, c[3]), c[2]);
        value = mHelper.Add(mHelper.MultiplyScalar(t, value), c[1]);
        return mHelper.Add(mHelper.MultiplyScalar(t, value), c[0]);
    }

    /// <summary>Derivative along the segment parameter: c1 + 2t c2 + 3t^2 c3.</summary>
    public T EvaluateTangent(float time)
    {
        float t;
        T[] c = GetCurveAndParam(time, out t);
        // This is per unit of the segment parameter; dividing by the segment's duration gives the
        // rate per unit time.
        T value = mHelper.Add(mHelper.MultiplyScalar(3.0f * t, c[3]), mHelper.MultiplyScalar(2.0f, c[2]));
        return mHelper.Add(mHelper.MultiplyScalar(t, value), c[1]);
    }
}
