// Stand-in for Unity's UnityEngine.Application: data folders, frame rate setting, quit flag and level loads the host provides.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>();
		static readonly List<string> s_levelOrder = new List<string>();

		public static int targetFrameRate = -1;
		public static int levelCount { get { return s_levels.Count; } }

		// The save folder: BTM_SAVE_DIR, or ~/.btm.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("BTM_SAVE_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".btm");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static void Quit() { EngineLoop.quitRequested = true; }
		public static void OpenURL(string url) { }

		// A level is a builder the host registers under the scene's name; a load runs it at the next frame.
		public static void RegisterLevel(string name, Action build)
		{
			if (!s_levels.ContainsKey(name))
				s_levelOrder.Add(name);
			s_levels[name] = build;
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation();
			Action build;
			if (s_levels.TryGetValue(levelName, out build))
				op.m_work = build;
			else
				Debug.LogError("Level '" + levelName + "' couldn't be loaded");
			EngineLoop.s_pendingLoads.Add(op);
			return op;
		}

		// The level of that number (in the order the host registered them) alone: at the next frame the loaded scenes go, then it is built.
		public static void LoadLevel(int index)
		{
			AsyncOperation op = new AsyncOperation();
			op.m_work = () =>
			{
				foreach (GameObject go in EngineLoop.Roots())
					EngineLoop.DestroyNow(go);
				s_levels[s_levelOrder[index]]();
			};
			EngineLoop.s_pendingLoads.Add(op);
		}
	}
}
