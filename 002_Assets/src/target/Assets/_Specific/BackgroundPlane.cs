/*
 * Keeps a quad mesh in the MeshFilter that is centred on the object and measures SizeX by SizeY
 * units, rebuilding it in edit mode as well as in play. The mesh is rebuilt when the component is
 * enabled and whenever one of the four properties is set, because each setter stores its field and
 * then calls updateMesh. With tiling on, UVs follow the position of the assigned transform, so the
 * texture continues across neighbouring planes. With tiling off, the texture is stretched once
 * over the quad.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BackgroundPlane : MonoBehaviour {

    private static Vector2 uv00 = new Vector2(0,0);
    private static Vector2 uv01 = new Vector2(0,1);
    private static Vector2 uv10 = new Vector2(1,0);
    private static Vector2 uv11 = new Vector2(1,1);

    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;
    /// <summary>
    /// updateMesh reads this field's position, not the GameObject's own, so it must be assigned
    /// before the component is enabled.
    /// </summary>
    public Transform transform;
    private Mesh mesh;

    [SerializeField, HideInInspector]
    private int sizex = 7;
    [SerializeField, HideInInspector]
    private int sizey = 4;
    [SerializeField, HideInInspector]
    private bool useTile = true;
    [SerializeField, HideInInspector]
    float tileFactor = 1;

    private Vector3[] vertices = new Vector3[4];
    private Vector2[] uvs = new Vector2[4];
    /// <summary>
    /// The triangles 0-2-1 and 0-3-2 split the quad along the diagonal from corner 0 (bottom-left)
    /// to corner 2 (top-right).
    /// </summary>
    private int[] triangles = {0, 2, 1, 0, 3, 2};

    [BtmEditorLiveTweakData("SizeX")]
    public int SizeX {
        get { return sizex; }
        set {
            sizex = value;
            updateMesh();
        }
    }

    [BtmEditorLiveTweakData("SizeY")]
    public int SizeY {
        get { return sizey; }
        set {
            sizey = value;
            updateMesh();
        }
    }
    [BtmEditorLiveTweakData("UseTile")]
    public bool UseTile {
        get { return useTile; }
        set {
            useTile = value;
            updateMesh();
        }
    }
    [BtmEditorLiveTweakData("TileFactor")]
    public float TileFactor {
        get { return tileFactor; }
        set {
            tileFactor = value;
            updateMesh();
        }
    }

    void OnEnable() {
        updateMesh();
    }

    public void updateMesh() {
        // The mesh is created once and flagged HideAndDontSave, so later rebuilds reuse it and it
        // is not saved with the scene.
        if (!mesh) {
            mesh = new Mesh();
            mesh.hideFlags = HideFlags.HideAndDontSave;
        }
        meshFilter.sharedMesh = mesh;

        // construct new values
        Vector3 position = transform.position;
        position.z = 0;
        // These are half-extents: the default 7 by 4 gives corners from (-3.5,-2) to (3.5,2)
        // around the object.
        Vector3 stepx = new Vector3(SizeX * 0.5f , 0 ,0);
        Vector3 stepy = new Vector3(0, SizeY * 0.5f, 0);

        vertices[0] = -stepx - stepy;
        vertices[1] = stepx - stepy;
        vertices[2] = stepx + stepy;
        vertices[3] = -stepx + stepy;

        if (useTile) {
            // Example: position (10,0), corner 0 at (-3.5,-2) and tileFactor 1 give UV (6.5,-2); z
            // was zeroed above and is dropped in the conversion to Vector2.
            uvs[0] = (position + vertices[0]) * tileFactor;
            uvs[1] = (position + vertices[1]) * tileFactor;
            uvs[2] = (position + vertices[2]) * tileFactor;
            uvs[3] = (position + vertices[3]) * tileFactor;
        } else {
            uvs[0] = uv00;
            uvs[1] = uv10;
            uvs[2] = uv11;
            uvs[3] = uv01;
        }

        triangles = new int[]{0, 2, 1, 0, 3, 2};

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
    }

}
