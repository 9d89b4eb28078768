// Stand-in for Unity's UnityEngine.GUI: the immediate-mode GUI's skin; nothing is drawn.
namespace UnityEngine
{
	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
	}
}
