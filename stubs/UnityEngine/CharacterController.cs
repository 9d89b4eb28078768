// Stand-in for Unity's UnityEngine.CharacterController: a capsule's shape kept; Move moves the transform without collisions.
namespace UnityEngine
{
	public sealed class CharacterController : Collider
	{
		public float height = 2f;
		public Vector3 center;

		/// <summary>
		/// Moves by the whole motion and returns nothing; Unity's Move stops at colliders and
		/// returns CollisionFlags.
		/// </summary>
		public void Move(Vector3 motion)
		{
			transform.position += motion;
		}
	}
}
