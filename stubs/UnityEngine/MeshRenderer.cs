// Stand-in for Unity's UnityEngine.MeshRenderer: renders the mesh of the MeshFilter beside it.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
