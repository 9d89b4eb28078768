// Stand-in for Unity's UnityEngine.Screen: the window size and mode the game sets and reads back; nothing is shown.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen;
		public static bool showCursor = true;

		public static Resolution currentResolution { get { return Make(width, height); } }
		public static Resolution[] resolutions { get { return new[] { Make(1024, 768), Make(1280, 720), Make(1920, 1080) }; } }

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}

		static Resolution Make(int w, int h)
		{
			Resolution r = new Resolution();
			r.width = w;
			r.height = h;
			r.refreshRate = 60;
			return r;
		}
	}
}
