// Stand-in for Unity's UnityEngine.Time: a fixed 1/60 s frame, advanced by EngineLoop.
namespace UnityEngine
{
	public static class Time
	{
		internal const float Frame = 1f / 60f;

		public static float deltaTime { get; internal set; } = Frame;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float unscaledDeltaTime { get { return Frame; } }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		// One frame: scaled and unscaled clocks move on.
		internal static void Advance()
		{
			frameCount++;
			deltaTime = Frame * timeScale;
			time += deltaTime;
			unscaledTime += Frame;
		}
	}
}
