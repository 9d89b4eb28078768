// Stand-in for Unity's UnityEngine.AnimationClip: a named clip with a length and its events; no curves are played.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

		public float length { get; set; }
		public WrapMode wrapMode { get; set; }

		public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
	}
}
