// Stand-in for Unity's UnityEngine.GUILayoutOption: a layout hint.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
	}
}
