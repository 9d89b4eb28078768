// Stand-in for Unity's UnityEngine.WaitForSeconds: a coroutine waits this long in Time.time.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
}
