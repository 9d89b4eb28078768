// Stand-in for Unity's UnityEngine.Animation: plays named clips as states whose time runs with Time.time; nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		internal static readonly List<Animation> s_all = new List<Animation>();
		List<AnimationState> m_states = new List<AnimationState>();

		public Animation() { s_all.Add(this); }
		bool m_syncing;

		public AnimationClip clip;
		public bool playAutomatically = true;

		// a copied Animation gets states of its own
		List<AnimationState> States
		{
			get
			{
				if (m_states.Exists(s => !ReferenceEquals(s.m_owner, this)))
					m_states = m_states.ConvertAll(s => s.CopyFor(this));
				return m_states;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in States)
					if (s.name == name)
						return s;
				return null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (this[newName] != null)
				States.Remove(this[newName]);
			States.Add(new AnimationState(this, clip, newName));
		}

		public bool isPlaying
		{
			get
			{
				Sync();
				foreach (AnimationState s in States)
					if (s.m_enabled || s.m_queued)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && (s.enabled || s.m_queued);
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string name)
		{
			return Play(name, PlayMode.StopSameLayer);
		}

		public bool Play(string name, PlayMode mode)
		{
			Sync();
			AnimationState state = this[name];
			if (state == null)
				return false;
			foreach (AnimationState s in States)
			{
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer))
					StopState(s);
			}
			Start(state);
			return true;
		}

		public AnimationState PlayQueued(string name)
		{
			return PlayQueued(name, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		public AnimationState PlayQueued(string name, QueueMode queue)
		{
			return PlayQueued(name, queue, PlayMode.StopSameLayer);
		}

		/// <summary>
		/// Queuing marks this same state rather than a copy, so a clip queued twice plays once;
		/// Unity's PlayQueued makes a new copy of the state for each call.
		/// </summary>
		public AnimationState PlayQueued(string name, QueueMode queue, PlayMode mode)
		{
			Sync();
			AnimationState state = this[name];
			if (state == null)
				return null;
			if (queue == QueueMode.PlayNow || !OthersPlaying(state))
			{
				Play(name, mode);
				return state;
			}
			if (!state.m_enabled)
				state.m_queued = true;
			return state;
		}

		/// <summary>
		/// Blend starts the state at once at full weight and leaves the other states running, with
		/// no fade; Unity fades the state's weight in over a time instead (0.3 seconds by default).
		/// </summary>
		public void Blend(string name)
		{
			Sync();
			AnimationState state = this[name];
			if (state != null)
				Start(state);
		}

		public void Stop()
		{
			Sync();
			foreach (AnimationState s in States)
				StopState(s);
		}

		public void Stop(string name)
		{
			Sync();
			AnimationState s = this[name];
			if (s != null)
				StopState(s);
		}

		public void Rewind()
		{
			Sync();
			foreach (AnimationState s in States)
				s.m_time = 0f;
		}

		// the pose would be applied here: only the times are brought up to date
		public void Sample()
		{
			Sync();
		}

		public IEnumerator GetEnumerator()
		{
			return States.GetEnumerator();
		}

		// brings every state to the current time, then starts queued states once the others are done
		internal void Sync()
		{
			if (m_syncing)
				return;
			m_syncing = true;
			float now = Time.time;
			foreach (AnimationState s in States)
				s.Advance(now);
			foreach (AnimationState s in States)
			{
				if (s.m_queued && !OthersPlaying(s))
				{
					s.m_queued = false;
					s.m_time = 0f;
					Start(s);
				}
			}
			m_syncing = false;
		}

		bool OthersPlaying(AnimationState state)
		{
			foreach (AnimationState s in States)
				if (s != state && s.m_enabled)
					return true;
			return false;
		}

		void Start(AnimationState s)
		{
			s.m_enabled = true;
			s.m_queued = false;
			s.m_stamp = Time.time;
		}

		void StopState(AnimationState s)
		{
			s.m_enabled = false;
			s.m_queued = false;
			s.m_time = 0f;
		}
	}
}
