// Stand-in for Unity's UnityEngine.Shader: a named shader, and global shader values kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static Dictionary<string, Color> s_globalColors = new Dictionary<string, Color>();

		// every name finds a shader: there are no shader files to miss
		public static Shader Find(string name)
		{
			Shader s;
			if (!s_shaders.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				s_shaders[name] = s;
			}
			return s;
		}

		public static void SetGlobalColor(string propertyName, Color color) { s_globalColors[propertyName] = color; }
	}
}
