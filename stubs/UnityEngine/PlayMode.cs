// Stand-in for Unity's UnityEngine.PlayMode: which animations a Play stops.
namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}
}
