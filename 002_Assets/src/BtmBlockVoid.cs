/*
 * Void block whose look is chosen from a neighbour bitmask: each surrounding cell adds the bit
 * stored for its offset in meshMask, and the palette builds the mesh for that mask. A standalone
 * void builds its own mesh in Start and may force a fixed foreground or background depth for
 * certain masks. In edit mode it also makes neighbouring voids rebuild. A merged void instead
 * collects many cells into back and front MergedMesh buffers between startMerge, mergeCell calls
 * and endMerge, then uploads them to its own meshes. While merged, it leaves the level around pipe
 * linking and has its layer recompute the merge afterwards.
 */
using UnityEngine;

public class BtmBlockVoid : BtmBlockBase
{
    #region mask
    /// <summary>
    /// Each mask is a sum of meshMask bits for the counted surrounding cells; the centre weighs 0,
    /// so all eight neighbours give 255.
    /// </summary>
    const int allNeighbors = 255; // all around me
    const int allNeighborsButLeft = 31;
    const int allNeighborsButRight = 248;
    const int allNeighborsButBottom = 107;
    const int allNeighborsButTop = 214;
    const int customMask1 = 72;
    const int customMask2 = 111;
    const int customMask3 = 127;
    const int customMask4 = 63;
    const int customMask5 = 215;
    const int customMask6 = 246;
    const int customMask7 = 223;
    const int customMask8 = 191;
    const int customMask9 = 235;
    const int customMask10 = 249;
    const int customMask11 = 252;
    const int customMask12 = 251;
    const int customMask13 = 270;
    const int customMask14 = 254;
    const int customMask15 = 105;
    const int customMask16 = 159;
    const int customMask17 = 86;
    const int customMask18 = 74;
    const int customMask19 = 87;
    const int customMask20 = 232;
    const int customMask21 = 22;
    const int customMask22 = 23;
    const int customMask23 = 104;
    const int customMask24 = 222;
    const int customMask25 = 75;
    const int customMask26 = 150;
    const int customMask27 = 120;
    const int customMask28 = 233;
    const int customMask29 = 247;
    const int customMask30 = 151;
    const int customMask31 = 216;
    const int customMask32 = 219;
    #endregion

    #region depth
    /// <summary>
    /// Fixed z values that _searchForFixedDepth writes to VisualBase when the mask needs special
    /// sorting.
    /// </summary>
    const float BackgroundDepth = 20f;
    const float ForegroundDepth = -4f;
    #endregion

    #region prefab data
    public PlaygroundPalette palette = null;
    public MeshFilter meshFilter = null;
    public MeshFilter meshFilterFront = null;
    #endregion

    #region fields
    /// <summary>
    /// Set only by _searchForFixedDepth; while true, the normal depth recompute is skipped so the
    /// fixed z stays.
    /// </summary>
    private bool needSpecialSorting = false;

    /// <summary>
    /// A non-null back buffer is what marks the void as merged. clear() empties the buffers but
    /// keeps them, so the void stays merged after endMerge.
    /// </summary>
    private MergedMesh mergedMeshBack = null;
    private MergedMesh mergedMeshFront = null;

    private Mesh meshBack = null;
    private Mesh meshFront = null;
    #endregion

    /// <summary>
    /// Indexed [xOffset + 1, yOffset + 1]. The left column gives 1, 8 and 32, the centre column 2,
    /// 0 and 64, and the right column 4, 16 and 128, for line offsets -1, 0 and +1.
    /// </summary>
    private static readonly int[,] meshMask = new int[,] {
         { 1, 8, 32 },
         { 2, 0, 64 },
         { 4, 16, 128 }
    };

    public override void Start()
    {
        base.Start();
        if (!isMerged)
        {
            _updateMesh();
            _editModePropagate();
            if (needSpecialSorting && m_stickBehavior != null)
                m_stickBehavior.UpdateStickCropAndCustomOffset();
        }
        enabled = false;
    }

