// Stand-in for Unity's UnityEngine.AudioListener: the master volume kept.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}
}
