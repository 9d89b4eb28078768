// Stand-in for Unity's UnityEngine.AnimationClip: a named clip with a length; no curves are played.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}
}
