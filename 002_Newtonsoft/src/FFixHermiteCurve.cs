/*
 * Builds cubic Hermite curves and piecewise splines in fixed-point math for any value type
 * implementing IFixSplineInterp. Each curve stores four polynomial coefficients derived from its
 * two keys and two tangents, with the curve parameter running from 0 to 1. A spline builds one
 * curve per pair of adjacent keys, with tangents given directly or derived from neighbouring keys
 * (TCB or Catmull-Rom). It also records each curve's end time relative to the first key.
 * Evaluation binary-searches those end times for the curve and maps the time to that curve's 0..1
 * parameter.
 */
using System;

public partial class FFixHermiteCurve<T> where T : IFixSplineInterp<T>
{
    public T[] Controls { get { return mControls; } }

    /// <summary>
    /// Coefficients c0..c3 of p(s) = c0 + c1 s + c2 s^2 + c3 s^3.
    /// </summary>
    protected T[] mControls = new T[4];
    protected Fix64 Six = (Fix64)6f;
    protected Fix64 Three = (Fix64)3f;

    public FFixHermiteCurve() { }

    public FFixHermiteCurve(T startKey, T endKey, T startTan, T endTan)
    {
        Set(startKey, endKey, startTan, endTan);
    }

    public static FFixHermiteCurve<T> MakeTCB(T previousKey, T startKey, T endKey, T nextKey, Fix64 previousT, Fix64 startT, Fix64 endT, Fix64 nextT, Fix64 startTension, Fix64 startContinuity, Fix64 startBias, Fix64 endTension, Fix64 endContinuity, Fix64 endBias)
    {
        var ret = new FFixHermiteCurve<T>();
        ret.SetTCB(previousKey, startKey, endKey, nextKey, previousT, startT, endT, nextT, startTension, startContinuity, startBias, endTension, endContinuity, endBias);
        return ret;
    }

    public static FFixHermiteCurve<T> MakeCatmullRom(T previousKey, T startKey, T endKey, T nextKey, Fix64 previousT, Fix64 startT, Fix64 endT, Fix64 nextT)
    {
        var ret = new FFixHermiteCurve<T>();
        ret.SetCatmullRom(previousKey, startKey, endKey, nextKey, previousT, startT, endT, nextT);
        return ret;
    }

    /// <summary>
    /// With delta = end - start, c2 = 3 delta - 2 startTan - endTan and c3 = -2 delta + startTan +
    /// endTan, which makes p(1) equal endKey. Example: start 0, end 1, zero tangents give 0,0,3,-2,
    /// so p(0.5) = 0.5.
    /// </summary>
    public void Set(T startKey, T endKey, T startTan, T endTan)
    {
        T deltaValue = endKey.Subtract(startKey);
        mControls[0] = startKey;
        mControls[1] = startTan;
        mControls[2] = deltaValue.MultiplyScalar(Three).Subtract(startTan.MultiplyScalar(Fix64.Two)).Subtract(endTan);
        mControls[3] = deltaValue.MultiplyScalar(-Fix64.Two).Add(startTan).Add(endTan);
    }

