// Stand-in for Unity's UnityEngine.MeshFilter: holds the mesh a renderer draws.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		int m_ownerId;

		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_ownerId = 0; } }

		// the first read makes a copy owned by this filter
		public Mesh mesh
		{
			get
			{
				if (m_mesh == null)
				{
					m_mesh = new Mesh();
					m_ownerId = GetInstanceID();
				}
				else if (m_ownerId != GetInstanceID())
				{
					m_mesh = CopyOf(m_mesh);
					m_ownerId = GetInstanceID();
				}
				return m_mesh;
			}
			set { m_mesh = value; m_ownerId = GetInstanceID(); }
		}

		/// <summary>
		/// Unity's copy also keeps tangents and uv2.
		/// </summary>
		static Mesh CopyOf(Mesh src)
		{
			Mesh m = new Mesh();
			m.name = src.name + " Instance";
			m.vertices = src.vertices;
			m.normals = src.normals;
			m.uv = src.uv;
			m.colors = src.colors;
			m.triangles = src.triangles;
			m.bounds = src.bounds;
			return m;
		}
	}
}