    public bool SpecialSorting { get { return needSpecialSorting; } }
    /// <summary>
    /// Skipped while special sorting applies, so the z set by _searchForFixedDepth is not
    /// overwritten.
    /// </summary>
    protected override void _recomputeDepthPositionning()
    {
        if (!needSpecialSorting)
            base._recomputeDepthPositionning();
    }

    #region mesh
    int getNeighborsMask()
    {
        int globalCoID = GlobalCoID;
        int globalLiID = GlobalLiID;
        int neighborsMask = 0;
        for (int xOffset = -1; xOffset <= 1; ++xOffset)
        {
            int xSrch = globalCoID + xOffset;
            for (int yOffset = -1; yOffset <= 1; ++yOffset)
            {
                int ySrch = globalLiID + yOffset;
                // Negative coordinates, empty cells and cells holding an actor of another ID add
                // nothing.
                if (xSrch < 0 || ySrch < 0)
                    continue;
                ActorBase actor = m_level.GetActorAt(m_layer, ySrch, xSrch);
                if (actor == null || actor.ID != ID)
                    continue;

                // Example: same-ID voids only to the left and right give meshMask[0,1] +
                // meshMask[2,1] = 8 + 16 = 24.
                neighborsMask = neighborsMask + meshMask[(xOffset + 1), (yOffset + 1)];
            }
        }

        return neighborsMask;
    }

    /// <summary>
    /// Variant used while merging. Unlike the standalone version, it counts out-of-range and empty
    /// cells as filled and skips only cells holding an actor of a different ID.
    /// </summary>
    int getNeighborsMask(int _baseX, int _baseY)
    {
        int neighborsMask = 0;

        // x/y are in global coord
        for (int xOffset = -1; xOffset <= 1; ++xOffset)
        {
            int xSrch = _baseX + xOffset;
            for (int yOffset = -1; yOffset <= 1; ++yOffset)
            {
                int ySrch = _baseY + yOffset;
                if (xSrch >= 0 && ySrch >= 0)
                {
                    ActorBase actor = m_level.GetActorAt(m_layer, ySrch, xSrch);
                    if (actor != null && actor.ID != ID)
                        continue;
                }

                neighborsMask = neighborsMask + meshMask[(xOffset + 1), (yOffset + 1)];
            }
        }

        return neighborsMask;
    }

    protected void _updateMesh()
    {
        if (isMerged)
        {
            // Merged voids are rebuilt through the merge path; reaching this point outside edit
            // mode raises an assertion error.
            DebugExt.AssertError(m_level.IsInEditMode(), "don't _updateMesh a merged void in play mode");
            return;
        }
        int globalCoID = GlobalCoID;
        int globalLiID = GlobalLiID;
        int neighborsMask = getNeighborsMask();
        _searchForFixedDepth(neighborsMask);
        palette.computeOffsettedMesh(globalCoID, globalLiID, neighborsMask, meshFilter);
        // A standalone void draws only into meshFilter, so the front filter is hidden.
        if (!isMerged)
            meshFilterFront.gameObject.SetActive(false);
    }

    private void _searchForFixedDepth(int neighbors)
    {
        float depthOverride = 0f;
        // Front masks pull the visual to ForegroundDepth (-4) and back masks push it to
        // BackgroundDepth (20). A full 255 and any unlisted mask keep normal sorting.
        switch (neighbors)
        {
            // FRONT
            case customMask31:
            case customMask32:
            case customMask24:
            case customMask7:
            case allNeighborsButRight:
            case customMask10:
            case customMask12:
            case customMask11:
            case customMask14:
            case customMask23:
            case customMask15:
            case allNeighborsButBottom:
            case customMask2:
            case customMask1:
            case customMask18:
            case customMask25:
            case customMask20:
            case customMask28:
            case customMask9:
            case customMask27:
            case customMask3:
            case customMask13:
                needSpecialSorting = true;
                depthOverride = ForegroundDepth;
                break;
            case allNeighbors:
                needSpecialSorting = false;
                break;
            // BACK
            case allNeighborsButTop:
            case customMask5:
            case customMask6:
            case customMask29:
            case customMask21:
            case customMask22:
            case customMask17:
            case customMask19:
            case customMask26:
            case customMask30:
            case allNeighborsButLeft:
            case customMask4:
            case customMask16:
            case customMask8:
                needSpecialSorting = true;
                depthOverride = BackgroundDepth;
                break;
            default:
                needSpecialSorting = false;
                break;
        }

        if (needSpecialSorting)
        {
            Vector3 overrided = VisualBase.position;
            overrided.z = depthOverride;
            VisualBase.position = overrided;
        }
    }

