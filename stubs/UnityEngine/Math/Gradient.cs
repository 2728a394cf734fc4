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
            mColorKeys = SortedCopy(colorKeys);
            mAlphaKeys = SortedCopy(alphaKeys);
        }

        // Linear blend between the keys around time; the ends hold.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = mColorKeys.Length;
            if (n > 0)
            {
                if (time <= mColorKeys[0].time)
                {
                    c = mColorKeys[0].color;
                }
                else if (time >= mColorKeys[n - 1].time)
                {
                    c = mColorKeys[n - 1].color;
                }
                else
                {
                    int i = 0;
                    while (time > mColorKeys[i + 1].time)
                    {
                        i++;
                    }
                    float t = Mathf.InverseLerp(mColorKeys[i].time, mColorKeys[i + 1].time, time);
                    c = Color.Lerp(mColorKeys[i].color, mColorKeys[i + 1].color, t);
                }
            }
            float a = 1f;
            n = mAlphaKeys.Length;
            if (n > 0)
            {
                if (time <= mAlphaKeys[0].time)
                {
                    a = mAlphaKeys[0].alpha;
                }
                else if (time >= mAlphaKeys[n - 1].time)
                {
                    a = mAlphaKeys[n - 1].alpha;
                }
                else
                {
                    int i = 0;
                    while (time > mAlphaKeys[i + 1].time)
                    {
                        i++;
                    }
                    float t = Mathf.InverseLerp(mAlphaKeys[i].time, mAlphaKeys[i + 1].time, time);
                    a = Mathf.Lerp(mAlphaKeys[i].alpha, mAlphaKeys[i + 1].alpha, t);
                }
            }
            c.a = a;
            return c;
        }

        private static GradientColorKey[] SortedCopy(GradientColorKey[] keys)
        {
            var list = new System.Collections.Generic.List<GradientColorKey>(keys ?? new GradientColorKey[0]);
            list.Sort((p, q) => p.time.CompareTo(q.time));
            return list.ToArray();
        }

        private static GradientAlphaKey[] SortedCopy(GradientAlphaKey[] keys)
        {
            var list = new System.Collections.Generic.List<GradientAlphaKey>(keys ?? new GradientAlphaKey[0]);
            list.Sort((p, q) => p.time.CompareTo(q.time));
            return list.ToArray();
        }
    }
}
