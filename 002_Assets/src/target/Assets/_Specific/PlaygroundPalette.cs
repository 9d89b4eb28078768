/*
 * A ScriptableObject holding block meshes, indexed by neighbour configuration, and computing UVs
 * for each placed block. Fill quads get UVs that tile a repeating atlas region anchored to block
 * position. Outline quads get UV quads picked by edge type, with Simplex noise choosing among
 * variants. computeOffsettedMesh fills the shared vertices and uvs fields for one block, then
 * appends them to a MergedMesh or puts them into a new mesh. Each call overwrites the previous
 * result, and initFillData must have run in OnEnable before fill UVs are computed.
 */
using Perlin;
using UnityEngine;
using System;

[Serializable]
public class PlaygroundPalette : ScriptableObject {

    [Serializable]
    protected class OutlineUvQuad {
        public Vector2 uv0, uv1, uv2, uv3;
    }

    [Serializable]
    protected class OutlineUvQuadList {
        public OutlineUvQuad[] quads;
    }

    public BlockMesh[] meshes;
    Vector3[] vertices;
    Vector2[] uvs;
    public Vector2 meshOffset;

    float fillWidth, fillHeight;
    public int m_fillWidth = 10;
    public int m_fillHeight = 5;
    float fillTileX, fillTileY;
    public Rect fillAtlas;

    public Rect miscDecoratorRect = new Rect();

    [SerializeField]
    OutlineUvQuadList[] outlineUvQuads;

    public Mesh getSharedMesh(int neighbors) {
        var block = meshes[neighbors];
        return block.mesh;
    }

    public void computeOffsettedMesh(int _x, int _y, int _neighbors) {
        var block = meshes[_neighbors];

        vertices = block.mesh.vertices;
        // Any vertex outside the fill range and every outline quad keeps UV (0,0).
        uvs = new Vector2[vertices.Length];

        computeFillUVs(block, _x, _y);
        computeOutlineUVs(block, _x, _y);
    }

    public void computeOffsettedMesh(int _x, int _y, int _neighbors, MergedMesh _merged, Vector3 _offset) {
        var block = meshes[_neighbors];
        computeOffsettedMesh(_x, _y, _neighbors);
        // _offset is used only by append; blockX and blockY alone decide the fill UVs and noise.
        _merged.append(vertices, uvs, block.mesh.triangles, _offset);
    }

    public void computeOffsettedMesh(int _x, int _y, int _neighbors, MeshFilter _meshFilter) {
        var block = meshes[_neighbors];

        computeOffsettedMesh(_x, _y, _neighbors);

        // A new hidden mesh is created on each call and given to the filter.
        var mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = block.mesh.triangles;
        _meshFilter.sharedMesh = mesh;
    }

    void OnEnable() {
        initFillData();
    }

    void initFillData() {
        // Values below 1 are clamped to 1, so the tile divisions below never divide by zero.
        if (m_fillWidth < 1) {
            m_fillWidth = 1;
            Debug.LogWarning("Fill Width must be > 1");
        }
        if (m_fillHeight < 1) {
            m_fillHeight = 1;
            Debug.LogWarning("Fill Height must be > 1");
        }
        fillWidth = m_fillWidth;
        fillHeight = m_fillHeight;
        fillTileX = 1.0f / fillWidth;
        fillTileY = 1.0f / fillHeight;
    }

