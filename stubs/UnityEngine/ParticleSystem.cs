// Stand-in for Unity's UnityEngine.ParticleSystem: play, pause and emission state kept; no particles are simulated.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_playing;
		bool m_paused;

		public bool enableEmission = true;
		public bool loop = true;
		public bool playOnAwake = true;
		public Color startColor = Color.white;

		public bool isPlaying { get { return m_playing && !m_paused; } }
		public bool isPaused { get { return m_paused; } }
		public int particleCount { get { return 0; } }

		public void Play() { m_playing = true; m_paused = false; }
		public void Stop() { m_playing = false; m_paused = false; }
		public void Pause() { if (m_playing) m_paused = true; }
		public void Clear() { }
		/// <summary>
		/// This does nothing here; Unity's Simulate runs the system forward by that time.
		/// </summary>
		public void Simulate(float t) { }
	}
}
