// Stand-in for Unity's UnityEngine.AnimationCurve: keys evaluated as Hermite splines, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_keys;

		public AnimationCurve() { m_keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set
			{
				List<Keyframe> list = new List<Keyframe>(value ?? new Keyframe[0]);
				list.Sort((a, b) => a.time.CompareTo(b.time));
				m_keys = list.ToArray();
			}
		}

		public int length { get { return m_keys.Length; } }

		public Keyframe this[int index] { get { return m_keys[index]; } }

		public int AddKey(float time, float value)
		{
			List<Keyframe> list = new List<Keyframe>(m_keys);
			int i = 0;
			while (i < list.Count && list[i].time < time)
				i++;
			if (i < list.Count && list[i].time == time)
				return -1;
			list.Insert(i, new Keyframe(time, value));
			m_keys = list.ToArray();
			return i;
		}

		/// <summary>
		/// This stub always holds the first or last key's value outside the keys, while Unity
		/// follows the curve's preWrapMode and postWrapMode, which can also loop or ping-pong.
		/// </summary>
		public float Evaluate(float time)
		{
			int n = m_keys.Length;
			if (n == 0)
				return 0f;
			if (n == 1 || time <= m_keys[0].time)
				return m_keys[0].value;
			if (time >= m_keys[n - 1].time)
				return m_keys[n - 1].value;
			int i = 1;
			while (m_keys[i].time < time)
				i++;
			Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			// an infinite tangent makes a step
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
				return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float t = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
		}
	}
}
