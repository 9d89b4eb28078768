// Stand-in for Unity's UnityEngine.Collider: the enabled flag; there is no physics.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
	}
}
