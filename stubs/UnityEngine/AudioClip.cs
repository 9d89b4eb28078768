// Stand-in for Unity's UnityEngine.AudioClip: a sound's name and length; no samples are held.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int m_samples;
		int m_frequency;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.m_samples = lengthSamples;
			c.m_frequency = frequency;
			return c;
		}

		public int samples { get { return m_samples; } }
		public int frequency { get { return m_frequency; } }
		public float length { get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; } }
	}
}
