// Stand-in for Unity's UnityEngine.TextMesh: a 3D text's string, colour and anchor kept.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public TextAnchor anchor;
	}
}
