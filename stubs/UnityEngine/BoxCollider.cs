// Stand-in for Unity's UnityEngine.BoxCollider: a box's center and size kept.
namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}
}
