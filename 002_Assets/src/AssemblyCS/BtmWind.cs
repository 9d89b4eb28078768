/*
 * Drives an owner block's air stream on the level grid. While visible, each Update finds the first
 * actor in the stream's direction within the maximum range and records its cell distance. It also
 * pushes standing cloud blocks and sends the touched actor contact start, continue and end calls.
 * Finally it points a circle trail at that actor. Start and Stop toggle visibility, and Stop also
 * clears the touched actor. CanHandleBlockMove and HandleBlockMove let flying blocks that lie
 * between the owner and the touched actor move along the stream. BtmWindManager has empty bodies.
 */
using System;
using UnityEngine;

public class BtmWindArea
{
    protected eDirection m_dirID = eDirection.Unknown;//Direction en valeur d'énumération
    protected CircleTrail m_circleTrail;
    protected int m_dirx;
    protected int m_diry;

    protected BtmBlockFan m_owner;
    protected bool m_bVisible = false;
    protected int m_maxRange = 0;
    protected int m_range = 0;
    protected float m_uvOffset;

    protected ActorBase m_reachedActor = null;
    protected float m_uvScrollSpeed = -2.0f;
    /// <summary>
    /// Shared by every wind area: it is created from the first owner that has a prefab, then given
    /// to each trail as its end impact.
    /// </summary>
    protected static BeamImpact BeamImpactEndInstance;

    public BtmWindArea(BtmBlockFan _owner, 
        float _width,
        eDirection _dirID,
        int _maxRange, 
        Color _color, 
        CircleTrailItem _circleTrailItem)
    {
        m_owner = _owner;

        // Only the first area whose owner has a prefab creates the shared instance, which starts
        // inactive.
        if (BeamImpactEndInstance == null && m_owner.BeamImpactEndPrefab != null)
        {
            BeamImpactEndInstance = UnityEngine.Object.Instantiate(m_owner.BeamImpactEndPrefab) as BeamImpact;
            BeamImpactEndInstance.gameObject.SetActive(false);
            BeamImpactEndInstance.TweakSpeed(10, 1.05f, 1.25f, false);
        }

        m_circleTrail = new CircleTrail(m_owner, _circleTrailItem);
        m_circleTrail.DensityDrawing = true;

        // Trail parameters are read from the current gameplay table only here, at construction.
        _updateCircleTrailParams();

        SetMaxRange(_maxRange);
        // m_dirID starts as Unknown, so the first real direction always sets m_dirx and m_diry.
        SetDir(_dirID);


        if (BeamImpactEndInstance != null)
        {
            m_circleTrail.EndImpact = BeamImpactEndInstance;
        }

        // Areas start hidden with no touched actor; Update does nothing until Start is called.
        Stop();
    }

    /// <summary>
    /// Copied once, when the type is initialized.
    /// </summary>
    static int PsychobotID = BtmBlockPalette.PsychobotID;
    static int SlimeID = BtmBlockPalette.SlimeID;
    public bool Visible { get { return m_bVisible; } }
    public ActorBase ReachedActor { get { return m_reachedActor; } }
    public int Range { get { return m_range; } }

    public void SetColor(Color _color)
    {
    }

    public void SetMaterial(Material _material)
    {
    }

    public void SetUvScale(float _uvScale)
    {
    }

    public void Start()
    {
        m_bVisible = true;
        m_circleTrail.Show();
    }

    public void Stop()
    {
        m_bVisible = false;
        m_circleTrail.Hide(false);
        _setReachedActor(null);
    }

    public void SetDir(eDirection _dir)
    {
        if(_dir != m_dirID)
        {
            m_dirID = _dir;
            int nDir = (int)_dir;
            // Neighbour column 0 is the column step (x) and column 1 the line step (y) used by
            // every grid walk in this class.
            m_dirx = ActorBase.Neighbour[nDir, 0];
            m_diry = ActorBase.Neighbour[nDir, 1];
        }
    }

    public void SetMaxRange(int _maxRange)
    {
        m_maxRange = _maxRange;
    }

    protected bool _contactEnd(ActorBase _actor)
    {
        _actor.OnElementContactEnd(m_owner, eElement.Air);
        // Ends the air contact first, then returns the _filter result.
        return _filter(_actor);
    }