    /// <summary>
    /// Derives the start tangent from the incoming and outgoing deltas around startKey, and the end
    /// tangent from those around endKey. Tension, continuity and bias each weight the two sides,
    /// then Set is called.
    /// </summary>
    public void SetTCB(T previousKey, T startKey, T endKey, T nextKey, Fix64 previousT, Fix64 startT, Fix64 endT, Fix64 nextT, Fix64 startTension, Fix64 startContinuity, Fix64 startBias, Fix64 endTension, Fix64 endContinuity, Fix64 endBias)
    {
        // calculate delta value and delta time
        T deltaValue = endKey.Subtract(startKey);
        T previousDeltaValue = startKey.Subtract(previousKey);
        Fix64 deltaTime = endT - startT;

        // start tangent calc
        Fix64 sfac1 = Fix64.Half * (Fix64.One - startTension) * (Fix64.One + startContinuity) * (Fix64.One + startBias);
        Fix64 sfac2 = Fix64.Half * (Fix64.One - startTension) * (Fix64.One - startContinuity) * (Fix64.One - startBias);
        T startTan = deltaValue.MultiplyScalar(sfac2).Add(previousDeltaValue.MultiplyScalar(sfac1));
        Fix64 ftime1 = endT - previousT;
        Fix64 sfac;
        // Rescales for uneven key spacing: 2 * (endT - startT) / (endT - previousT). Times 0, 1, 3
        // give 4/3, and evenly spaced keys give 1. A span at or below Epsilon falls back to 1
        // instead of dividing.
        if (ftime1 > Fix64.Epsilon)
        {
            sfac = Fix64.Two * deltaTime / ftime1;
        }
        else
        {
            sfac = Fix64.One;
        }
        startTan = startTan.MultiplyScalar(sfac);

        // end tangent calcs
        T nextDeltaValue = nextKey.Subtract(endKey);
        Fix64 efac1 = Fix64.Half * (Fix64.One - endTension) * (Fix64.One - endContinuity) * (Fix64.One + endBias);
        Fix64 efac2 = Fix64.Half * (Fix64.One - endTension) * (Fix64.One + endContinuity) * (Fix64.One - endBias);
        T endTan = nextDeltaValue.MultiplyScalar(efac2).Add(deltaValue.MultiplyScalar(efac1));
        // The end tangent uses the span from startT to nextT in the same way.
        Fix64 ftime2 = nextT - startT;
        Fix64 efac;
        if (ftime2 > Fix64.Epsilon)
        {
            efac = Fix64.Two * deltaTime / ftime2;
        }
        else
        {
            efac = Fix64.One;
        }
        endTan = endTan.MultiplyScalar(efac);

        // save out
        Set(startKey, endKey, startTan, endTan);
    }

    /// <summary>
    /// Catmull-Rom is TCB with every tension, continuity and bias at zero.
    /// </summary>
    public void SetCatmullRom(T previousKey, T startKey, T endKey, T nextKey, Fix64 previousT, Fix64 startT, Fix64 endT, Fix64 nextT)
    {
        SetTCB(previousKey, startKey, endKey, nextKey, previousT, startT, endT, nextT, Fix64.Zero, Fix64.Zero, Fix64.Zero, Fix64.Zero, Fix64.Zero, Fix64.Zero);
    }

    /// <summary>
    /// Writes the four coefficients in order. BinRead fills the existing array elements in the same
    /// order.
    /// </summary>
    public void BinWrite(FBinWriter writer)
    {
        for (int i = 0; i < mControls.Length; i++)
        {
            mControls[i].BinWrite(writer);
        }
    }

    public void BinRead(FBinReader reader)
    {
        for (int i = 0; i < mControls.Length; i++)
        {
            mControls[i].BinRead(reader);
        }
    }
}

/// <summary>
/// Holds the curves in key order, plus each curve's end time measured from mStartTime.
/// </summary>
public class FFixHermiteSpline<T> where T : IFixSplineInterp<T>
{
    public int CurveCount { get { return mCurves.Count; } }
    public Fix64 StartTime { get { return mStartTime; } }
    /// <summary>
    /// The absolute end time: the start plus the last cumulative end time.
    /// </summary>
    public Fix64 EndTime { get { return mStartTime + TotalTime; } }
    public Fix64 TotalTime
    {
        get
        {
            int lastIndex = mTimes.Count - 1;
            if (lastIndex < 0)
            {
                return Fix64.Zero;
            }
            return mTimes[lastIndex];
        }
    }

    protected System.Collections.Generic.List<FFixHermiteCurve<T>> mCurves = new System.Collections.Generic.List<FFixHermiteCurve<T>>();
    /// <summary>
    /// mTimes[i] is the end of curve i relative to mStartTime; curve i starts at mTimes[i-1], or at
    /// 0 for the first curve.
    /// </summary>
    protected System.Collections.Generic.List<Fix64> mTimes = new System.Collections.Generic.List<Fix64>();
    protected Fix64 mStartTime;

