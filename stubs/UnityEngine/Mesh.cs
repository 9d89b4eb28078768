// Stand-in for Unity's UnityEngine.Mesh: vertex, uv, colour and triangle arrays kept; nothing is uploaded.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		Color[] m_colors = new Color[0];
		int[] m_triangles = new int[0];

		public Bounds bounds { get; set; }

		// the arrays are copied in and out, as in Unity
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = Copy(value); } }
		public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = Copy(value); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = Copy(value); } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = Copy(value); } }
		public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = Copy(value); } }
		public int vertexCount { get { return m_vertices.Length; } }

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_uv = new Vector2[0];
			m_colors = new Color[0];
			m_triangles = new int[0];
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (Vector3 v in m_vertices)
				b.Encapsulate(v);
			bounds = b;
		}

		// one normal a vertex: the sum of the normals of the triangles around it
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
				Vector3 f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_normals = n;
		}

		static T[] Copy<T>(T[] a) { return a != null ? (T[])a.Clone() : new T[0]; }
	}
}
