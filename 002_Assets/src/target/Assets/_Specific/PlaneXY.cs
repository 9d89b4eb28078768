/*
 * Builds a tinted, textured quad in the XY plane in edit mode and play. Its UV window can be
 * moved, sized and rotated, and its outline can be sheared. LateUpdate compares the UV, pivot and
 * colour settings with the copies kept from the last check, and rebuilds only when one has changed
 * or when the AndroidDebug flag is set. Each rebuild first sets the x scale to match the chosen
 * aspect ratio. It then writes corners, UVs and the combined colour into a reused MeshData and
 * applies that to the hidden mesh created in Awake.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PlaneXY : BaseSlaveColor {

    [Angle]
    public float uvAngle = 0f;

    public float squash = 0f;
    public SquashAnchor squashAnchor;
    public enum SquashAnchor {
        XBottom,
        XMiddle,
        XTop,

        YLeft,
        YMiddle,
        YRight
    }

    public Vector2 uvPosition = Vector2.zero;
    public Vector2 uvSize = Vector2.one;
    public Vector2 uvPivot = new Vector2(.5f, .5f);
    public Vector2 meshPivot = Vector2.zero;

    public RatioMode ratioMode = RatioMode.Texture;
    [DependsOn("ratioModeCustom", DependsOnAttribute.Mode.State)]
    public float customRatio = 1.0f;

    Vector2 uvPositionOld, uvSizeOld;
    float uvAngleOld;
    Vector2 uvPivotOld;
    Color colorOld;
    Vector2 meshPivotOld;

    bool dirtyMesh;
    MeshData meshData;
    Mesh mesh;

    /// <summary>
    /// This empty override does nothing when the method is called through the base class.
    /// </summary>
    protected override void findParentColor()
    {
    }

    /// <summary>
    /// Sets dirtyMesh when any watched value differs from its snapshot, then takes a new snapshot,
    /// so each change causes one rebuild. squash, squashAnchor and the ratio settings are not in
    /// the snapshot.
    /// </summary>
    void debugDetermineDirty(bool _forceDirty = false) {

        if (_forceDirty
         || uvPositionOld != uvPosition
         || uvSizeOld != uvSize
         || Math.Abs(uvAngleOld - uvAngle) > 0
         || uvPivotOld != uvPivot
         || colorOld != color
         || meshPivotOld != meshPivot)
        {
            dirtyMesh = true;
        }

        uvPositionOld = uvPosition;
        uvSizeOld = uvSize;
        uvAngleOld = uvAngle;
        uvPivotOld = uvPivot;
        colorOld = color;
        meshPivotOld = meshPivot;
    }
    
    #region ratio management
    
    bool ratioModeCustom { get { return ratioMode == RatioMode.Custom; } }

    public enum RatioMode {
        Free,
        Texture,
        Custom,
    }

    public bool constrainRatio { get { return ratioMode != RatioMode.Free; } }

    /// <summary>
    /// In Free mode this throws. In Texture mode it throws when the renderer, material or main
    /// texture is missing.
    /// </summary>
    public float ratio { get {
        switch (ratioMode) {
            case RatioMode.Texture:
                var r = renderer;
                if (r && r.sharedMaterial && r.sharedMaterial.mainTexture) {
                    return r.sharedMaterial.mainTexture.ratio();
                }
                throw new Exception("cannot find the renderer/texture");
                
            case RatioMode.Custom:
                return customRatio;

            default: 
                throw new Exception("cannot get the ratio for this mode");
        }
    } }

    /// <summary>
    /// In Free mode the current x:y scale is returned instead; for example, a scale of (4,2) gives
    /// 2.
    /// </summary>
    public float actualRatio { get {
        if (constrainRatio) {
            return ratio;
        }

        var s = transform.localScale;
        return s.x / s.y;
    } }
    
    #endregion

    #region mesh
    
    protected override void Awake() {
        base.Awake();
        allocateMesh();
    }

    protected void OnDestroy() {
        deallocateMesh();
    }

    protected void LateUpdate() {
        debugDetermineDirty();
        // AndroidDebug.allowPlaneXYLateUpdate forces a rebuild on every frame.
        if (dirtyMesh || AndroidDebug.allowPlaneXYLateUpdate) {
            dirtyMesh = false;
            buildMesh();
        }
    }

    void allocateMesh() {
        mesh = new Mesh();
        mesh.name = this.name;
        mesh.hideFlags = HideFlags.HideAndDontSave;

        var f = GetComponent<MeshFilter>();
        f.sharedMesh = mesh;
    }

    void deallocateMesh() {
        Destroy(mesh);
    }

    void buildMesh(bool _force = false) {
        constrainScale();

        if (meshData == null) {
            meshData = new MeshData(1);
        }
        
        // vertices:
        {
            // The quad is uvSize in size, centred on the origin and shifted by meshPivot. For
            // example, uvSize (2,1) with pivot (0,0) gives corners from (-1,-0.5) to (1,0.5).
            Vector2 meshHalf = -0.5f * uvSize + meshPivot;

            // Corner order is 0 bottom-left, 1 top-left, 2 top-right and 3 bottom-right.
            meshData.vertices[0] = (Vector3)meshHalf;
            meshData.vertices[1] = (Vector3)(meshHalf + new Vector2(0, uvSize.y));
            meshData.vertices[2] = (Vector3)(meshHalf + uvSize);
            meshData.vertices[3] = (Vector3)(meshHalf + new Vector2(uvSize.x, 0));

            // Squash shears the quad. X anchors slide the top and/or bottom edge sideways, and Y
            // anchors slide the right and/or left edge vertically. The named edge, or the middle,
            // stays in place.
            if (!squash.approx(0)) {
                switch (squashAnchor) {
                    case SquashAnchor.XBottom:
                        meshData.vertices[1].x += squash;
                        meshData.vertices[2].x += squash;
                        break;

                    case SquashAnchor.XMiddle:
                        var xhalf = squash * 0.5f;
                        meshData.vertices[0].x -= xhalf;
                        meshData.vertices[1].x += xhalf;
                        meshData.vertices[2].x += xhalf;
                        meshData.vertices[3].x -= xhalf;
                        break;

                    case SquashAnchor.XTop:
                        meshData.vertices[0].x -= squash;
                        meshData.vertices[3].x -= squash;
                        break;

                    case SquashAnchor.YLeft:
                        meshData.vertices[2].y += squash;
                        meshData.vertices[3].y += squash;
                        break;

                    case SquashAnchor.YMiddle:
                        var yhalf = squash * 0.5f;
                        meshData.vertices[0].y -= yhalf;
                        meshData.vertices[1].y -= yhalf;
                        meshData.vertices[2].y += yhalf;
                        meshData.vertices[3].y += yhalf;
                        break;

                    case SquashAnchor.YRight:
                        meshData.vertices[0].y -= squash;
                        meshData.vertices[1].y -= squash;
                        break;

                    default:
                        // Any value outside the six defined anchors throws here.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        // uvs
        {
            // UVs start at the negated uvPosition, so raising uvPosition shifts the sampled window
            // the other way.
            Vector2 uv_ = -uvPosition;

            meshData.uvs[0] = uv_;
            meshData.uvs[1] = uv_ + new Vector2(0, uvSize.y);
            meshData.uvs[2] = uv_ + uvSize;
            meshData.uvs[3] = uv_ + new Vector2(uvSize.x, 0);
        }
        // color
        Color actualColor = combinedColor;
        // uvAngle goes straight into Cos and Sin, so it is in radians. The UVs are rotated about
        // uvPivot using the cosine and sine of -uvAngle.
        float cos = Mathf.Cos(-uvAngle);
        float sin = Mathf.Sin(-uvAngle);
        for (int i = 0; i < 4; i++) {
            meshData.uvs[i] = meshData.uvs[i].rotateAround(uvPivot, cos, sin);
            meshData.colors[i] = actualColor;
        }

        meshData.apply(mesh);
    }

    /// <summary>
    /// Sets the x scale to y scale × ratio; for example, a y scale of 2 with a ratio of 1.5 gives
    /// an x scale of 3. Free mode leaves the scale alone.
    /// </summary>
    void constrainScale() { if (constrainRatio) {
        transform.localScaleX(transform.localScaleY() * ratio);
    } }

    #endregion
}
