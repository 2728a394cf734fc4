// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode (Hermite curve through keys, with wrap modes).
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            this.inTangent = 0f;
            this.outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        private Keyframe[] mKeys;

        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve()
        {
            mKeys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // A copy of the keys, in time order.
        public Keyframe[] keys
        {
            get { return (Keyframe[])mKeys.Clone(); }
            set
            {
                var sorted = new System.Collections.Generic.List<Keyframe>(value ?? new Keyframe[0]);
                // stable insertion sort by time
                for (int i = 1; i < sorted.Count; i++)
                {
                    Keyframe k = sorted[i];
                    int j = i - 1;
                    while (j >= 0 && sorted[j].time > k.time)
                    {
                        sorted[j + 1] = sorted[j];
                        j--;
                    }
                    sorted[j + 1] = k;
                }
                mKeys = sorted.ToArray();
            }
        }

        public int length { get { return mKeys.Length; } }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public float Evaluate(float time)
        {
            int count = mKeys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1)
            {
                return mKeys[0].value;
            }
            float first = mKeys[0].time;
            float last = mKeys[count - 1].time;
            float span = last - first;
            if (time < first)
            {
                time = Wrap(preWrapMode, time, first, span);
            }
            else if (time > last)
            {
                time = Wrap(postWrapMode, time, first, span);
            }
            if (time <= first)
            {
                return mKeys[0].value;
            }
            if (time >= last)
            {
                return mKeys[count - 1].value;
            }
            int index = 0;
            while (index < count - 2 && time >= mKeys[index + 1].time)
            {
                index++;
            }
            return Interpolate(mKeys[index], mKeys[index + 1], time);
        }

        private static float Wrap(WrapMode mode, float time, float first, float span)
        {
            if (span <= 0f)
            {
                return first;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return first + Mathf.Repeat(time - first, span);
                case WrapMode.PingPong:
                    return first + Mathf.PingPong(time - first, span);
                default:
                    return Mathf.Clamp(time, first, first + span);
            }
        }

        // Cubic Hermite segment between two keys; an infinite tangent holds the first value (stepped key).
        private static float Interpolate(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            // Keys here carry no weights, so every segment is a plain cubic Hermite curve shaped
            // only by the two tangents. Unity's keyframes can also hold in and out weights, and
            // weighted segments bend differently from this.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
        }
    }
}
