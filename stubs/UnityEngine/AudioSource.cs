// Stand-in for Unity's UnityEngine.AudioSource: play state kept; a clip stops after its length unless it loops.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip m_clip;
		bool m_playing;
		float m_time;
		float m_stamp;

		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;

		public AudioClip clip
		{
			get { return m_clip; }
			set { Sync(); m_clip = value; m_time = 0f; }
		}

		public bool isPlaying { get { Sync(); return m_playing; } }

		public float time
		{
			get { Sync(); return m_time; }
			set { Sync(); m_time = value; }
		}

		public int timeSamples
		{
			get { return m_clip != null ? (int)(time * m_clip.frequency) : 0; }
			set { time = m_clip != null && m_clip.frequency > 0 ? (float)value / m_clip.frequency : 0f; }
		}

		public void Play()
		{
			Sync();
			if (m_clip == null)
				return;
			m_time = 0f;
			m_playing = true;
			m_stamp = Time.time;
		}

		public void Stop()
		{
			m_playing = false;
			m_time = 0f;
		}

		// moves the play time on to now
		void Sync()
		{
			if (!m_playing)
				return;
			// Unlike Unity, where audio playback moves the position, this stub makes no sound and
			// counts it from Time.time, scaled by pitch.
			float now = Time.time;
			m_time += (now - m_stamp) * pitch;
			m_stamp = now;
			float l = m_clip != null ? m_clip.length : 0f;
			if (m_time >= l || m_time < 0f)
			{
				if (loop && l > 0f)
					m_time = Mathf.Repeat(m_time, l);
				else
				{
					m_playing = false;
					m_time = 0f;
				}
			}
		}
	}
}
