// Stand-in for Unity's UnityEngine.Renderer: materials, enabled flag and bounds kept; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		int m_ownerId;

		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { SetFirst(value); m_ownerId = 0; }
		}

		// the first read makes copies owned by this renderer
		public Material material
		{
			get { Own(); return m_materials.Length > 0 ? m_materials[0] : null; }
			set { SetFirst(value); m_ownerId = GetInstanceID(); }
		}

		public Material[] materials
		{
			get { Own(); return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_ownerId = GetInstanceID(); }
		}

		// world box of the mesh of the MeshFilter beside it
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = f.sharedMesh.bounds;
				Vector3 a = local.min, b = local.max;
				Bounds world = new Bounds(transform.TransformPoint(a), Vector3.zero);
				for (int i = 1; i < 8; i++)
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? b.x : a.x, (i & 2) != 0 ? b.y : a.y, (i & 4) != 0 ? b.z : a.z)));
				return world;
			}
		}

		void SetFirst(Material m)
		{
			if (m_materials.Length == 0)
				m_materials = new Material[1];
			m_materials[0] = m;
		}

		void Own()
		{
			// a copied renderer does not own the copies of the one it came from
			if (m_ownerId == GetInstanceID())
				return;
			for (int i = 0; i < m_materials.Length; i++)
				if (m_materials[i] != null)
					m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
			m_ownerId = GetInstanceID();
		}
	}
}
