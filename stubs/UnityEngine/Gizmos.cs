// Stand-in for Unity's UnityEngine.Gizmos: editor drawing, which does nothing here.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