    public FFixHermiteSpline() { }

    /// <summary>
    /// All five arrays must have one entry per key. Key i's tension, continuity and bias shape the
    /// tangent at key i.
    /// </summary>
    public void SetTCB(T[] keys, Fix64[] times, Fix64[] tensions, Fix64[] continuities, Fix64[] biases, bool loopTangents)
    {
        mCurves.Clear();
        mTimes.Clear();

        if (keys.Length != times.Length || keys.Length != tensions.Length || keys.Length != continuities.Length || keys.Length != biases.Length)
        {
            throw new ArgumentException("Input array lengths must match!");
        }

        int realKeyCount = keys.Length + 2;

        // One curve per interval, so 4 keys give 3 curves.
        int curveCount = realKeyCount - 3;
        // With two keys there are no outer neighbours, so each end key stands in for its own
        // neighbour and its delta on that side is zero.
        if (curveCount == 1)
        {
            // special case for 1 curve, use same inputs for everything
            var curve = FFixHermiteCurve<T>.MakeTCB(keys[0], keys[0], keys[1], keys[1], times[0], times[0], times[1], times[1], tensions[0], continuities[0], biases[0], tensions[1], continuities[1], biases[1]);
            mCurves.Add(curve);
        }
        else
        {
            // for 2 to N curves, adjust prev and next
            int beforeIndex;
            int afterIndex;
            // Looping uses the second-to-last key before the first key and key 1 after the last,
            // which treats the last key as the first. Without looping, the end keys stand in for
            // the missing neighbours. With 5 keys, looping gives indices 3 and 1.
            if (loopTangents)
            {
                beforeIndex = curveCount - 1; // -2 plus offset of 1
                afterIndex = 1;
            }
            else
            {
                beforeIndex = 0;
                afterIndex = curveCount;
            }

            // first curve
            {
                // When looping, the borrowed time is moved back one period so it comes before
                // times[0]. For example, times 0..4 with index 3 give -1.
                Fix64 beforeT = loopTangents ? times[beforeIndex] - (times[curveCount] - times[0]) : times[beforeIndex];
                FFixHermiteCurve<T> curve = FFixHermiteCurve<T>.MakeTCB(keys[beforeIndex], keys[0], keys[1], keys[2], beforeT, times[0], times[1], times[2], tensions[0], continuities[0], biases[0], tensions[1], continuities[1], biases[1]);
                mCurves.Add(curve);
            }

            // 2nd through N-1 curve
            for (int i = 1; i < curveCount - 1; i++)
            {
                // Curve i uses keys i-1 through i+2, with the settings of keys i and i+1.
                FFixHermiteCurve<T> curve = FFixHermiteCurve<T>.MakeTCB(keys[i - 1], keys[i], keys[i + 1], keys[i + 2], times[i - 1], times[i], times[i + 1], times[i + 2], tensions[i], continuities[i], biases[i], tensions[i + 1], continuities[i + 1], biases[i + 1]);
                mCurves.Add(curve);
            }

            // last curve
            {
                int i = curveCount - 1;
                // Moved one period forward; with times 0..4 and index 1, this gives 5.
                Fix64 afterT = loopTangents ? times[afterIndex] + (times[curveCount] - times[0]) : times[afterIndex];
                FFixHermiteCurve<T> curve = FFixHermiteCurve<T>.MakeTCB(keys[i - 1], keys[i], keys[i + 1], keys[afterIndex], times[i - 1], times[i], times[i + 1], afterT, tensions[i], continuities[i], biases[i], tensions[i + 1], continuities[i + 1], biases[i + 1]);
                mCurves.Add(curve);
            }
        }

        mStartTime = times[0];

        // setup cumulative times
        for (int i = 0; i < mCurves.Count; i++)
        {
            // Stores each curve's end time relative to the first key. Each one must be strictly
            // greater than the previous one, or an exception is thrown.
            mTimes.Add(times[i + 1] - mStartTime);

            if (i > 0)
            {
                if (mTimes[i] <= mTimes[i - 1])
                {
                    throw new ArgumentException("Times must be monotonically increasing!");
                }
            }
        }
    }

