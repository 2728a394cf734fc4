// Stand-in for UnityEngine.Random (the engine's shared pseudo-random source).
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random sRandom = new System.Random();

        // An int in [min, max) (min when the range is empty).
        public static int Range(int min, int max)
        {
            if (max > min)
            {
                return min + (int)(sRandom.NextDouble() * ((long)max - min));
            }
            if (max < min)
            {
                return max + 1 + (int)(sRandom.NextDouble() * ((long)min - max));
            }
            return min;
        }
    }
}
