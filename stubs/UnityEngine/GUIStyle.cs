// Stand-in for Unity's UnityEngine.GUIStyle: a look for immediate-mode GUI.
namespace UnityEngine
{
	public sealed class GUIStyle
	{
	}
}
