/*
 * Base class for grid-placed game actors: it keeps the logical position and scale in its own
 * fields and writes them to the Unity transform later, during a sync. Setters only mark the cached
 * values dirty. _syncTransform then writes them to the transform, records the move delta, works
 * out the grid cell again, and calls the abstract _register/_unregister around any cell change.
 * The sync runs on each level tick, or whenever a synced cell ID is read. Setting Material rents a
 * MaterialBehavior from one static pooled factory; that behavior then receives ticks, element
 * contacts and neighbour contact messages. Static tables translate direction ids into grid
 * offsets, rotations, opposites and masks, and the rest are overridable hooks for editor,
 * handling, input and collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BtmBoxCollider))]
public abstract class ActorBase : MonoBehaviour, IAudioAttenuationSource, IActorHandler, IInputBlocker
{
    #region repulse
    /// <summary>
    /// Direction ids index every per-direction table below. U is the id that DirIdFromDirxDiry
    /// returns for a zero or diagonal offset.
    /// </summary>
    public const int N = 0;
    public const int S = 1;
    public const int W = 2;
    public const int E = 3;
    public const int U = 4; // UP
    /// <summary>
    /// Each mask is 1 shifted left by its direction id, so IsDirContainedInMask(dir, mask) tests
    /// bit dir; e.g. NWMask = 1|4 = 5 holds N (bit 0) and W (bit 2).
    /// </summary>
    public const int NMask = 1;
    public const int SMask = 2;
    public const int WMask = 4;
    public const int EMask = 8;
    public const int UMask = 16;
    public const int NWMask = NMask | WMask;
    public const int NEMask = NMask | EMask;
    public const int SWMask = SMask | WMask;
    public const int SEMask = SMask | EMask;
    /// <summary>
    /// Actor ID for which RequireSave and CanBeDeleted both return false.
    /// </summary>
    private const int PsychobotID = 16;

    /// <summary>
    /// Set once registerTacUpdate has run with a level, so later calls do nothing until
    /// unregisterTacUpdate clears it.
    /// </summary>
    private bool tacRegistered = false;

    /// <summary>
    /// Static, so every actor's MaterialBehavior is created by and released to this one factory.
    /// </summary>
    private static MaterialBehaviorPoolFactory    m_MaterialBehaviorPoolFactory = new MaterialBehaviorPoolFactory();        // material behavior factory

    // because of AnimLinked fence
    protected static Dictionary<int, string> AnimLinkDictionnary = new Dictionary<int, string>()
    {
        { SWMask, "ld"},
        { WMask|EMask, "lr"},
        { NWMask, "lu"},
        { SEMask, "rd"},
        { NEMask, "ru"},
        { SMask|WMask|EMask, "td"},
        { NMask|SMask|WMask, "tl"},
        { NMask |SMask |EMask, "tr"},
        { NMask |WMask |EMask, "tu"},
        {SMask |NMask  , "ud"},
        {NMask |SMask |WMask |EMask , "x"},
        {NMask  , "u"},
        {SMask  , "d"},
        {WMask  , "l"},
        {EMask  , "r"}
    };

    /// <summary>
    /// Grid offset (dx, dy) per direction id, with y up: N (0,1), S (0,-1), W (-1,0), E (1,0); ids
    /// 4 and 5 give (0,0). _propagateContactMessage adds column 1 to the row and column 0 to the
    /// column.
    /// </summary>
    public static int[,] Neighbour = { { 0, 1 }, { 0, -1 }, { -1, 0 }, { 1, 0 }, { 0, 0 }, { 0, 0 } };
    /// <summary>
    /// Read as DirArray[-diry + 1, dirx + 1], so row 0 is the north row; the centre and all four
    /// corners hold 4, sending zero and diagonal offsets to U. E.g. (0,1) gives [0,1] = 0 (N), and
    /// (1,0) gives [1,2] = 3 (E).
    /// </summary>
    public static int[,] DirArray = {
            {4,0,4},
            {2,4,3},
            {4,1,4}
    };
    /// <summary>
    /// Z angle in degrees per direction id: N 0, S 180, W 90, E -90, and 0 for the last two.
    /// </summary>
    public static float[] DirAngleZ = {
            0
            ,180
            ,90
            ,-90
            ,0
            ,0
        };

    /// <summary>
    /// Rotations about Vector3.back per direction id, returned by getRotation; S is a half turn, W
    /// and E quarter turns, and the last two entries are identity.
    /// </summary>
    public static Quaternion[] DirAngleQuat = {
                      Quaternion.identity
                    , Quaternion.AngleAxis(180,Vector3.back)
                    , Quaternion.AngleAxis(-90,Vector3.back)
                    , Quaternion.AngleAxis(90,Vector3.back)
                    , Quaternion.identity
                    , Quaternion.identity

    };

    /// <summary>
    /// Rotations per direction id returned by getRotationBis: N and S tilt a quarter turn about the
    /// x axis, W and E combine a quarter turn about y with a quarter turn about z, and the last two
    /// are identity.
    /// </summary>
    public static Quaternion[] DirAngleQuatBis = {
        Quaternion.AngleAxis(-90,Vector3.right) // N
        , Quaternion.AngleAxis(90,Vector3.right) //S
        , Quaternion.AngleAxis(-90,Vector3.up)*Quaternion.AngleAxis( 90,Vector3.forward)//W
        ,  Quaternion.AngleAxis( 90,Vector3.up)*Quaternion.AngleAxis( 90,Vector3.forward)//E
        , Quaternion.identity//U
        , Quaternion.identity//UP
    };

    /// <summary>
    /// Opposite id per direction: N and S swap, W and E swap, and U maps to itself. There are only
    /// five entries, so id 5 is out of range for these three arrays.
    /// </summary>
    public static int[] m_OppositeNSWE =            { 1, 0, 3, 2, 4 };
    /// <summary>
    /// Paired with m_PerpendicularNSWE2 so that PerpendicularDirIds gives both sides: N or S give E
    /// and W, W or E give N and S, and U gives U twice.
    /// </summary>
    public static int[] m_PerpendicularNSWE1 =      { 3, 3, 0, 0, 4 };
    public static int[] m_PerpendicularNSWE2 =      { 2, 2, 1, 1, 4 };

    #endregion repulse
    #region public methods
    /// <summary>
    /// When true, needTacUpdate returns false, so the actor is not hooked to the level tick, and
    /// IsConsideredAsStatic reports true.
    /// </summary>
    public bool AlwaysStatic = false;

    public int ID
    {
        get { return m_ID; }
        set
        {
            m_ID = value;
        }
    }

    public MaterialBehavior MaterialBehavior
    {
        get { return m_materialBehavior; }
    }

    /// <summary>
    /// Having no level is what marks an actor as held in the inventory.
    /// </summary>
    public bool isInInventory
    {
        get { return m_level == null; }
    }

    /// <summary>
    /// Assigning a level retries the tick subscription, because registerTacUpdate returns early
    /// while m_level is null, for example during OnEnable.
    /// </summary>
    public BtmLevel Level
    {
        get { return m_level; }
        set
        {
            m_level = value;
            registerTacUpdate();
        }
    }

    /// <summary>
    /// Flushes a pending position change first, so the cell matches the latest x/y. If the actor is
    /// registered and its cell has changed, this read also re-registers it.
    /// </summary>
    public int GlobalCellIDx
    {
        get
        {
            _syncTransform();
            return m_globalCellID.x;
        }
    }

    public int GlobalCellIDy
    {
        get
        {
            _syncTransform();
            return m_globalCellID.y;
        }
    }

    /// <summary>
    /// Only a real change calls _onVisibilityChanged, which turns the game object on or off and
    /// sends contact begin or end to neighbours.
    /// </summary>
    public bool Visible
    {
        get { return m_bVisible; }
        set
        {
            if (m_bVisible != value)
            {
                m_bVisible = value;
                _onVisibilityChanged(value);
            }
        }
    }

    public bool CanBeFoundInSearchQuery
    {
        get { return m_bCanBeFoundInSearchQuery; }
        set { m_bCanBeFoundInSearchQuery = value; }
    }

	/// <summary>
	/// Saved only for non-negative IDs that are not the player's ID.
	/// </summary>
	public bool RequireSave
	{
		get { return ID >= 0  && ID != PsychobotID;}
	}

    public bool CanBeDeleted
    {
        get { return ID != PsychobotID; }
    }

    [BtmEditorLiveTweakDataAttribute( "Material")]
    [BtmEditorData( "Material", false)]
    public eMaterial Material
    {
        get { return m_material; }
        // Setting the same value does nothing. A new value rebuilds the material behavior through
        // the pool, remaps the sprite to the new material, and then passes old and new values to
        // subclasses.
        set
        {
            if (value != m_material)
            {
                eMaterial oldVal = m_material;
                m_material = value;
                _buildMaterialBehavior();

                UpdateMaterialVisual();
                _onMaterialChanged(oldVal, m_material);
            }
        }
    }

    [BtmEditorLiveDebugViewData( "debug string")]
    public string DEBUG_STR
    {
        get { return m_DBG_STR; }
        set 
        {
            if (m_DBG_STR != value)
            {
                m_DBG_STR = value;
            }
        }
    }

    [BtmEditorData( "Stick", true, false, typeof(StickFilter))]
    public Bool4 stick
    {
        get { return m_stick; }
        set
        {
            StickN = value.north;
            StickS = value.south;
            StickE = value.east;
            StickW = value.west;
        }
    }

    [BtmEditorData("StickN", false)]
    public bool StickN
    {
        get { return m_stick.north; }
        set { _setStick(N, value); }
    }

    [BtmEditorData("StickS", false)]
	public bool StickS
    {
        get { return m_stick.south; }
        set { _setStick(S, value); }
    }

    [BtmEditorData("StickE", false)]
    public bool StickE
    {
        get { return m_stick.east; }
        set { _setStick(E, value); }
    }

    [BtmEditorData("StickW", false)]
    public bool StickW
    {
        get { return m_stick.west; }
        set { _setStick(W, value); }
    }

    /// <summary>
    /// Clears direction ids 0 to 3 (N, S, W, E); U is not touched.
    /// </summary>
    protected void _removeStick()
    {
        for (int i=0; i<4; ++i)
        {
            _setStick(i, false);
        }
    }

    /// <summary>
    /// Nothing happens unless the subclass allows sticking. The StickBehavior is created lazily on
    /// the first true value, so setting false before any true leaves it null and m_stick as it was.
    /// After each change the behavior copies its full state back into m_stick.
    /// </summary>
    protected void _setStick(int _dir, bool _bValue)
    {
        if (_canStickSplash())
        {
            if (_bValue && m_stickBehavior == null)
            {
                m_stickBehavior = new StickBehavior(this);
            }

            if (m_stickBehavior != null)
            {
                m_stickBehavior.SetStick(_dir, _bValue);
                m_stickBehavior.GetSticks(m_stick);
            }
        }
    }

    /// <summary>
    /// False until some side has been stuck and the stick behavior exists.
    /// </summary>
    public bool IsStickingInDir(int _dir)
    {
        if (m_stickBehavior != null)
        {
            return m_stickBehavior.IsStickingInDir(_dir);    
        }

        return false;
    }

    /// <summary>
    /// Slime ground has its own in/out feedback pair; every other material, mechanic void included,
    /// uses the water pair. When leaving, the offset is negated before the opposite direction
    /// orients the effect. E.g. entering with (1,0): DirIdFromDirxDiry gives E (3), the opposite is
    /// W (2), and DirAngleQuatBis[2] is used. The effect sits 10 units lower on z than the ground
    /// block.
    /// </summary>
    public void PlayRejectInVoidFeedbacks(BtmBlockBase _groundBlock, int _dirx, int _diry, bool _bEntering)
    {
        FeedbackOneshot feedback;
        switch (_groundBlock.Material)
        {
            case eMaterial.VoidMecanic:
                feedback = _bEntering ? FeedbackBank.block.waterGroundIn : FeedbackBank.block.waterGroundOut;
                break;
            case eMaterial.VoidWater:
                feedback = _bEntering ? FeedbackBank.block.waterGroundIn : FeedbackBank.block.waterGroundOut;
                break;
            case eMaterial.VoidSlime:
                feedback = _bEntering ? FeedbackBank.block.slimeGroundIn : FeedbackBank.block.slimeGroundOut;
                break;

            default:
                feedback = _bEntering ? FeedbackBank.block.waterGroundIn : FeedbackBank.block.waterGroundOut;
                break;
        }
        int mirdx = (_bEntering ? 1 : -1) * _dirx;
        int mirdy = (_bEntering ? 1 : -1) * _diry;
        
        Manager.feedback.play(feedback, getScreen(), _groundBlock.position + new Vector3(0, 0, -10), 
        getRotationBis(ActorBase.OppositeDirId(DirIdFromDirxDiry(mirdx, mirdy))), this);
    }

    /// <summary>
    /// Sticks the side facing the point along its dominant axis. E.g. from (0,0) towards (2,-1):
    /// |2| &gt; |-1|, so deltax = 1 and the side is E. A tie, including both offsets zero, takes
    /// the y branch, and dy = 0 then gives deltay = -1, which is S.
    /// </summary>
    public void StickSplashFrom(float _x, float _y, bool _bValue= true)
    {
        float dx = _x - x;
        float dy = _y - y;
        
        int deltax = 0;
        int deltay = 0;

        // Assume contact could only be following x axis, or y axis (never diagonal)
        if (Mathf.Abs(dx) > Mathf.Abs(dy))
        {
            deltax = dx > 0 ? 1 : -1;
        }
        else
        {
            deltay = dy > 0 ? 1 : -1;
        }

        _setStick(DirIdFromDirxDiry(deltax, deltay), _bValue);
    }
    #endregion public methods

    #region state
    public virtual bool CanBeEditorPick()
    {
        return true;
    }

    public virtual ActorBase EditorPickAlternative()
    {
        return null;
    }

    public virtual bool CanBeEditorDestroyed()
    {
        return true;
    }

    public virtual void HandleEditorDestroyDiscard()
    {

    }

    /// <summary>
    /// True only if the subclass override and the level's material palette both allow it; reads
    /// m_level, so the actor needs a level.
    /// </summary>
    public bool CanBeDestroyedByTNT
    {
        get
        {
            return CanBeDestroyedByTNTOverride() && m_level.ActorPalette.m_materialPalette.CanBeDestroyedByTNT(Material);
        }
    }

    protected virtual bool CanBeDestroyedByTNTOverride()
    {
        return true;
    }

    protected virtual bool ConsideredAsStaticOverride()
    {
        return false;
    }

    public virtual bool AllowContactSplashWith(ActorBase _actor)
    {
        return true;
    }

    public virtual bool IsInCanonState()
    {
        return false;
    }

    public virtual void OnVisualBaseColorChanged(Color _color)
    { }

    /// <summary>
    /// By default the vector points from the other actor towards this one.
    /// </summary>
    public virtual Vector3 ContactSplashDir(ActorBase _actor)
    {
        return position - _actor.position;
    }

    protected enum ContactMessage
    {
        Begin,
        End,
        Custom,
    }
    #endregion state

    #region physics
    public Transform transform
    {
        get { return m_transform; }
    }

    [BtmEditorLiveDebugViewData( "Registered")]
    public bool Registered
    {
        get { return m_bRegistered; }
    }

    /// <summary>
    /// Delegates to the box collider; subclasses may ray cast against another shape.
    /// </summary>
    public virtual void RayCastCollider(float _fromx, float _fromy, int _dirx, int _diry, out float _x, out float _y)
    {
        m_collider.RayCast(_fromx, _fromy, _dirx, _diry, out _x, out _y);
    }

    public BtmBoxCollider m_collider;
    #endregion physics

    #region properties
    private ActorBase m_prefab = null;

    public ActorBase Prefab
    {
        get { return m_prefab; }
        set { m_prefab = value; }
    }

    /// <summary>
    /// Based on the displacement recorded at the last transform sync, not on a stored velocity.
    /// </summary>
    public virtual bool IsMoving()
    {
        return MoveDx != 0 || MoveDy != 0;
    }

    public float MoveDx
    {
        get { return m_moveDx; }
    }

    public float MoveDy
    {
        get { return m_moveDy; }
    }

    /// <summary>
    /// The shake offset moves only VisualBase's local position; the logical position and grid cell
    /// stay put. Without a VisualBase it reads 0 and ignores writes.
    /// </summary>
    public float ShakeX
    {
        get { return VisualBase != null ? m_shakePosition.x : 0.0F; }
        set 
        {
            if (VisualBase != null && m_shakePosition.x != value)
            {
                m_shakePosition.x = value;
                VisualBase.localPosition = m_shakePosition;
            }
        }
    }

    public float ShakeY
    {
		get { return VisualBase != null ? m_shakePosition.y : 0.0F; }
        set
        {
            if (VisualBase != null && m_shakePosition.y != value)
            {
                m_shakePosition.y = value;
                VisualBase.localPosition = m_shakePosition;
            }
        }
    }

    /// <summary>
    /// The position setters only store the value and set m_bDirtyTr; the transform, move delta and
    /// cell follow at the next _syncTransform.
    /// </summary>
    public Vector3 position
    {
        get { return m_position; }
        set
        {
            m_position = value;
            m_bDirtyTr = true;
        }
    }

    public float x
    {
        get { return m_position.x; }
        set
        {
            m_position.x = value;
            m_bDirtyTr = true;
        }
    }

    public float y
    {
        get { return m_position.y; }
        set
        {
            m_position.y = value;
            m_bDirtyTr = true;
        }
    }

    public float z
    {
        get { return m_position.z; }
        set
        {
            m_position.z = value;
            m_bDirtyTr = true;
        }
    }

    /// <summary>
    /// Scale is cached the same way and written to the transform at the next sync.
    /// </summary>
    public float sx
    {
        get { return m_scale.x; }
        set
        {
            m_scale.x = value;
            m_bDirtySc = true;
        }
    }

    public float sy
    {
        get { return m_scale.y; }
        set
        {
            m_scale.y = value;
            m_bDirtySc = true;
        }
    }

    /// <summary>
    /// Unlike GlobalCellIDx/y, these return the cached cell without syncing, so they can lag behind
    /// a pending position change.
    /// </summary>
    public int GlobalLiID
    {
        get { return m_globalCellID.y; }
    }

    public int GlobalCoID
    {
        get { return m_globalCellID.x; }
    }

    public BtmCellID GlobalCellID
    {
        get { return m_globalCellID; }
    }

    public BtmLayer.eBtmLayerType LayerID
    {
        get { return m_layer; }
        set { m_layer = value; }
    }
    #endregion properties

    #region utilities
    public static MaterialBehaviorPoolFactory MaterialBehaviorPoolFactory
    {
        get { return m_MaterialBehaviorPoolFactory; }
    }

    /// <summary>
    /// The enum is cast straight to an index, so eDirection values are read as direction ids.
    /// </summary>
    public static Quaternion getRotation(eDirection _direction)
    {
        return DirAngleQuat[(int)_direction];
    }

    public static Quaternion getRotation(int _dirID)
    {
        return DirAngleQuat[_dirID];
    }

    public static Quaternion getRotationBis(eDirection _direction)
    {
        return DirAngleQuatBis[(int)_direction];;
    }

    public static Quaternion getRotationBis(int _dirID)
    {
        return DirAngleQuatBis[_dirID];
    }

    /// <summary>
    /// Accepts ids 0 to 4 only.
    /// </summary>
    public static int OppositeDirId(int _dirId)
    {
        return m_OppositeNSWE[_dirId];
    }

    /// <summary>
    /// E.g. N (0) gives _dir1 = E (3) and _dir2 = W (2).
    /// </summary>
    public static void PerpendicularDirIds(int _dirId, out int _dir1, out int _dir2)
    {
        _dir1 = m_PerpendicularNSWE1[_dirId];
        _dir2 = m_PerpendicularNSWE2[_dirId];
    }

    /// <summary>
    /// Offsets are clamped to -1..1 and y is negated, because DirArray row 0 is north. E.g. (-3,0)
    /// clamps to (-1,0) and gives DirArray[1,0] = 2 (W), while (1,1) gives DirArray[0,2] = 4 (U).
    /// </summary>
    public static int DirIdFromDirxDiry(int _dirx, int _diry)
    {
        // maybe build an array! w8 - we do!
        _dirx = Mathf.Clamp(_dirx, -1, 1);
        _diry = Mathf.Clamp(_diry, -1, 1) * -1; // this is the reverted direction 

        return DirArray[_diry + 1, _dirx + 1];
    }

    // Current direction with evaluation of unknown moveDir
    public static int DirIdFromDirxDiry(int _dirx, int _diry, float _moveDx, float _moveDy)
    {
        // A U result, from a zero or diagonal offset, is turned into one axis by the move. With
        // moveDx nonzero the sign of _diry picks N or S; otherwise, with moveDy nonzero, the sign
        // of _dirx picks E or W. E.g. (1,1) gives N while moving sideways, and gives E while
        // moving vertically; with no move it stays U.
        int r = ActorBase.DirIdFromDirxDiry(_dirx, _diry);
        if (r == ActorBase.U)
        {
            if (_moveDx != 0)
            {
                if (_diry > 0)
                    r = ActorBase.N;
                else if (_diry < 0)
                    r = ActorBase.S;
            }
            else if (_moveDy != 0)
            {
                if (_dirx > 0)
                    r = ActorBase.E;
                else if (_dirx < 0)
                    r = ActorBase.W;
            }
        }
        return r;
    }

    /// <summary>
    /// Reverse of DirIdFromDirxDiry for ids 0 to 3; ids 4 and 5 give (0,0).
    /// </summary>
    public static void DxDyFromDirId(int _dirId, out int dx, out int dy)
    {
        dx = ActorBase.Neighbour[_dirId, 0];
        dy = ActorBase.Neighbour[_dirId, 1];
    }

    /// <summary>
    /// Keeps only the sign of each component, with zero staying zero; e.g. (0.3, -2) gives (1, -1).
    /// </summary>
    public static void DxDyFromMove(float _moveDx, float _moveDy, out int dx, out int dy)
    {
        // old way to evaluate dir, which only work if moveDir != 0
        dx = 0;
        if (_moveDx != 0.0f)
            dx = (_moveDx) > 0 ? 1 : -1;

        dy = 0;
        if (_moveDy != 0.0f)
            dy = (_moveDy) > 0 ? 1 : -1;
    }

    /// <summary>
    /// Diagonal moves give U; e.g. (0.3, -2) becomes (1, -1), which maps to 4. Only single-axis
    /// moves give N, S, W or E.
    /// </summary>
    public static int DirIdFromMove(float _moveDx, float _moveDy)
    {
        int dx, dy;
        ActorBase.DxDyFromMove(_moveDx, _moveDy, out dx, out dy);
        return DirIdFromDirxDiry(dx, dy);
    }

    /// <summary>
    /// Uses the opposite table, so U counts as opposite to itself.
    /// </summary>
    public static bool IsOppositeDirs(int _dir1, int _dir2)
    {
        return m_OppositeNSWE[_dir1] == _dir2;
    }

    public static bool IsOppositeDirs(eDirection _dir1, eDirection _dir2)
    {
        return IsOppositeDirs((int)_dir1, (int)_dir2);
    }

    /// <summary>
    /// The shift binds tighter than &amp;, so this tests bit _dir. E.g. E (3) against SEMask (10):
    /// 8 &amp; 10 = 8, which is true.
    /// </summary>
    public static bool IsDirContainedInMask(int _dir, int _mask)
    {
        return (1 << _dir & _mask) > 0;
    }

    /// <summary>
    /// Squared planar distance with no square root; compare it against squared thresholds.
    /// </summary>
    public static float SqrDist(ActorBase a1, ActorBase a2)
    {
        float dx = a1.x - a2.x;
        float dy = a1.y - a2.y;
        dx *= dx;
        dy *= dy;
        return dx + dy;
    }
    #endregion utilities

    #region unity
    /// <summary>
    /// The transform's local position and scale become the logical state that later syncs write
    /// back.
    /// </summary>
    public virtual void Awake()
    {
        m_transform = base.transform;
        m_position = m_transform.localPosition;
        m_position.z = 0.0F; // we do not and should not use z for position as everything is fake 3d
        m_scale = m_transform.localScale;
    }

    /// <summary>
    /// The material behavior is built here, and again whenever Material changes.
    /// </summary>
    public virtual void Start()
    {
        _buildMaterialBehavior();
    }

    /// <summary>
    /// Does nothing while there is no level; the Level setter tries again.
    /// </summary>
    protected virtual void OnEnable()
    {
        registerTacUpdate();
    }

    /// <summary>
    /// Removing before adding keeps a handler from being subscribed twice on the static events. The
    /// flag is set even when neither event was needed, so a later change in needTacUpdate takes
    /// effect only after unregisterTacUpdate.
    /// </summary>
    protected void registerTacUpdate()
    {
        if (tacRegistered || m_level == null)
            return;

        if (needTacUpdate())
        {
            BtmLevel.tacUpdate -= TacUpdate;
            BtmLevel.tacUpdate += TacUpdate;
        }

        if (needTacLateUpdate())
        {
            BtmLevel.tacLateUpdate -= TacLateUpdate;
            BtmLevel.tacLateUpdate += TacLateUpdate;
        }

        tacRegistered = true;
    }

    /// <summary>
    /// Removes both handlers whatever was added; removing a handler that is not subscribed leaves a
    /// C# event unchanged.
    /// </summary>
    protected void unregisterTacUpdate()
    {
        if (!tacRegistered)
            return;

        BtmLevel.tacUpdate -= TacUpdate;
        BtmLevel.tacLateUpdate -= TacLateUpdate;

        tacRegistered = false;
    }

    /// <summary>
    /// Returns early while the game object itself is still active, i.e. when only this component is
    /// disabled or a parent went inactive; in those cases the handlers stay subscribed.
    /// </summary>
    private void OnDisable()
    {
        if (gameObject.activeSelf)
            return;

        unregisterTacUpdate();
    }

    protected virtual bool needTacUpdate()
    {
        return !AlwaysStatic;
    }

    protected virtual bool needTacLateUpdate()
    {
        return false;
    }
    #endregion unity

    #region IActorHandler implementation
    /// <summary>
    /// Explicit interface members forward to protected virtual hooks, which subclasses override.
    /// </summary>
    void IActorHandler.OnHandlingBegin()
    {
        _OnHandlingBegin();
    }

    void IActorHandler.OnHandlingEnd(int _dirx, int _diry)
    {
        _OnHandlingEnd(_dirx, _diry);
    }

    void IActorHandler.OnForceCanonAttracted()
    {
        _OnForceCanonAttracted();
    }

    void IActorHandler.OnHandlingHide()
    {
        _OnHandlingHide();
    }

    void IActorHandler.OnHandlingShow()
    {
        _OnHandlingShow();
    }

    void IActorHandler.OnHandlingMove(float _x, float _y)
    {
        _OnHandlingMove(_x, _y);
    }

    void IActorHandler.OnHandlingDepth(float _z)
    {
        _OnHandlingDepth(_z);
    }

    void IActorHandler.OnHandlingRotate(float _rz)
    {
    }

    void IActorHandler.OnHandlingImpulse(eDirection _direction, float _speed)
    {
        _OnHandlingImpulse(_direction, _speed);
    }
    #endregion IActorHandler implementation

    #region IAudioAttenuationSource implementation
    public virtual bool IsAttenuationSourceDirty()
    {
        return false;
    }

    /// <summary>
    /// Returns float.MaxValue with no level or when the actor is off the current screen. Otherwise
    /// it returns the planar distance from the actor's logical position to the main player's
    /// visual.
    /// </summary>
    public virtual float EvalutateDistance(AudioNode _node)
    {
        if (m_level == null || !m_level.CurrentScreen.Contains(x,y))
            return float.MaxValue;

        Psychobot player = m_level.Main.MainPlayer;
        Vector3 playerpos = player.VisualBase.position;
        float xdist = x - playerpos.x;
        float ydist = y - playerpos.y;
        return Mathf.Sqrt(xdist * xdist + ydist * ydist);
    }

    public IActorHandler GetIActorHandler()
    {
        return this;
    }
    #endregion IAudioAttenuationSource implementation

    #region node impl
    public virtual BtmBeamBoxCollider GetBeamCollider()
    {
        return null;
    }

    public virtual BtmBlockGroup GetGroup()
    {
        return null;
    }
    #endregion node impl

    #region contact impl

    // ReactionForce
    public virtual void BreakMoveReaction(ActorBase _actorColliding, int _repulseDirx, int _repulseDiry)
    {
    }
    #endregion contact impl

    #region editor
    public virtual bool IsEditorOrientable()
    {
        return false;
    }

    /// <summary>
    /// Only actors larger than one cell on the physics layer are checked. Their collider box around
    /// the snapped cell centre, shrunk to 0.49 of the size on each side so an edge on a cell
    /// boundary stays out of the next cell, becomes a cell range. If any cell in that range is
    /// border void, placement is refused. E.g. size 2x1 gives half-extents 0.98 by 0.49.
    /// </summary>
    public virtual bool IsEditorInstantiatableAt(BtmLevel _level, BtmLayer.eBtmLayerType _layerID, int _li, int _co)
    {
        if (_layerID == BtmLayer.eBtmLayerType.BLT_Physics && (m_collider.Size.x > 1.0f || m_collider.Size.y > 1.0f))
        {
            float xcenter, ycenter;
            BtmGridUtil.SnapToGrid(_li, _co, out xcenter, out ycenter);
            Vector2 ourcenter = new Vector2(xcenter, ycenter);
            Vector2 worldMin = ourcenter - m_collider.Size * 0.49f + m_collider.Center;
            Vector2 worldMax = ourcenter + m_collider.Size * 0.49f + m_collider.Center;
            BtmCellID cellId_min;
            BtmGridUtil.GetCellID(worldMin.x, worldMin.y, out cellId_min);
            BtmCellID cellId_max;
            BtmGridUtil.GetCellID(worldMax.x, worldMax.y, out cellId_max);
            for (int curli = cellId_min.y; curli <= cellId_max.y; ++curli)
            {
                for (int curco = cellId_min.x; curco <= cellId_max.x; ++curco)
                {
                    if (BtmGridUtil.IsBorderVoidAt(_level, curli, curco, false))
                        return false;
                }
            }
        }
        return true;
    }

    public virtual bool IsEditorDependencyDestroyableAt(ActorBase _actorBeingDestroyed)
    {
        return false;
    }

    // called right after being created as a dummy, before eventual cloning
    public virtual void OnDummyActorCreated()
    {
    }

    public virtual void EditorUpdate()
    {

    }

    public virtual void OnEditorInventoryUpdate()
    {

    }

    public virtual void OnEditorOrientate(int _dirx, int _diry)
    {

    }

    public virtual void OnEditorOrientateFreeMove(int _dirx, int _diry)
    {

    }

    public virtual void OnEditiorInstanciated()
    {

    }

    public virtual void OnEditorTweakSave()
    {

    }

    public virtual void OnEditiorDestroyed()
    {

    }

    public virtual void OnEditorCleanInventoryParams()
    {

    }

    public virtual void OnEditorInstanciateDir(BtmEditorCursor _cursor)
    {
    }

    /// <summary>
    /// By default copying is allowed only from the actor's own cached cell.
    /// </summary>
    public virtual bool CanDoEditorCopyFrom(int _li, int _co)
    {
        return (_li == GlobalLiID && _co == GlobalCoID);
    }
    #endregion editor

    #region various
    public virtual void OnStopBlock(BtmBlockBase _block, int _dirx, int _diry)
    {

    }

    public virtual void OnMoveContinue(ActorBase _actor, int _dirx, int _diry)
    {

    }

    public virtual void HandleMoveContinue(ActorBase _actor, int _dirx, int _diry)
    {

    }

    /// <summary>
    /// With no material behavior the projectile is retained by default.
    /// </summary>
    public virtual bool RetainCanonProjectile()
    {
        return m_materialBehavior == null ? true : m_materialBehavior.RetainCanonProjectile();
    }

    public virtual bool DestroyCanonProjectile()
    {
        return false;
    }

    public virtual bool CanBeSaved()
    {
        return true;
    }

    /// <summary>
    /// The position is ignored by default.
    /// </summary>
    public virtual bool CanBeSavedAt(int liLocal, int coLocal)
    {
        return CanBeSaved();
    }

    /// <summary>
    /// Public route to the protected _canStickSplash, used by StickFilter.
    /// </summary>
    public bool CanStickSplashFilter()
    {
        return _canStickSplash();
    }
    #endregion various

    #region override
    protected virtual bool _canStickSplash()
    {
        return false;
    }

    protected virtual bool _canBeElectric()
    {
        return false;
    }

    protected virtual void _OnHandlingBegin()
    {
    }

    protected virtual void _OnHandlingEnd(int _dirx, int _diry)
    {
    }

    protected virtual void _OnForceCanonAttracted()
    {

    }

    /// <summary>
    /// Hide and show go through Visible, so the game object toggles and neighbour contact messages
    /// fire.
    /// </summary>
    protected virtual void _OnHandlingHide()
    {
        Visible = false;
    }

    protected virtual void _OnHandlingShow()
    {
        Visible = true;
    }

    /// <summary>
    /// Only marks the position dirty; transform and cell follow at the next sync.
    /// </summary>
    protected virtual void _OnHandlingMove(float _x, float _y)
    {
        x = _x;
        y = _y;
    }

    protected virtual void _OnHandlingDepth(float _z)
    {
        z = _z;
    }

    protected virtual void _OnHandlingRotate(float _rz)
    {
    }

    protected virtual void _OnHandlingImpulse(eDirection _direction, float _speed)
    {
    }
    #endregion override

    #region IInputBlocker
    public virtual bool CanInputInterract()
    {
        return false;
    }

    public virtual bool NeedInputFocus()
    {
        return false;
    }

    public virtual void OnInputFocusBegin()
    {
    }

    public virtual void OnInputFocusEnd()
    {
    }

    public virtual void OnInputFocusUpdate()
    {
    }
    #endregion

    #region GameManager
    public virtual void InventoryUpdate()
    {
    }
    #endregion

    #region BtmLevel lifetime management

    /// <summary>
    /// Reparents through the cached transform.
    /// </summary>
    public virtual void SetRoot(Transform _parent)
    {
        m_transform.parent = _parent;
    }

    protected virtual void _onMaterialChanged(eMaterial _oldMaterial, eMaterial _newMaterial)
    {
    }

    /// <summary>
    /// Appearing sends Begin with no direction to the four neighbours in the actor's layer, and
    /// disappearing sends End. Both read the synced cell.
    /// </summary>
    protected virtual void _onVisibilityChanged(bool _newVisibility)
    {
        gameObject.SetActive(_newVisibility);
        if (_newVisibility)
        {
            PropagateContactBeginMessage(0, 0);
        }
        else
        {
            PropagateContactEndMessage(0, 0);
        }
    }

    #endregion BtmLevel lifetime management

    #region actor handle lifetime
    public virtual void Init()
    {
    }

    // loading and saving Ecomponent
    public virtual void OnParamLoaded()
    {
    }

    /// <summary>
    /// Element contacts are ignored unless a material behavior exists and the actor is in a level;
    /// the three methods below apply the same rule.
    /// </summary>
    public virtual void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
    {
        if (m_materialBehavior != null && Level != null)
        {
            m_materialBehavior.OnElementContact(_sourceOrNil, _element, _dirx, _diry);
        }
    }

    public virtual void OnElementContactContinue(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
    {
        if (m_materialBehavior != null && Level != null)
        {
            m_materialBehavior.OnElementContactContinue(_sourceOrNil, _element, _dirx, _diry);
        }
    }

    public virtual void OnElementContactEnd(ActorBase _sourceOrNil, eElement _element)
    {
        if (m_materialBehavior != null && Level != null)
        {
            m_materialBehavior.OnElementContactEnd(_sourceOrNil, _element);
        }
    }

    public virtual void OnElementContactReaction(ActorBase _sourceOrNil, eElement _element)
    {
        if (m_materialBehavior != null && Level != null)
        {
            m_materialBehavior.OnContactReaction(_sourceOrNil, _element);
        }
    }

    public virtual void OnContactGridAlignEnd(ActorBase _actorContact, int _dirx, int _diry)
    {

    }

    public virtual void OnContactGridAlign(ActorBase _actorContact, int _dirx, int _diry)
    {

    }

    public virtual void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {

    }

    public virtual void OnCustomContact(ActorBase _actorContact, int _dirx, int _diry)
    {
    }

    public virtual void OnContactEnd(ActorBase _actorContactEnd)
    {

    }

    public virtual bool SlideDestroy(ActorBase _from)
    {
        return false;
    }

    public virtual void Reject(float _startx, float _starty, int _dirx, int _diry, bool _bCanonReject)
    {
        // not implemented
    }

    public virtual void Collect()
    {
        // not implemented
    }

    public virtual void Uncollect(bool _restorePos = false, float _x = -1, float _y = -1)
    {
        // not implemented
    }

    public virtual bool IsAttracted()
    {
        return false;
    }

    public virtual bool IsAttracting()
    {
        return false;
    }

    public virtual bool ShakeAttrack(ActorBase _attractor)
    {
        // not implemented
        return false;
    }

    public virtual bool DirectAttrack(ActorBase _attractor)
    {
        // not implemented
        return false;
    }

    public virtual void CancelShakeAttrack()
    {
        // not implemented
    }

    /// <summary>
    /// By default the player can collect through Fence material only.
    /// </summary>
    public virtual bool IsPlayerCanCollectThrough()
    {
        if (Material == eMaterial.Fence)
        {
            return true;
        }
        return false;
    }

    public virtual bool IsPlayerCanPassThrough()
    {
        return true;
    }

    public virtual bool IsActorCanEnter(ActorBase _actor, int _dirMove)
    {
        return false;
    }

    public virtual bool HandleEnter(ActorBase _actor)
    {
        return false;
    }

    public virtual eDirection EnterDirection()
    {
        return eDirection.Unknown;
    }

    public virtual bool IsPlayerCollectable()
    {
        return false;
    }

    /// <summary>
    /// Contact begin to the four grid neighbours in the actor's own layer, starting from its
    /// freshly synced cell.
    /// </summary>
    public void PropagateContactBeginMessage(int _dirx, int _diry)
    {
        _propagateContactMessage(ContactMessage.Begin, m_layer, GlobalCellIDy, GlobalCellIDx, _dirx, _diry);
    }

    public void PropagateContactBeginMessage(BtmLayer.eBtmLayerType _layer)
    {
        _propagateContactMessage(ContactMessage.Begin, _layer, GlobalCellIDy, GlobalCellIDx, 0, 0);
    }

    public void PropagateCustomMessage(BtmLayer.eBtmLayerType _layer)
    {
        _propagateContactMessage(ContactMessage.Custom, _layer, GlobalCellIDy, GlobalCellIDx, 0, 0);
    }

    public void PropagateCustomMessage(BtmLayer.eBtmLayerType _layer, int _fromLi, int _fromCo)
    {
        _propagateContactMessage(ContactMessage.Custom, _layer, _fromLi, _fromCo, 0, 0);
    }

    /// <summary>
    /// The offset moves the origin cell; e.g. (1,0) notifies the neighbours of the cell to the
    /// right.
    /// </summary>
    public void PropagateContactEndMessage(int _offsetx = 0, int _offsety = 0)
    {
        _propagateContactMessage(ContactMessage.End, m_layer, GlobalCellIDy + _offsety, GlobalCellIDx + _offsetx, 0, 0);
    }

    public void PropagateContactEndMessage(BtmLayer.eBtmLayerType _layer)
    {
        _propagateContactMessage(ContactMessage.End, _layer, GlobalCellIDy, GlobalCellIDx, 0, 0);
    }

    /// <summary>
    /// Does nothing without a level. For direction ids 0 to 3 it looks up the actor in the
    /// neighbouring cell, skipping empty cells and itself. End calls OnContactEnd, Begin calls
    /// OnContact with the given direction, and Custom calls OnCustomContact. For Begin and End this
    /// actor's material behavior also handles the neighbour, with true meaning end; Custom skips
    /// it.
    /// </summary>
    protected void _propagateContactMessage(ContactMessage _contactType, BtmLayer.eBtmLayerType _layer, int _fromLi, int _fromCo, int _dirx, int _diry)
    {
        if (m_level != null)
        {
            for (int i = 0; i < 4; ++i)
            {
                ActorBase neighbour = m_level.GetActorAt(_layer, _fromLi + Neighbour[i, 1], _fromCo + Neighbour[i, 0], null);

                if (neighbour != null && neighbour != this)
                {
                    if (_contactType == ContactMessage.End)
                    {
                        neighbour.OnContactEnd(this);
                        if (m_materialBehavior != null)
                        {
                            m_materialBehavior.PropagateContactMessage(neighbour, true);
                        }
                    }
                    else if (_contactType == ContactMessage.Begin)
                    {
                        neighbour.OnContact(this, _dirx, _diry);
                        if (m_materialBehavior != null)
                        {
                            m_materialBehavior.PropagateContactMessage(neighbour, false);
                        }
                    }
                    else if (_contactType == ContactMessage.Custom)
                    {
                        neighbour.OnCustomContact(this, _dirx, _diry);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Alive mirrors activeSelf; a write acts only on change and goes through GppUndestroy or
    /// GppDestroy.
    /// </summary>
    public bool isAlive
    {
        get { return gameObject.activeSelf; }
        set
        {
            if (value != gameObject.activeSelf)
            {
                if (value)
                {
                    GppUndestroy();
                }
                else
                {
                    GppDestroy();
                }
            }
        }
    }

    /// <summary>
    /// Queues the actor with the level for deferred destruction; needs a level.
    /// </summary>
    public void GppDestroyEndFrame()
    {
        m_level.GppDefferedDestroyAdd(this);
    }

    /// <summary>
    /// Leaves the grid first, then runs the hook, whose Visible = false sends contact end while the
    /// object is still active, then deactivates. m_bVisible is forced false afterwards so that a
    /// later Visible = true counts as a change.
    /// </summary>
    public void GppDestroy()
    {
        Unregister();

        OnGppDestroy();
        gameObject.SetActive(false);
        m_bVisible = false;
    }

    /// <summary>
    /// Reverse order: the visible flag and activation are set directly, without
    /// _onVisibilityChanged, then the hook runs and the actor re-registers in the grid.
    /// </summary>
    public void GppUndestroy()
    {
        m_bVisible = true;
        gameObject.SetActive(true);
        OnGppUndestroy();
        Register();
    }

    protected virtual void OnGppDestroy()
    {
        Visible = false;
        if (m_materialBehavior != null)
        {
            m_materialBehavior.OnGppDestroy();
        }
    }

    protected virtual void OnGppUndestroy()
    {
    }

    /// <summary>
    /// Also drops the level's editor update registration before destroying.
    /// </summary>
    public void DestroyEditor()
    {
        if (m_level != null)
        {
            m_level.UnregisterEditorUpdate(this);
        }

        DestroyImmediate();
    }

    public void DestroyInventory()
    {
        DestroyImmediate();
    }

    /// <summary>
    /// Leaves the grid, drops the tick handlers and releases the material behavior before Unity's
    /// Destroy, which removes the object after the current frame's update.
    /// </summary>
    public virtual void DestroyImmediate()
    {
        Unregister();
        unregisterTacUpdate();
        if (m_materialBehavior != null)
        {
            m_materialBehavior.DestroyImmediate();
        }
        Destroy(gameObject);
    }

    protected virtual void OnDestroy()
    {

    }

    /// <summary>
    /// The current level palette receives the sprite id by ref and, when it has a mapping for the
    /// material, the result is applied. A Null material, missing visual, missing sprite or missing
    /// palette leaves the sprite as it is.
    /// </summary>
    public void UpdateMaterialVisual()
    {
        if (m_material != eMaterial.Null && VisualBase != null)
        {
            tk2dSprite spt = VisualBase.GetComponent<tk2dSprite>();
            if (spt != null)
            {
                BtmBlockPalette pal = BtmFactory.GetCurrentLevelPalette();
                if (pal != null)
                {
                    int sprId = spt.spriteId;
                    if (pal.GetMaterialSpriteId(m_material, ref sprId))
                    {
                        spt.spriteId = sprId;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True for the three void ground materials: slime, water and mechanic.
    /// </summary>
    public bool IsConsideredAsVoidGround()
    {
        return Material == eMaterial.VoidSlime
            || Material == eMaterial.VoidWater 
            || Material == eMaterial.VoidMecanic;
    }

    /// <summary>
    /// A Null material, AlwaysStatic or a subclass override each make the actor static.
    /// </summary>
    public bool IsConsideredAsStatic()
    {
        return Material == eMaterial.Null || AlwaysStatic || ConsideredAsStaticOverride();
    }

    /// <summary>
    /// Disallowing also drops a current registration; allowing does not register by itself.
    /// </summary>
    public void AllowRegister(bool _bAllow)
    {
        m_bAllowRegister = _bAllow;
        if (!_bAllow && m_bRegistered)
        {
            _unregister();
        }
    }

    public bool IsAllowRegister()
    {
        return m_bAllowRegister;
    }

    #region SPT - visual

    #endregion SPT
    public void Register()
    {
        _register();
    }

    public void AttachToLevelRoot()
    {
        if (m_level != null)
        {
            m_level.AttachActorToRoot(this);
        }
    }

    public void Unregister()
    {
        _unregister();
    }

    /// <summary>
    /// Called after every dirty position sync and after ShiftScreen, so subclasses can refresh
    /// depth from the new position.
    /// </summary>
    abstract protected void _recomputeDepthPositionning();

    /// <summary>
    /// _syncTransform calls _unregister and then _register around a cell change, with
    /// m_globalCellID already holding the new cell.
    /// </summary>
    abstract protected void _register();

    abstract protected void _unregister();

    /// <summary>
    /// Per tick: flushes pending position and scale, then ticks the material behavior.
    /// </summary>
    protected virtual void TacUpdate()
    {
        _syncTransform();

		if (m_materialBehavior != null) 
		{
			m_materialBehavior.Update();
		}
    }

    protected virtual void TacLateUpdate()
    {}
    #endregion actor handle lifecycle

    #region Sync Transform to closest Grid
    /// <summary>
    /// When the position is dirty, the move delta is the new logical position minus the transform's
    /// old position; e.g. x from 2.0 to 2.25 gives MoveDx 0.25. A registered actor whose cell
    /// changes is unregistered, gets its new cell and is registered again, so it is never listed
    /// under a stale cell. An unregistered actor just takes the new cell. With _bHandleRegistering
    /// false the cell is left alone. Scale is flushed on its own.
    /// </summary>
    protected void _syncTransform(bool _bHandleRegistering = true)
    {
        if (m_bDirtyTr)
        {
            m_bDirtyTr = false;
            m_moveDx = m_position.x - m_transform.localPosition.x;
            m_moveDy = m_position.y - m_transform.localPosition.y;
            m_transform.localPosition = m_position;

            if (_bHandleRegistering)
            {
                if (m_bRegistered)
                {
                    BtmCellID newCellID;
                    BtmGridUtil.GetCellID(m_position.x, m_position.y, out newCellID);
                    if (m_globalCellID != newCellID)
                    {
                        _unregister();
                        m_globalCellID = newCellID;
                        _register();
                    }
                }
                else
                {
                    BtmGridUtil.GetCellID(m_position.x, m_position.y, out m_globalCellID);
                }
            }
            _recomputeDepthPositionning();
        }

        if (m_bDirtySc)
        {
            m_transform.localScale = m_scale;
            m_bDirtySc = false;
        }
    }

    /// <summary>
    /// Writes the transform and depth but leaves the cell and registration unchanged.
    /// </summary>
    public void ForceSyncTransformWithoutRegisterSync()
    {
        _syncTransform(false);
    }

    /// <summary>
    /// Forcing dirty recomputes the move delta; if the transform already matches the position,
    /// MoveDx and MoveDy become 0.
    /// </summary>
    public void ForceSyncTransform(bool _bForceDirty = false)
    {
        if (_bForceDirty)
        {
            m_bDirtyTr = true;
        }
        _syncTransform(true);
    }

    /// <summary>
    /// Copies x and y back from the transform, then syncs; because the two now match, the move
    /// delta on both axes becomes 0. z is not copied.
    /// </summary>
    public void ForceReverseSyncTransform()
    {
        x = m_transform.localPosition.x;
        y = m_transform.localPosition.y;

        ForceSyncTransform();
    }

    /// <summary>
    /// Syncs even with no pending change, then registers.
    /// </summary>
    public void ForceSyncRegister()
    {
        m_bDirtyTr = true; // React any change
        _syncTransform();
        Register();
    }

    #endregion Sync Transform to snapped 

    #region shiftScreen

    /// <summary>
    /// Moves the position and transform directly, bypassing the dirty flags: MoveDx and MoveDy are
    /// not updated, and the cell is recomputed without unregistering or registering.
    /// </summary>
    public void ShiftScreen(float _dx, float _dy)
    {
        m_position.x += _dx;
        m_position.y += _dy;

        m_transform.localPosition = m_position;
        BtmGridUtil.GetCellID(m_position.x, m_position.y, out m_globalCellID);
        _recomputeDepthPositionning();
    }
    #endregion shiftScreen

    #region runtime utilities
    // direction can be 0 to 3
    // or ( -1 , 0 ), ( 0, 1 ), ( 1, 0 ), (0, -1 )
    public bool OverlapRay(ActorBase _rayOrigin, int dirx, int diry, float _margin)
    {
        if (dirx != 0) // intersection with horizontal ray
        {
            Vector2 aabbMin = m_collider.minBounds;
            Vector2 aabbMax = m_collider.maxBounds;

            if (_rayOrigin.position.y >= aabbMin.y - _margin &&
                _rayOrigin.position.y <= aabbMax.y + _margin)
            {
                return true;
            }
        }
        else if (diry != 0) // intersection with vertical ray
        {
            Vector2 aabbMin = m_collider.minBounds;
            Vector2 aabbMax = m_collider.maxBounds;

            if (_rayOrigin.position.x >= aabbMin.x - _margin &&
                _rayOrigin.position.x <= aabbMax.x + _margin)
            {
                return true;
            }
        }
        return false;
    }

    // accurate anyway. if AABB only pass, order of conditions is important (AABB first)
    public bool Overlap(int _globalLi, int _globalCo, bool _bTestAgainAABB)
    {
        if (_globalCo == GlobalCoID && _globalLi == GlobalLiID)
            return true;

        if (_bTestAgainAABB)
        {
            float gridx, gridy;
            BtmGridUtil.SnapToGrid(_globalLi, _globalCo, out gridx, out gridy);
            return BtmUtil.OverlapFastAABB(x - 0.5f, y - 0.5f, x + 0.5f, y + 0.5f, gridx - 0.5f, gridy - 0.5f, gridx + 0.5f, gridy + 0.5f);
        }
        else
        {
            return false;
        }
    }

    public virtual bool UseIsometricPicking()
    {
        return false;
    }

    // accurate anyway. if AABB only pass, order of conditions is important (AABB first)
    public virtual bool Overlap(float _x, float _y, float _inflateFactorAABBx, float _inflateFactorAABBy)
    {
        Vector2 aabbMin = m_collider.minBounds;
        Vector2 aabbMax = m_collider.maxBounds;

        bool bRes = BtmUtil.OverlapFastAABB(aabbMin.x, aabbMin.y, aabbMax.x, aabbMax.y, _x, _y, _x, _y, _inflateFactorAABBx, _inflateFactorAABBy);
        return bRes;
    }

    // accurate anyway. if AABB only pass, order of conditions is important (AABB first)
    public virtual bool Overlap(ActorBase _other, float _inflateFactorAABBx, float _inflateFactorAABBy)
    {
        Vector2 aabbMin = m_collider.minBounds;
        Vector2 aabbMax = m_collider.maxBounds;
        Vector2 otheraabbMin = _other.m_collider.minBounds;
        Vector2 otheraabbMax = _other.m_collider.maxBounds;

        bool bRes = BtmUtil.OverlapFastAABB(aabbMin.x, aabbMin.y, aabbMax.x, aabbMax.y, otheraabbMin.x, otheraabbMin.y, otheraabbMax.x, otheraabbMax.y, _inflateFactorAABBx, _inflateFactorAABBy);
        return bRes;
    }

    // accurate anyway. if AABB only pass, order of conditions is important (AABB first)
    public bool Overlap(ActorBase _other)
    {
        // WARNING : if playing with inflateFactors, make sure there is no level of ambiguity between oneway/double way passages.
        //           if _other overlap this, return true
        //           the opposite should also be true.
        return Overlap(_other, 1.0f, 1.0f);
    }
    #endregion runtime utilities

    #region animation utilities
    /// <summary>
    /// Queued plays after the current clip, blend calls Blend, and the default replaces the current
    /// clip with PlayNow. Blend returns no state, so the state is then looked up by name. A found
    /// state gets speed and wrap mode, plus a blend mode only when blending; if no state has that
    /// name, nothing is set.
    /// </summary>
    public void Play(Animation _animation, string _animName, WrapMode _wrapMode, float _speed, bool _bQueued, bool _bBlend, bool _bBlendAdditive)
    {
        AnimationState _state = null;
        if (_bQueued)
        {
            _state = _animation.PlayQueued(_animName);
        }
        else if (_bBlend)
        {
            _animation.Blend(_animName);
        }
        else
        {
            _state = _animation.PlayQueued(_animName, QueueMode.PlayNow);
        }

        // fix for PlayQueued which does not return the AnimationState in 3.4.1f2
        if (_state == null)
        {
            foreach (AnimationState curState in _animation)
            {
                if (curState.name == _animName)
                {
                    _state = curState;
                    break;
                }
            }
        }

        if (_state != null)
        {
            if (_bBlend)
            {
                _state.blendMode = _bBlendAdditive ? AnimationBlendMode.Additive : AnimationBlendMode.Blend;
            }
            _state.speed = _speed;
            _state.wrapMode = _wrapMode;
        }
    }

    /// <summary>
    /// Without force, an animation already playing under that id is not restarted.
    /// </summary>
    public void Play(string _id, bool _bforce = false)
    {
        if (VisualBase != null)
        {
            tk2dAnimatedSprite spt = VisualBase.GetComponent<tk2dAnimatedSprite>();
            if (spt != null)
            {
                if (_bforce)
                {
                    spt.Play(_id);
                }
                else if (!spt.isPlaying(_id))
                {
                    spt.Play(_id);
                }
            }
        }
    }

    /// <summary>
    /// False when there is no visual or no animated sprite.
    /// </summary>
    public bool IsPlaying(string _animName)
    {
        if (VisualBase != null)
        {
            tk2dAnimatedSprite spt = VisualBase.GetComponent<tk2dAnimatedSprite>();
            if (spt != null)
            {
                return spt.isPlaying(_animName);
            }
        }
        return false;
    }

    public bool IsPlaying()
    {
        if (VisualBase != null)
        {
            tk2dAnimatedSprite spt = VisualBase.GetComponent<tk2dAnimatedSprite>();
            if (spt != null)
            {
                return spt.isPlaying();
            }
        }
        return false;
    }

    public string CurrentPlayingAnim()
    {
        if (VisualBase != null)
        {
            tk2dAnimatedSprite spt = VisualBase.GetComponent<tk2dAnimatedSprite>();
            if (spt != null)
            {
            }
        }
        return null;
    }
    #endregion animation utilities

    #region public virtual


    public static void CopyParams(ActorBase _from, ActorBase _to)
    {
        throw new Exception("CopyParams should never be called if SUPPORT_COMMUNITY is off");
    }

    /// <summary>
    /// A single-cell actor returns itself whatever the coordinates.
    /// </summary>
    public virtual ActorBase GetSubActorAt(int _globalLi, int _globalCo)
    {
        return this;
    }
    #endregion

    #region private
    #region material
    [SerializeField]
    [HideInInspector]
    private eMaterial m_material = eMaterial.Null;
    protected MaterialBehavior m_materialBehavior = null;

    /// <summary>
    /// Editor enum filter that shows only Neutral, Fire and HighVoltageBeam.
    /// </summary>
    public class GenericSlimeElemEnumFilter : AttributeFilter
    {
        public override bool DisplayEnum(object obj, int enumValue)
        {
            eElement elem = (eElement)enumValue;
            switch (elem)
            {
                case eElement.Neutral:
                case eElement.Fire:
                case eElement.HighVoltageBeam:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Editor enum filter that hides Unknown and Any.
    /// </summary>
    public class GenericDirectionFilter : AttributeFilter
    {
        public override bool DisplayEnum(object obj, int enumValue)
        {
            eDirection elem = (eDirection)enumValue;
            switch (elem)
            {
                case eDirection.Unknown:
                case eDirection.Any:
                    return false;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Any previous behavior goes back to the pool, passed by ref so the factory can reset the
    /// field, before one is made for the current material.
    /// </summary>
    protected void _buildMaterialBehavior()
    {
        if (m_materialBehavior != null)
        {
            m_MaterialBehaviorPoolFactory.ReleaseMaterialBehavior(ref m_materialBehavior);
        }

        m_materialBehavior = m_MaterialBehaviorPoolFactory.CreateMaterialBehavior(this, m_material);
    }
    #endregion material

    #region stick
    [SerializeField]
    [HideInInspector]
    private Bool4 m_stick;
    protected StickBehavior m_stickBehavior = null;

    /// <summary>
    /// Shows the stick fields only for actors that allow sticking and whose ID is not one of the
    /// listed palette IDs.
    /// </summary>
    public class StickFilter : AttributeFilter
    {
        public override bool Display(object obj)
        {
            ActorBase actor = obj as ActorBase;
            if (actor == null)
            {
                return false;
            }
            if (!actor.CanStickSplashFilter())
            {
                return false;
            }
            int actorId = actor.ID;
            switch (actorId)
            {
                case BtmBlockPalette.VoidGlitchID:
                case BtmBlockPalette.VoidSlimeID:
                case BtmBlockPalette.VoidWaterID:
				case BtmBlockPalette.DoorItemID:
				case BtmBlockPalette.BlockCollectorID:
				case BtmBlockPalette.MagnetID:
                    return false;
            }
            return true;
        }
    }
    #endregion stick
    #region id
    protected int m_ID = 0;
    #endregion id

    #region movement
    [SerializeField]
    [HideInInspector]
    protected string m_DBG_STR = string.Empty;
    #endregion movement

    #region Visibility
    /// <summary>
    /// Child transform used for the sprite, shake offset, animations, and audio distance measured
    /// on the player.
    /// </summary>
    public Transform VisualBase;

    protected bool m_bCanBeFoundInSearchQuery = true;
    protected bool m_bVisible = true;
    #endregion Visibility

    #region BtmLevel lifetime management
    protected BtmLevel m_level = null;
    #endregion BtmLevel lifetime management

    #region update
    protected Transform m_transform = null;
    /// <summary>
    /// Logical position and scale, written to m_transform only when the matching dirty flag is set.
    /// </summary>
    protected Vector3 m_position;
    protected Vector3 m_scale;
    protected bool m_bDirtyTr = false;
    protected bool m_bDirtySc = false;

    /// <summary>
    /// Displacement recorded at the last dirty sync; IsMoving reads it.
    /// </summary>
    protected float m_moveDx = 0.0f;
    protected float m_moveDy = 0.0f;
    #endregion sync transform

    #region layer and cell
    /// <summary>
    /// Offset applied to VisualBase's local position by ShakeX and ShakeY.
    /// </summary>
    protected Vector3 m_shakePosition = Vector3.zero;
    protected BtmLayer.eBtmLayerType m_layer;
    protected BtmCellID m_globalCellID;
    #endregion layer and cell

    // A BtmActor can be destroyed : All data allocated in it are destroyed, becomes void, the main go is deactivated
    // And can be reused like nothing happened.
    protected bool m_bAllowRegister = false;
    /// <summary>
    /// Only read in this class, by AllowRegister and _syncTransform.
    /// </summary>
    protected bool m_bRegistered = false;

    #region sound attenuation
    /// <summary>
    /// For non-loop nodes it returns the distance from the mic to the trail start. For loops it
    /// measures to a segment along the trail axis: before the start or past the end it uses that
    /// endpoint, otherwise the distance across the axis. E.g. North from (0,0) to (0,5): mic (3,2)
    /// gives 3, and mic (3,7) gives √13 ≈ 3.61. Other directions return float.MaxValue.
    /// </summary>
    public static float DistanceFromTrail(AudioNode _node, float StartX, float StartY, float EndX, float EndY, eDirection Direction, ActorBase _actorMic)
    {
        float dist = float.MaxValue;
        Vector3 micpos = _actorMic.VisualBase.position;
        float micx = micpos.x;
        float micy = micpos.y;

        if (_node.type != AudioNode.AudioNodeType.Loop)
        {
            float dxStart = micx - StartX;
            float dyStart = micy - StartY;
            dist = Mathf.Sqrt(dxStart * dxStart + dyStart * dyStart);
            return dist;
        }

        switch (Direction)
        {
            case eDirection.North:
                if (micy < StartY)
                {
                    float dx = micx - StartX;
                    float dy = micy - StartY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else if (micy > EndY)
                {
                    float dx = micx - EndX;
                    float dy = micy - EndY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else
                {
                    dist = Mathf.Abs(micx - StartX);
                }
                break;
            case eDirection.South:
                if (micy < EndY)
                {
                    float dx = micx - EndX;
                    float dy = micy - EndY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else if (micy > StartY)
                {
                    float dx = micx - StartX;
                    float dy = micy - StartY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else
                {
                    dist = Mathf.Abs(micx - StartX);
                }
                break;
            case eDirection.East:
                if (micx < StartX)
                {
                    float dx = micx - StartX;
                    float dy = micy - StartY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else if (micx > EndX)
                {
                    float dx = micx - EndX;
                    float dy = micy - EndY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else
                {
                    dist = Mathf.Abs(micy - StartY);
                }
                break;
            case eDirection.West:
                if (micx < EndX)
                {
                    float dx = micx - EndX;
                    float dy = micy - EndY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else if (micx > StartX)
                {
                    float dx = micx - StartX;
                    float dy = micy - StartY;
                    dist = Mathf.Sqrt(dx * dx + dy * dy);
                }
                else
                {
                    dist = Mathf.Abs(micy - StartY);
                }
                break;
        }
        return dist;
    }

    /// <summary>
    /// Reads m_level, so the actor needs a level.
    /// </summary>
    internal BtmLevelScreen getScreen()
    {
        return m_level.GetScreenAtSafe(GlobalLiID, GlobalCoID);
    }

    internal BtmLayer getLayer()
    {
        return getScreen().GetLayer(m_layer);
    }
    #endregion sound attenuation
    /// <summary>
    /// The slime family: void slime, fire slime, electric slime and plain slime.
    /// </summary>
    public static bool IsMaterialSlime(eMaterial eMaterial)
    {
        switch (eMaterial)
        {
            case global::eMaterial.VoidSlime:
            case global::eMaterial.SlimeFire:
            case global::eMaterial.SlimeElec:
            case global::eMaterial.Slime: return true;
            default: return false;
        }
    }
    public static bool IsMaterialMetaGameCollectable(eMaterial eMaterial)
    {
        return eMaterial == global::eMaterial.Memory || eMaterial == global::eMaterial.Key;
    }
    /// <summary>
    /// Water and slime void count as enterable; mechanic void does not.
    /// </summary>
    public static bool IsMaterialVoidEnterable(eMaterial eMaterial)
    {
        switch (eMaterial)
        {
            case global::eMaterial.VoidWater:
            case global::eMaterial.VoidSlime: return true;
            default: return false;
        }
    }
    /// <summary>
    /// Reads m_level, so the actor needs a level.
    /// </summary>
    public bool IsInsideVisibleScreen()
    {
        return m_level.IsInsideVisibleScreen(x, y);
    }
    public virtual bool IsBlockingInput() {
        return false;
    }
    #endregion private
}