    private void computeFillUVs(BlockMesh block, float blockX, float blockY) {
        int start = block.fillStartIndex;
        int end = block.fillEndIndex;

        // Each group of four vertices in the fill range is one quad, in the corner order 0 to 3.
        for (int i = start; i < end; i += 4) {
            Vector3 v0 = vertices[i + 0];
            Vector3 v1 = vertices[i + 1];
            Vector3 v2 = vertices[i + 2];
            Vector3 v3 = vertices[i + 3];

            Vector2 uv0 = getFillUv(v0, blockX, blockY);
            Vector2 uv1 = getFillUv(v1, blockX, blockY);
            Vector2 uv2 = getFillUv(v2, blockX, blockY);
            Vector2 uv3 = getFillUv(v3, blockX, blockY);

            // When a quad crosses the end of the repeating region, its far corners wrap to the
            // start of the atlas rect. Adding the width or height back keeps them beyond the near
            // corners. For example, with fillWidth 10 and atlas x from 0 to 0.5, x 9 maps to 0.45
            // and x 10 wraps to 0, then becomes 0.5.
            if (uv0.x > uv2.x) { // uvs cycle
                uv2.x += fillAtlas.width;
                uv3.x += fillAtlas.width;
            }
            if (uv0.y > uv1.y) {
                uv1.y += fillAtlas.height;
                uv2.y += fillAtlas.height;
            }

            uvs[i + 0] = uv0;
            uvs[i + 1] = uv1;
            uvs[i + 2] = uv2;
            uvs[i + 3] = uv3;
        }
    }
    private Vector2 getFillUv(Vector2 vertex, float blockX, float blockY) {
        Vector2 uv;
        // The block's grid position is added, so neighbouring blocks continue the same pattern.
        uv.x = getFillUvX(vertex.x + blockX);
        uv.y = getFillUvY(vertex.y + blockY);
        return uv;
    }
    private float getFillUvX(float worldX) {
        // C# % keeps the sign, hence the correction. With fillWidth 10, a worldX of -3 gives 7,
        // which maps 70% of the way from xMin to xMax.
        float x = (worldX - meshOffset.x) % fillWidth;
        if (x < 0) x += fillWidth;
        float tile = x * fillTileX;
        return Mathf.Lerp(fillAtlas.xMin, fillAtlas.xMax, tile);
    }
    private float getFillUvY(float worldY) {
        float y = (worldY - meshOffset.y) % fillHeight;
        if (y < 0) y += fillHeight;
        float tile = y * fillTileY;
        return Mathf.Lerp(fillAtlas.yMin, fillAtlas.yMax, tile);
    }

    private void computeOutlineUVs(BlockMesh block, float blockX, float blockY) {
        // The four vertices starting at each outline quad's vertex index get the UV quad chosen by
        // its edge flags.
        foreach (var quad in block.outlineQuads) {
            var uv = getOutlineUvQuad(quad.edges, blockX, blockY);
            int i = quad.vertex;
            uvs[i + 0] = uv.uv0;
            uvs[i + 1] = uv.uv1;
            uvs[i + 2] = uv.uv2;
            uvs[i + 3] = uv.uv3;
        }
    }

    private OutlineUvQuad getOutlineUvQuad(Edge edges, float blockX, float blockY) {
        var quads = outlineUvQuads[getOutlineUvQuadsIndex(edges)].quads;

        if (quads.Length == 1) {
            return quads[0];
        }

        // Shifting by 1 and halving maps noise of -1..1 onto 0..1. For example, with 4 variants,
        // noise 0.2 gives 0.6 × 3 = 1.8, which rounds to variant 2.
        float noise = SimplexNoise.Generate(blockX, blockY);
        noise = (noise + 1) * 0.5f;
        int variantIndex = Mathf.RoundToInt(noise * (quads.Length - 1));
        return quads[variantIndex];
    }

    /// <summary>
    /// Slots 0-3 are single sides, 4-7 are outer corners and 8-13 are inner corners, two of which
    /// also carry Above. Any other combination throws.
    /// </summary>
    private int getOutlineUvQuadsIndex(Edge edges) {
        switch (edges) {
            // side edges
            case Edge.Bottom: return 0;
            case Edge.Top: return 1;
            case Edge.Left: return 2;
            case Edge.Right: return 3;

            // outer corners
            case Edge.Bottom | Edge.Left: return 4;
            case Edge.Bottom | Edge.Right: return 5;
            case Edge.Top | Edge.Left: return 6;
            case Edge.Top | Edge.Right: return 7;

            // inner corners
            case Edge.Bottom | Edge.Left | Edge.Inverse | Edge.Above: return 8;
            case Edge.Bottom | Edge.Left | Edge.Inverse: return 9;
            case Edge.Bottom | Edge.Right | Edge.Inverse: return 10;
            case Edge.Top | Edge.Left | Edge.Inverse: return 11;
            case Edge.Top | Edge.Right | Edge.Inverse | Edge.Above: return 12;
            case Edge.Top | Edge.Right | Edge.Inverse: return 13;

            default: throw new Exception("Unhandled edge combination " + edges);
        }
    }
}