    /// <summary>
    /// meant to be call in <see cref="Start"/>
    /// </summary>
    protected void _editModePropagate()
    {
        // Runs only in edit mode. Each of the eight surrounding actors with the same ID or
        // material rebuilds its mesh, so its mask accounts for this cell appearing or
        // disappearing.
        if (m_level == null || !m_level.IsInEditMode())
            return;
        // this way merge switch is correctly handled.

        for (int yOffset = -1; yOffset <= 1; ++yOffset)
        {
            for (int xOffset = -1; xOffset <= 1; ++xOffset)
            {
                if (xOffset == 0 && yOffset == 0)
                    continue;

                ActorBase actor = m_level.GetActorAt(m_layer, GlobalLiID + yOffset, GlobalCoID + xOffset);
                if (actor != null)
                    if (actor.ID == ID || actor.Material == Material)
                        ((BtmBlockVoid)actor)._updateMesh();
            }
        }
    }
    /// <summary>
    /// meant to be called in <see cref="OnDestroy"/>
    /// </summary>
    protected void _editModeRecomputeDepth()
    {
        // Same neighbour walk as _editModePropagate, but it only re-derives depth; OnDestroy calls
        // it after the neighbours' meshes are rebuilt.
        if (m_level == null || !m_level.IsInEditMode())
            return;
        for (int yOffset = -1; yOffset <= 1; ++yOffset)
        {
            for (int xOffset = -1; xOffset <= 1; ++xOffset)
            {
                if (xOffset == 0 && yOffset == 0)
                    continue;

                ActorBase actor = m_level.GetActorAt(m_layer, GlobalLiID + yOffset, GlobalCoID + xOffset);
                if (actor != null)
                    if (actor.ID == ID || actor.Material == Material)
                        ((BtmBlockVoid)actor)._recomputeDepthPositionning();
            }
        }
    }
    #endregion
    public override bool DestroyCanonProjectile()
    {
        // Only the VoidGlitch material destroys cannon projectiles.
        return Material == eMaterial.VoidGlitch;
    }

    protected override void OnDestroy()
    {
        // In edit mode, neighbours are refreshed before this void's meshes and pipe subscriptions
        // are released. Unsubscribing has no effect if the void never subscribed.
        _editModePropagate();
        _editModeRecomputeDepth();
        destroyMesh();
        unregisterPipeEvents();
        base.OnDestroy();
    }

    public override bool CanBeSaved()
    {
        // A void that is a border void at its own cell is not saved.
        return !BtmGridUtil.IsBorderVoidAt(m_level, GlobalLiID, GlobalCoID, false);
    }

    public override bool CanBeGrouped()
    {
        // Once merged, a void cannot be grouped.
        return !isMerged;
    }

    #region frame
    public override bool useArchive
    {
        // Voids keep no per-frame archive.
        get { return false; }
    }
    #endregion

    #region merge
    private bool isMerged
    {
        get { return mergedMeshBack != null; }
    }

    public void startMerge(BtmLayer _layer)
    {
        registerPipeEvents();
        // Creating the buffers makes isMerged true before the first cell is merged at local 0,0.
        mergedMeshBack = new MergedMesh();
        mergedMeshFront = new MergedMesh();
        mergeCell(_layer, 0, 0);
        name = "Void merged " + _layer.screen.ID;
    }

