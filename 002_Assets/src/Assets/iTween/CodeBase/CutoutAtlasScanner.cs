/*
 * Builds a hidden runtime mesh from lists of vertices, triangle indices and UVs. Call init once,
 * add quads or triangles, then call apply to copy the lists into the mesh. setColor works on the
 * mesh's applied vertices, so it belongs after apply. clear empties both the mesh and the lists
 * for a rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ProceduralMesh
{
	public Mesh mesh;
	public List<Vector3> vertices;
	public List<int> triangles;
	public List<Vector2> uvs;

	public ProceduralMesh()
	{
	}

	public void init()
	{
		if (mesh)
			Debug.LogWarning("mesh already exists");

		mesh = new Mesh();
		mesh.hideFlags = HideFlags.HideAndDontSave;

		initData();
	}

	public void initData()
	{
		vertices = new List<Vector3>();
		triangles = new List<int>();
		uvs = new List<Vector2>();
	}

	public void clear()
	{
		mesh.Clear();
		vertices.Clear();
		triangles.Clear();
		uvs.Clear();
	}

	public void apply()
	{
		// An empty build leaves the mesh as it was; after clear, the mesh is already empty.
		if (vertices.Count > 0)
		{
			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.uv = uvs.ToArray();

			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
		}
	}

	public void addQuad(Rect rect, Rect uvRect, Vector2 offset, bool flipVertical = false, bool flipHorizontal = false)
	{
		// Vertices go bottom-left, top-left, top-right, bottom-right, so with start = 8 the
		// triangles are 8,9,10 and 10,11,8.
		int start = vertices.Count;
		vertices.Add(new Vector3(rect.xMin + offset.x, rect.yMin + offset.y, 0));
		vertices.Add(new Vector3(rect.xMin + offset.x, rect.yMax + offset.y, 0));
		vertices.Add(new Vector3(rect.xMax + offset.x, rect.yMax + offset.y, 0));
		vertices.Add(new Vector3(rect.xMax + offset.x, rect.yMin + offset.y, 0));

		triangles.AddRange(new[] { start, start + 1, start + 2, start + 2, start + 3, start });

		// The flipVertical case mirrors the UV x coordinates and flipHorizontal mirrors y. Both
		// together rotate the UVs by 180 degrees.
		if (flipVertical && flipHorizontal)
		{
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMax));
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMin));
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMin));
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMax));
		}
		else if (flipVertical)
		{
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMin));
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMax));
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMax));
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMin));
		}
		else if (flipHorizontal)
		{
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMax));
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMin));
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMin));
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMax));
		}
		else
		{
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMin));
			uvs.Add(new Vector2(uvRect.xMin, uvRect.yMax));
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMax));
			uvs.Add(new Vector2(uvRect.xMax, uvRect.yMin));
		}
	}

	public void addTriangle(Rect rect, Rect uvRect, Vector2 offset)
	{
		// The apex sits at the top centre of rect, and its UV at the top centre of uvRect.
		int start = vertices.Count;
		vertices.Add(new Vector3(rect.xMin + offset.x, rect.yMin + offset.y, 0));
		vertices.Add(new Vector3(rect.xMin + rect.width * 0.5f + offset.x, rect.yMax + offset.y, 0));
		vertices.Add(new Vector3(rect.xMax + offset.x, rect.yMin + offset.y, 0));

		triangles.AddRange(new[] { start, start + 1, start + 2 });

		uvs.Add(new Vector2(uvRect.xMin, uvRect.yMin));
		uvs.Add(new Vector2(uvRect.xMin + uvRect.width * 0.5f, uvRect.yMax));
		uvs.Add(new Vector2(uvRect.xMax, uvRect.yMin));
	}

	public void setColor(Color color)
	{
		// Resized to the vertex count so each vertex gets a colour. The array is written back
		// because the property returns a copy.
		if (mesh.colors.Length != mesh.vertices.Length)
			mesh.colors = new Color[mesh.vertices.Length];
		var colors = mesh.colors;
		for (int i = 0; i < colors.Length; i++)
			colors[i] = color;

		mesh.colors = colors;
	}

	public void debug(string header)
	{
		// Uses GUILayout, so call only during OnGUI.
		GUILayout.Label(string.Format("{3}\r\n\tverts\t{0}\r\n\ttris\t{1}\r\n\tuvs\t{2}", vertices.Count, triangles.Count, uvs.Count, header));
	}
}
