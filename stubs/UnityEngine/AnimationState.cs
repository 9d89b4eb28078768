// Stand-in for Unity's UnityEngine.AnimationState: the play state of one clip in an Animation; time runs with Time.time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationState
	{
		internal readonly Animation m_owner;
		readonly AnimationClip m_clip;
		readonly string m_name;
		internal bool m_enabled;
		internal bool m_queued;
		internal float m_time;
		internal float m_stamp;
		float m_speed = 1f;
		List<Transform> m_mixing = new List<Transform>();

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_owner = owner;
			m_clip = clip;
			m_name = name;
		}

		// the same clip and settings, stopped, for another Animation
		internal AnimationState CopyFor(Animation owner)
		{
			AnimationState s = new AnimationState(owner, m_clip, m_name);
			s.layer = layer;
			s.wrapMode = wrapMode;
			s.blendMode = blendMode;
			s.m_speed = m_speed;
			return s;
		}

		public string name { get { return m_name; } }
		public AnimationClip clip { get { return m_clip; } }
		public float length { get { return m_clip != null ? m_clip.length : 0f; } }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }

		public bool enabled
		{
			get { m_owner.Sync(); return m_enabled; }
			set
			{
				m_owner.Sync();
				m_enabled = value;
				m_queued = false;
				m_stamp = Time.time;
			}
		}

		public float speed
		{
			get { return m_speed; }
			set { m_owner.Sync(); m_speed = value; }
		}

		public float time
		{
			get { m_owner.Sync(); return m_time; }
			set { m_owner.Sync(); m_time = value; }
		}

		public float normalizedTime
		{
			get { float l = length; return l > 0f ? time / l : 0f; }
			set { time = value * length; }
		}

		/// <summary>
		/// The transforms are only stored, and nothing here limits the state to them as Unity does.
		/// </summary>
		public void AddMixingTransform(Transform mix) { m_mixing.Add(mix); }

		// the clip's own wrap mode applies when the state has none
		internal WrapMode EffectiveWrap
		{
			get
			{
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : (m_clip != null ? m_clip.wrapMode : WrapMode.Default);
				return w == WrapMode.Default ? WrapMode.Once : w;
			}
		}

		// moves the time on to now; a Once state stops and rewinds past its end
		internal void Advance(float now)
		{
			if (!m_enabled)
				return;
			float from = m_time;
			m_time += (now - m_stamp) * m_speed;
			m_stamp = now;
			// An event always gets its int parameter here; Unity passes the float, string, object
			// or the event itself when the receiving method asks for that.
			if (m_clip != null)
				foreach (AnimationEvent e in m_clip.m_events.ToArray())
					if (m_speed >= 0f ? (e.time > from || (from == 0f && e.time == 0f)) && e.time <= m_time : e.time < from && e.time >= m_time)
						m_owner.gameObject.SendMessage(e.functionName, e.intParameter, SendMessageOptions.DontRequireReceiver);
			float l = length;
			switch (EffectiveWrap)
			{
				case WrapMode.ClampForever:
					m_time = Mathf.Clamp(m_time, 0f, l);
					break;
				case WrapMode.Loop:
				case WrapMode.PingPong:
					break;
				default:
					if ((m_speed >= 0f && m_time >= l) || (m_speed < 0f && m_time <= 0f))
					{
						m_enabled = false;
						m_time = 0f;
					}
					break;
			}
		}

		public static implicit operator bool(AnimationState s) { return s != null; }
	}
}