    public static FFixHermiteSpline<T> CreateCatmullRom(T[] keys, Fix64[] times, bool loopTangents)
    {
        var ret = new FFixHermiteSpline<T>();
        ret.SetCatmullRom(keys, times, loopTangents);
        return ret;
    }

    /// <summary>
    /// Same layout as SetTCB, but with zero tension, continuity and bias, and only the keys and
    /// times are required.
    /// </summary>
    public void SetCatmullRom(T[] keys, Fix64[] times, bool loopTangents)
    {
        mCurves.Clear();
        mTimes.Clear();

        if (keys.Length != times.Length)
        {
            throw new ArgumentException("Input array lengths must match!");
        }

        int realKeyCount = keys.Length + 2;

        int curveCount = realKeyCount - 3;
        if (curveCount == 1)
        {
            // special case for 1 curve, use same inputs for everything
            var curve = FFixHermiteCurve<T>.MakeCatmullRom(keys[0], keys[0], keys[1], keys[1], times[0], times[0], times[1], times[1]);
            mCurves.Add(curve);
        }
        else
        {
            // for 2 to N curves, adjust prev and next
            int beforeIndex;
            int afterIndex;
            if (loopTangents)
            {
                beforeIndex = curveCount - 1; // -2 plus offset of 1
                afterIndex = 1;
            }
            else
            {
                beforeIndex = 0;
                afterIndex = curveCount;
            }

            // first curve
            {
                FFixHermiteCurve<T> curve = FFixHermiteCurve<T>.MakeCatmullRom(keys[beforeIndex], keys[0], keys[1], keys[2], times[beforeIndex], times[0], times[1], times[2]);
                mCurves.Add(curve);
            }

            // 2nd through N-1 curve
            for (int i = 1; i < curveCount - 1; i++)
            {
                FFixHermiteCurve<T> curve = FFixHermiteCurve<T>.MakeCatmullRom(keys[i - 1], keys[i], keys[i + 1], keys[i + 2], times[i - 1], times[i], times[i + 1], times[i + 2]);
                mCurves.Add(curve);
            }

            // last curve
            {
                int i = curveCount - 1;
                FFixHermiteCurve<T> curve = FFixHermiteCurve<T>.MakeCatmullRom(keys[i - 1], keys[i], keys[i + 1], keys[afterIndex], times[i - 1], times[i], times[i + 1], times[afterIndex]);
                mCurves.Add(curve);
            }
        }

        mStartTime = times[0];

        // setup cumulative times
        for (int i = 0; i < mCurves.Count; i++)
        {
            mTimes.Add(times[i + 1] - mStartTime);

            if (i > 0)
            {
                if (mTimes[i] <= mTimes[i - 1])
                {
                    throw new ArgumentException("Times must be monotonically increasing!");
                }
            }
        }
    }

