// Stand-in for Unity's UnityEngine.Random: a fixed-seed generator so runs repeat.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random(12345);

		public static float value { get { return (float)s_random.NextDouble(); } }

		// Between min and max.
		public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }

		// Max excluded; min when the range is empty.
		public static int Range(int min, int max) { return max > min ? s_random.Next(min, max) : min; }
	}
}
