// Stand-in for Unity's UnityEngine.Coroutine: a running coroutine, stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		readonly IEnumerator m_routine;
		internal bool m_done;
		internal bool m_atEndOfFrame;
		int m_resumeFrame;
		float m_resumeTime;
		object m_waitObject;
		Coroutine m_waitChild;
		readonly List<Coroutine> m_waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_routine = routine;
		}

		// Whether the per-frame pass should resume it now.
		internal bool Ready
		{
			get
			{
				if (m_done || m_atEndOfFrame || m_waitChild != null || m_resumeFrame > Time.frameCount || m_resumeTime > Time.time)
					return false;
				return m_waitObject == null || IsDone(m_waitObject);
			}
		}

		// Runs until the next yield; a finished coroutine resumes those that waited on it.
		internal void Run()
		{
			m_atEndOfFrame = false;
			m_waitObject = null;
			m_resumeTime = 0f;
			while (true)
			{
				if (m_done)
					return;
				bool more;
				try
				{
					more = m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (!more)
				{
					Finish();
					return;
				}
				object y = m_routine.Current;
				if (y is IEnumerator e2)
					y = EngineLoop.StartCoroutine(m_owner, e2);
				if (y is Coroutine c)
				{
					if (c.m_done)
						continue;
					m_waitChild = c;
					c.m_waiters.Add(this);
					return;
				}
				m_resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds w)
					m_resumeTime = Time.time + w.m_seconds;
				else if (y is WaitForEndOfFrame)
					m_atEndOfFrame = true;
				else if (y != null && HasIsDone(y))
					m_waitObject = y;
				return;
			}
		}

		void Finish()
		{
			m_done = true;
			foreach (Coroutine w in m_waiters.ToArray())
			{
				w.m_waitChild = null;
				if (!w.m_done)
					w.Run();
			}
			m_waiters.Clear();
		}

		// Things such as a download or a level load are waited on through their isDone.
		static bool HasIsDone(object o) { return o.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public) != null; }
		static bool IsDone(object o) { return (bool)o.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public).GetValue(o); }
	}
}
