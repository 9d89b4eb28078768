// Stand-in for Unity's UnityEngine.Screen: the window size and mode the game sets and reads back; nothing is shown.
namespace UnityEngine
{
	public static class Screen
	{
		// the player keeps the size and mode set in PlayerPrefs and starts with them
		public static int width { get; private set; } = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1280);
		public static int height { get; private set; } = PlayerPrefs.GetInt("Screenmanager Resolution Height", 720);
		public static bool fullScreen = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 0) == 1;
		public static bool showCursor = true;

		public static Resolution currentResolution { get { return Make(width, height); } }
		public static Resolution[] resolutions { get { return new[] { Make(1024, 768), Make(1280, 720), Make(1920, 1080) }; } }

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
			PlayerPrefs.SetInt("Screenmanager Resolution Width", w);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", h);
			PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", full ? 1 : 0);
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