    public void Update()
    {
        if (m_bVisible)
        {
            ActorBase hit = m_owner.Level.GetFirstActorInDirection(
                m_owner.GlobalLiID, m_owner.GlobalCoID,
                    m_dirx, m_diry, m_owner, m_maxRange,
                    _filterReachedActor,
                    false, false, m_owner);

            // Default end point is the full range in world units, e.g. maxRange 5 reaches 5 *
            // CellSize along the stream.
            float rangeLength = BtmLevel.CellSize * m_maxRange;
            float endx = m_owner.x + (m_dirx * rangeLength);
            float endy = m_owner.y + (m_diry * rangeLength);

            m_range = 0;
            if (hit != null)
            {
                // Horizontal streams measure range in columns and vertical ones in lines; e.g.
                // owner at column 3 and hit at column 7 gives range 4.
                if(m_dirx!=0)
                {
                    m_range = Mathf.Abs(m_owner.GlobalCoID - hit.GlobalCoID);
                    endx = hit.x;
                }
                else
                {
                    m_range = Mathf.Abs(m_owner.GlobalLiID - hit.GlobalLiID);
                    endy = hit.y;
                }
            }
            else
            {
               // When nothing is found, the stream runs its full maximum range.
               m_range = m_maxRange;
            }

            BtmBlockBase blockHit = hit as BtmBlockBase;
            // A standing cloud block that is hit is pushed in the owner's device direction, apart
            // from the push done in _filter.
            if (blockHit != null && blockHit.Material == eMaterial.Cloud && blockHit.Standing)
            {
                blockHit.MagnetMove(m_owner.DeviceDirX, m_owner.DeviceDirY, false);
            }
            
            // Must run before _join, which uses m_reachedActor as the trail target.
            _setReachedActor(hit);
            _join(m_owner.x, m_owner.y, endx, endy);
        }
    }

    void _updateCircleTrailParams()
    {
        if (m_circleTrail != null)
        {
            m_circleTrail.SetParams(BtmGameplayTable.Current.WindNumTrailItemPerCell,    BtmGameplayTable.Current.WindShiftSpeed, BtmGameplayTable.Current.WindMinMaxScale,    BtmGameplayTable.Current.WindMinMaxScaleOffset,    BtmGameplayTable.Current.WindMinMaxScaleOffsetSpeeds,    BtmGameplayTable.Current.WindFadeCurve);
        }
    }


    protected void _join(float _startx, float _starty, float _endx, float _endy)
    {
        m_circleTrail.SetTarget( m_reachedActor, 0, 0, 0, 0);
        m_circleTrail.Update ();
    }

    protected bool _isActorFiltered(ActorBase _actor)
    {
        _actor.OnElementContact(m_owner, eElement.Air, m_dirx, m_diry);
        return _filter(_actor);
    }

    /// <summary>
    /// Returns true for clouds, portals, the psychobot id, fences and slime; standing cloud blocks
    /// are also pushed along this area's direction as a side effect.
    /// </summary>
    protected bool _filter(ActorBase _actor)
    {
        if(_actor.Material == eMaterial.Cloud)
        {
            BtmBlockBase blockBox = _actor as BtmBlockBase;
            if(blockBox != null && blockBox.Standing)
            {
                blockBox.MagnetMove(m_dirx, m_diry, false);
            }
            return true;
        }

        if(_actor.ID == BtmBlockPalette.PortalID)
        {
            return true;
        }

        if(_actor.ID == PsychobotID ||
            _actor.Material == eMaterial.Fence  || _actor.ID == SlimeID)
        {
            return true;
        }
        return false;
    }
    
    private ActorBase m_areaTargetActor;



    /// <summary>
    /// Stores the first actor along the device direction, with a range argument of 0.
    /// _setReachedActor overwrites the same field, so the later of the two calls decides what
    /// CanHandleBlockMove compares against.
    /// </summary>
    public void UpdateHandleBlockMoveArea()
    {
        m_areaTargetActor = m_owner.Level.GetFirstActorInDirection(
            m_owner.GlobalLiID, m_owner.GlobalCoID,
            m_owner.DeviceDirX, m_owner.DeviceDirY,
            null, 0,
            _filterReachedTargetActor,
            true, // You can push blocks away when cut by other blocks aligned with the action path
            false,
            null
            );
    }

