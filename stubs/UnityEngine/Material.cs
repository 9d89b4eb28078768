// Stand-in for Unity's UnityEngine.Material: a shader with named colours, numbers, vectors and textures kept.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Properties hold only what the Set calls stored. The shader supplies no defaults as it does
	/// in Unity, so an unset colour reads as (0,0,0,0) and an unset texture as null.
	/// </summary>
	public class Material : Object
	{
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string propertyName, Color value) { m_colors[propertyName] = value; }
		public Color GetColor(string propertyName) { Color c; return m_colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f); }
		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 value) { m_vectors[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { m_textures[propertyName] = value; }
		public Texture GetTexture(string propertyName) { Texture t; return m_textures.TryGetValue(propertyName, out t) ? t : null; }
	}
}
