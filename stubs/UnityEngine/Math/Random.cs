// Stand-in for Unity's Random: a deterministic generator (System.Random) with a fixed default seed so runs repeat exactly.
namespace UnityEngine
{
	public static class Random
	{
		public const int DefaultSeed = 12345;
		static System.Random _rng = new System.Random(DefaultSeed);

		// Uniform in [0, 1], both ends included as in Unity.
		public static float value { get { return _rng.Next(0x1000001) / 16777216f; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max exclusive; returns min when max <= min
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return (int)_rng.NextInt64(min, max);
		}
	}
}
