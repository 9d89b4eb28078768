// Stand-in for Unity's UnityEngine.AnimationEvent: a method of the object's behaviours, called when a playing clip passes its time.
namespace UnityEngine
{
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public int intParameter;
	}
}
