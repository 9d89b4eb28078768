// Stand-in for Unity's UnityEngine.WaitForEndOfFrame: a coroutine resumes after LateUpdate of this frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
