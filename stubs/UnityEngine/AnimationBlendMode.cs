// Stand-in for Unity's UnityEngine.AnimationBlendMode.
namespace UnityEngine
{
	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}
}
