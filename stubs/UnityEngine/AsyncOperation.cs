// Stand-in for Unity's UnityEngine.AsyncOperation: a level load that EngineLoop completes at the next frame.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal Action m_work;

		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}