    public void mergeCell(BtmLayer _layer, int _localX, int _localY)
    {
        int globalX;
        int globalY;
        // Local cell coordinates on the layer's screen become global ones for the mask lookup and
        // the palette.
        BtmGridUtil.LocalCellIDtoGlobalCellID(_layer.screen, _localY, _localX, out globalY, out globalX);
        int neighborsMask = getNeighborsMask(globalX, globalY);

        MergedMesh targetMesh;
        // Only masks 107 and 248 go to the front buffer; everything else, including 255 and
        // unlisted masks, goes to the back.
        switch (neighborsMask)
        {
            // FRONT
            case allNeighborsButBottom:
            case allNeighborsButRight:
                targetMesh = mergedMeshFront;
                break;

            // BACK
            case allNeighborsButLeft:
            case allNeighborsButTop:
            case allNeighbors:
            default:
                targetMesh = mergedMeshBack;
                break;
        }

        // The local cell position offsets that cell's vertices inside the merged mesh.
        Vector2 offset = new Vector2(_localX, _localY);
        palette.computeOffsettedMesh(globalX, globalY, neighborsMask, targetMesh, offset);
    }

    public void mergeCellAndRegister(BtmLayer _layer, int _localX, int _localY)
    {
        mergeCell(_layer, _localX, _localY);
        registerCell(_layer, _localX, _localY);
    }

    public void endMerge()
    {
        apply(mergedMeshBack, ref meshBack, meshFilter);
        // The front filter is shown only when at least one cell went into the front buffer.
        bool hasFrontMesh = mergedMeshFront.hasContent;
        meshFilterFront.gameObject.SetActive(hasFrontMesh);
        if (hasFrontMesh)
        {
            apply(mergedMeshFront, ref meshFront, meshFilterFront);
        }
    }

    private void apply(MergedMesh _mergedMesh, ref Mesh _mesh, MeshFilter _meshFilter)
    {
        // The mesh is created on first use with HideAndDontSave and shared with the filter; later
        // merges reuse it.
        if (!_mesh)
        {
            _mesh = new Mesh();
            _mesh.hideFlags = HideFlags.HideAndDontSave;
            _meshFilter.sharedMesh = _mesh;
        }
        _mergedMesh.apply(_mesh);
        // Buffers are emptied after upload so the next merge starts fresh, while staying non-null
        // for isMerged.
        _mergedMesh.clear();
    }

    private void destroyMesh()
    {
        // Destroys the meshes that apply creates at runtime, along with the void.
        if (meshBack)
            Object.Destroy(meshBack);

        if (meshFront)
            Object.Destroy(meshFront);
    }

    public void registerCell(BtmLayer _layer, int _x, int _y)
    {
        _layer.RegisterVoidActor(this, _x, _y);
    }

    #region pipe handling
    private void registerPipeEvents()
    {
        // Removing the handlers first keeps a repeated startMerge from subscribing them twice.
        unregisterPipeEvents();
        BtmMain.onPreLinkPipe += onPreLinkPipe;
        BtmMain.onPostLinkPipe += onPostLinkPipe;
    }

    private void unregisterPipeEvents()
    {
        BtmMain.onPreLinkPipe -= onPreLinkPipe;
        BtmMain.onPostLinkPipe -= onPostLinkPipe;
    }

    /// <summary>
    /// A merged void drops out of the level and its layer before pipe linking. Afterwards it
    /// re-registers and has the layer recompute its merge. Standalone voids ignore both events.
    /// </summary>
    private void onPreLinkPipe()
    {
        if (!isMerged)
            return;

        BtmLayer layer = getLayer();
        Unregister();
        layer.UnregisterVoidActor(this);
    }

    private void onPostLinkPipe()
    {
        if (!isMerged)
            return;

        Register();

        BtmLayer layer = getLayer();
        layer.computeVoidMerged(this);
    }
    #endregion
    #endregion
}
