// Stand-in for Unity's UnityEngine.Input: key, mouse and axis state that the host sets through EngineLoop.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_tapped = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; internal set; }
		public static bool anyKey { get { return s_held.Count > 0; } }
		/// <summary>
		/// There are never any touches here, unlike Unity on a touch screen.
		/// </summary>
		public static int touchCount { get { return 0; } }

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

		/// <summary>
		/// Values come back just as the host set them, with none of the smoothing Unity's input
		/// settings give an axis.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return s_axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		// Down from the next frame; a tap is let go again after that frame.
		internal static void Press(KeyCode key, bool tap)
		{
			if (s_held.Add(key))
				s_down.Add(key);
			if (tap)
				s_tapped.Add(key);
		}

		internal static void Release(KeyCode key)
		{
			if (s_held.Remove(key))
				s_up.Add(key);
		}

		internal static void EndFrame()
		{
			s_down.Clear();
			s_up.Clear();
			foreach (KeyCode key in s_tapped)
				Release(key);
			s_tapped.Clear();
		}
	}
}