    /// <summary>
    /// Tangents are given per unit time and scaled by each interval's length, because the curve
    /// parameter spans 0..1. For example, an out-tangent of 2 over 0.5 time units becomes 1.
    /// </summary>
    public void Set(T[] keys, Fix64[] times, T[] inTangents, T[] outTangents)
    {
        mCurves.Clear();
        mTimes.Clear();

        if (keys.Length < 2)
        {
            throw new ArgumentException("Need at least two keys");
        }

        if (keys.Length != times.Length || keys.Length != inTangents.Length || keys.Length != outTangents.Length)
        {
            throw new ArgumentException("Input array lengths must match!");
        }

        int endIndex = keys.Length - 1;
        for (int i = 0; i < endIndex; i++)
        {
            Fix64 deltaTime = times[i + 1] - times[i];
            var segment = new FFixHermiteCurve<T>(keys[i], keys[i + 1], outTangents[i].MultiplyScalar(deltaTime), inTangents[i + 1].MultiplyScalar(deltaTime));
            mCurves.Add(segment);
        }

        mStartTime = times[0];

        // setup cumulative times
        for (int i = 0; i < mCurves.Count; i++)
        {
            mTimes.Add(times[i + 1] - mStartTime);

            if (i > 0)
            {
                if (mTimes[i] <= mTimes[i - 1])
                {
                    throw new ArgumentException("Times must be monotonically increasing!");
                }
            }
        }
    }

    /// <summary>
    /// Finds the curve containing time and its 0..1 parameter. The binary search picks the first
    /// curve whose end time is at or past time. Times before the start map to curve 0 and times
    /// past the end to the last curve; the clamp pins both to the curve's end.
    /// </summary>
    public FFixHermiteCurve<T> GetCurveAndParam(Fix64 time, out Fix64 param)
    {
        time -= mStartTime;

        int curveIndex = mCurves.Count - 1;

        // do a binary search instead of a linear search
        int low = 0;
        int high = mTimes.Count - 1;
        while (low <= high)
        {
            int half = (low + high) / 2;
            // Example: mTimes 1,3,4 and relative time 2. half 1 has 2 <= 3 and 2 > 1, so curve 1
            // is chosen with parameter (2 - 1) / (3 - 1) = 0.5.
            if (time <= mTimes[half])
            {
                if (half == 0 || time > mTimes[half - 1])
                {
                    curveIndex = half;
                    break;
                }

                high = half - 1;
            }
            else
            {
                low = half + 1;
            }
        }

        Fix64 localStartTime;
        if (curveIndex == 0)
        {
            localStartTime = Fix64.Zero;
        }
        else
        {
            localStartTime = mTimes[curveIndex - 1];
        }
        Fix64 localEndTime = mTimes[curveIndex];
        Fix64 localTime = time - localStartTime;
        Fix64 localTotalTime = localEndTime - localStartTime;

        param = Fix64.Clamp01(localTime / localTotalTime);
        return mCurves[curveIndex];
    }

    public T Evaluate(Fix64 time)
    {
        Fix64 tParam;
        var curve = GetCurveAndParam(time, out tParam);
        return curve.Evaluate(tParam);
    }

    /// <summary>
    /// Uses the same lookup as Evaluate. The returned value is whatever the curve gives for that
    /// parameter.
    /// </summary>
    public T EvaluateTangent(Fix64 time)
    {
        Fix64 tParam;
        var curve = GetCurveAndParam(time, out tParam);
        return curve.EvaluateTangent(tParam);
    }

    public T EvaluateSecondDerivative(Fix64 time)
    {
        Fix64 tParam;
        var curve = GetCurveAndParam(time, out tParam);
        return curve.EvaluateSecondDerivative(tParam);
    }

    // Serialization
    public void BinWrite(FBinWriter writer)
    {
        writer.Write(mCurves.Count);
        for (int i = 0; i < mCurves.Count; i++)
        {
            mCurves[i].BinWrite(writer);

            Fix64 testTime = mTimes[i];
            writer.Write(testTime);
        }

        writer.Write(mStartTime);
    }

    /// <summary>
    /// Reads in the same order as BinWrite, replacing any existing curves.
    /// </summary>
    public void BinRead(FBinReader reader)
    {
        mCurves.Clear();
        mTimes.Clear();

        int count = reader.ReadInt();
        for (int i = 0; i < count; i++)
        {
            var curve = new FFixHermiteCurve<T>();
            curve.BinRead(reader);
            mCurves.Add(curve);

            Fix64 time = reader.ReadFix64();
            mTimes.Add(time);
        }

        mStartTime = reader.ReadFix64();
    }
}
