// Stand-in for UnityEngine.Random on System.Random: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            return minInclusive < maxExclusive
                ? System.Random.Shared.Next(minInclusive, maxExclusive)
                : System.Random.Shared.Next(maxExclusive + 1, minInclusive + 1);
        }

        /// <summary>
        /// NextDouble stays below 1, so maxInclusive comes only from rounding, unlike Unity.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)System.Random.Shared.NextDouble() * (maxInclusive - minInclusive);
    }
}
