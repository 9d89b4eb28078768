// Stand-in for Unity's UnityEngine.QueueMode: when a queued animation starts.
namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 5
	}
}
