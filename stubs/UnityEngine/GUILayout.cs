// Stand-in for Unity's UnityEngine.GUILayout: immediate-mode GUI that draws nothing, so no control is ever clicked or changed.
namespace UnityEngine
{
	/// <summary>
	/// Nothing checks that calls come from OnGUI or that each Begin has a matching End, which Unity
	/// reports as errors.
	/// </summary>
	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static void FlexibleSpace() { }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}
