// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled; OnEnable/OnDisable follow the flag.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (value == m_enabled)
					return;
				m_enabled = value;
				if (m_gameObject != null && m_gameObject.IsLive && m_awoken)
					EngineLoop.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}
}