    public bool CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
    {
        // With an inactive owner or no touched actor, there is no move and the direction is zero.
        if (!m_owner.Activated || m_reachedActor == null)
        {
            _dirx = 0; _diry = 0;
            return false;
        }
            
        bool used = false;
        // Only blocks that can fly are moved by the air.
        if (_block.CanFly)
        {
            if (m_areaTargetActor == _block)
            {   // This block is the last valid move target for the fan current direction
                used = true;
            }
            else
            {
                int aimCoIDdelta = m_reachedActor.GlobalCoID - m_owner.GlobalCoID;
                int aimLiIDdelta = m_reachedActor.GlobalLiID - m_owner.GlobalLiID;
                int coIDdelta = _block.GlobalCoID - m_owner.GlobalCoID;
                int liIDdelta = _block.GlobalLiID - m_owner.GlobalLiID;

                // The block must lie inside the box from the owner to the touched actor: same sign
                // as the aim on each axis, and no farther. E.g. owner at column 2 and a touched
                // actor at column 6 on the same line give aim (4, 0); a block at column 4 passes,
                // while one at column 0 or on another line fails.
                if (    coIDdelta * aimCoIDdelta >= 0
                    &&  liIDdelta * aimLiIDdelta >= 0
                    &&  coIDdelta * coIDdelta <= aimCoIDdelta * aimCoIDdelta
                    &&  liIDdelta * liIDdelta <= aimLiIDdelta * aimLiIDdelta)
                {
                    used = true;
                }
            }
        }

        if (used)
        {
            // The returned step is this area's own direction, which HandleBlockMove later
            // compares.
            _dirx = m_dirx;
            _diry = m_diry;
        }
        else
        {
            _dirx = 0;
            _diry = 0;
        }
        return used;
    }
    

    public void HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
    {
        // Moves requested with another area's direction are ignored, so only the area that
        // approved the move applies it.
        if (m_dirx == _dirx && m_diry == _diry)
        {
            _block.MagnetMove(m_dirx, m_diry, true);
        }
    }

    protected bool _filterReachedTargetActor(ActorBase _actor)
    {
        bool basicFilterReturn = _filterReachedActor(_actor);
        if (!basicFilterReturn
            && _actor.AlwaysStatic)
        {
            return false;
        }
        return basicFilterReturn;
    }
    
    protected bool _filterReachedActor(ActorBase _actor)
    {
        if (_actor.ID == PsychobotID)
        {
            // A psychobot gets an air contact in the device direction here, on top of the contacts
            // sent by _setReachedActor.
            _actor.OnElementContact(m_owner, eElement.Air, m_owner.DeviceDirX, m_owner.DeviceDirY);
            return true;
        }

        if (_actor.ID == BtmBlockPalette.PortalID)
        {
            return true;
        }

        if(_actor.Material == eMaterial.Fence)
            return true;

        return false;
    }

    protected void _setReachedActor(ActorBase other)
    {
        // Contact end (old actor) and contact start (new actor) are sent only when the actor
        // changes; contact continue is sent on every call. All three are skipped in editor
        // preview.
        if (m_reachedActor != other)
        {
            if (m_reachedActor != null && ! EditorPreview)
            {
                m_reachedActor.OnElementContactEnd(m_owner, eElement.Air);
            }

            m_reachedActor = other;

            if (other != null && !EditorPreview)
            {
                other.OnElementContact(m_owner, eElement.Air, m_dirx, m_diry);
            }
        }
        
        if (other != null && !EditorPreview)
        {
            other.OnElementContactContinue(m_owner, eElement.Air, m_dirx, m_diry);
        }

        // Overwrites the target found by UpdateHandleBlockMoveArea.
        m_areaTargetActor = other;
    }

    /// <summary>
    /// When true, no contact callbacks are sent to actors.
    /// </summary>
    public bool EditorPreview
    {
        get;
        set;
    }
}

public class BtmWindManager : MonoBehaviour 
{
    public BtmWindManager()
    {

    }
	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        
	}
}
