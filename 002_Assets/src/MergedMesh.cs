/*
 * Growable mesh buffers. append adds a block of vertices, UVs and triangles, shifting the new
 * vertices by an offset and the new triangle indices past the vertices already stored. apply then
 * copies the result into a Unity Mesh.
 */
using UnityEngine;
using System;

[Serializable]
public class MergedMesh
{
    public Vector3[] vertices;
    public Vector2[] uvs;
    public int[] triangles;

    public MergedMesh()
    {
        vertices = new Vector3[0];
        uvs = new Vector2[0];
        triangles = new int[0];
    }

    /// <summary>
    /// False after construction or clear().
    /// </summary>
    public bool hasContent
    {
        get { return !vertices.IsNullOrEmpty(); }
    }

    public void clear()
    {
        vertices = new Vector3[0];
        uvs = new Vector2[0];
        triangles = new int[0];
    }

    /// <summary>
    /// _addedUVs needs at least as many entries as _addedVertices, since both are read with the
    /// same index.
    /// </summary>
    public void append(Vector3[] _addedVertices, Vector2[] _addedUVs, int[] _addedTriangles, Vector3 _offset)
    {
        int initialVertexCount = vertices.Length;
        int addedvertexCount = _addedVertices.Length;

        int initialTriangleCount = triangles.Length;
        int addedTriangleCount = _addedTriangles.Length;

        Array.Resize(ref vertices, initialVertexCount + addedvertexCount);
        Array.Resize(ref uvs, initialVertexCount + addedvertexCount);
        for (int vertexIndex = 0; vertexIndex < addedvertexCount; ++vertexIndex)
        {
            vertices[initialVertexCount + vertexIndex] = _addedVertices[vertexIndex] + _offset;
            uvs[initialVertexCount + vertexIndex] = _addedUVs[vertexIndex];
        }

        Array.Resize(ref triangles, initialTriangleCount + addedTriangleCount);
        for (int triangleIndex = 0; triangleIndex < addedTriangleCount; ++triangleIndex)
        {
            // Example: with 4 vertices already stored, added triangles {0,1,2,2,1,3} are stored as
            // {4,5,6,6,5,7}.
            triangles[initialTriangleCount + triangleIndex] = initialVertexCount + _addedTriangles[triangleIndex];
        }
    }

    public void append(Vector3[] _addedVertices, Vector2[] _addedUVs, int[] _addedTriangles)
    {
        append(_addedVertices, _addedUVs, _addedTriangles, Vector3.zero);
    }

    public void append(MergedMesh _other)
    {
        append(_other.vertices, _other.uvs, _other.triangles, Vector3.zero);
    }

    public void apply(Mesh _mesh)
    {
        // Clearing first drops the old triangles, so assigning a smaller vertex array cannot
        // conflict with them; bounds are then recomputed for the new vertices.
        _mesh.Clear();
        _mesh.vertices = vertices;
        _mesh.uv = uvs;
        _mesh.triangles = triangles;
        _mesh.RecalculateBounds();
    }
}
