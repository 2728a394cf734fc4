// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (colour and alpha keys blended over 0..1).
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            this.color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] mColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] mAlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            mColorKeys = SortedCopy(colorKeys, k => k.time);
            mAlphaKeys = SortedCopy(alphaKeys, k => k.time);
        }

        // Linear blend between the keys around time; the ends hold.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int i, j;
            float t;
            if (Around(mColorKeys, k => k.time, time, out i, out j, out t))
            {
                c = i == j ? mColorKeys[i].color : Color.Lerp(mColorKeys[i].color, mColorKeys[j].color, t);
            }
            float a = 1f;
            if (Around(mAlphaKeys, k => k.time, time, out i, out j, out t))
            {
                a = i == j ? mAlphaKeys[i].alpha : Mathf.Lerp(mAlphaKeys[i].alpha, mAlphaKeys[j].alpha, t);
            }
            c.a = a;
            return c;
        }

        /// <summary>The keys i and j = i + 1 around time and the blend t between them; i == j at the ends, which hold. False when there is no key.</summary>
        private static bool Around<T>(T[] keys, System.Func<T, float> timeOf, float time, out int i, out int j, out float t)
        {
            int n = keys.Length;
            i = 0;
            j = 0;
            t = 0f;
            if (n == 0)
            {
                return false;
            }
            if (time <= timeOf(keys[0]))
            {
                return true;
            }
            if (time >= timeOf(keys[n - 1]))
            {
                i = j = n - 1;
                return true;
            }
            while (time > timeOf(keys[i + 1]))
            {
                i++;
            }
            j = i + 1;
            t = Mathf.InverseLerp(timeOf(keys[i]), timeOf(keys[j]), time);
            return true;
        }

        private static T[] SortedCopy<T>(T[] keys, System.Func<T, float> timeOf)
        {
            var list = new System.Collections.Generic.List<T>(keys ?? new T[0]);
            list.Sort((p, q) => timeOf(p).CompareTo(timeOf(q)));
            return list.ToArray();
        }
    }
}
