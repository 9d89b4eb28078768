// Stand-in for 2D Toolkit's tk2dBaseSprite: a sprite's id, colour, scale and visibility, kept; nothing is drawn.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int spriteId;
	public float sizew = 1f;

	bool m_visible = true;

	// The quad's corners, as built for a sprite of one unit.
	Vector3[] m_vertices = { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };

	public bool Visible { get { return m_visible; } set { m_visible = value; } }

	// The stand-in's sprite is always built.
	public bool HasMesh { get { return true; } }

	public int GetVertexNum()
	{
		return m_vertices.Length;
	}

	public Vector3 GetVertex(int index)
	{
		return m_vertices[index];
	}

	public void SetVertex(int index, Vector3 position)
	{
		m_vertices[index] = position;
	}

	// Draws the sprite once at a matrix: there is no renderer, so nothing happens.
	public void DrawAt(Matrix4x4 matrix, MaterialPropertyBlock properties = null, Material material = null, int layer = 0)
	{
	}
}
