// Stand-in for UnityEngine.Random (Unity is not available here): one shared generator, differently seeded at each start as Unity's is, behind the calls the game makes.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random _generator = new System.Random();

        // A float in [0, 1], both ends included.
        public static float value => _generator.Next(0, 0x1000001) / (float)0x1000000;

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Upper end excluded; returns min when the range is empty.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            return minInclusive < maxExclusive ? _generator.Next(minInclusive, maxExclusive) : _generator.Next(maxExclusive + 1, minInclusive + 1);
        }
    }
}
