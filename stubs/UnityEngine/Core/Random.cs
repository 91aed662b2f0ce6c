// Stand-in for UnityEngine.Random (Unity engine): Unity's API over a seedable System.Random
// (EngineLoop.Reset reseeds it).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random(0);

        public static void InitState(int seed) => generator = new System.Random(seed);

        public static float value => (float)generator.NextDouble();

        /// <summary>Inclusive of both ends.</summary>
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (maxInclusive - minInclusive) * (float)generator.NextDouble();

        /// <summary>Max exclusive; Range(a, a) is a; with min above max the result lies in (max, min].</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + generator.Next(maxExclusive - minInclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return maxExclusive + 1 + generator.Next(minInclusive - maxExclusive);
        }
    }
}
