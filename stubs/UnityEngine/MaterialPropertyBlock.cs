// Stand-in for Unity's UnityEngine.MaterialPropertyBlock: per-draw material values kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Stored values cannot be read back, unlike with Unity's GetFloat and GetColor.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
		Dictionary<string, object> m_values = new Dictionary<string, object>();

		public void Clear() { m_values.Clear(); }

		public void AddColor(string name, Color value) { m_values[name] = value; }
		public void AddFloat(string name, float value) { m_values[name] = value; }
		public void SetColor(string name, Color value) { m_values[name] = value; }
		public void SetFloat(string name, float value) { m_values[name] = value; }
	}
}
