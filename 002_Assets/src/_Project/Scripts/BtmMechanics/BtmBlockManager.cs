/*
 * Moves grid blocks cell by cell and manages what happens around those moves. Flying, falling and
 * sliding requests register a MoveInfo in a dictionary unless the target cell or a conflicting
 * move refuses them. LateUpdateManaged then interpolates those blocks, re-registers them on the
 * grid, asks move handlers for new directions, and either stops each block or chains it into the
 * next cell. Touching blocks are linked into pooled groups, and their splitting, sticking, merging
 * and deletion are queued and resolved in a fixed order after movement. Actors inside pipes are
 * stepped from pipe to pipe on a timer, while removals requested during iteration are deferred
 * through m_bMovingBlockUse.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class BtmBlockManager : IDisposable
{
    /// <summary>
    /// Static, so the pool is shared by every manager instance. unbindArrow pushes an arrow here
    /// and bindArrow pops it, so instantiated arrows are reused instead of being created again.
    /// </summary>
    protected static Stack<Arrows> ArrowPool = new Stack<Arrows>(10);
    /// <summary>
    /// The scale each pipe transform is reset to before its shake tween starts.
    /// </summary>
    private static Vector3 StartShakeScale = Vector3.one;
    /// <summary>
    /// Shared scratch vector that _shakePipe overwrites with the requested amplitude on every call
    /// before passing it to the tween.
    /// </summary>
    private static Vector3 AmplitudeShakeScale = Vector3.one;
    /// <summary>
    /// Used to recognise the hindrance actor by ID before casting it to Psychobot in
    /// PropagateGroupForMove.
    /// </summary>
    private const int PsychobotID = BtmBlockPalette.PsychobotID;
    /// <summary>
    /// Static counter that is reset to zero whenever a manager is constructed.
    /// </summary>
    public static int BigMamaCount{ get; set;}
    
    // Tempo flag and var
    protected bool m_bMovingBlockUse = false;
    /// <summary>
    /// Scratch query direction, written by GetFlyingBlockCrossing just before filtering so that
    /// _filterFlyingBlock can read it without extra parameters. Each value is the direction factor
    /// between the segment's start and end.
    /// </summary>
    protected int m_helperDirx = 0;
    protected int m_helperDiry = 0;
    /// <summary>
    /// Only one reject-appearing animation is tracked at a time; calling StartRejectAppeaing again
    /// overwrites the actor and its endpoints.
    /// </summary>
    protected ActorBase m_rejectAppearingActor = null;
    /// <summary>
    /// This stays 0 in the code here, so a rejected actor grows from zero scale up to
    /// m_rejectAppearingActorScaleEnd.
    /// </summary>
    protected float m_rejectAppearingActorScaleStart = 0.0f;
    protected float m_rejectAppearingActorTimeLeft = 0.0f;
    protected float m_rejectAppearingActorDuration = 0.0f;
    /// <summary>
    /// ID handed to the next newly constructed group. It only increments on construction, so pooled
    /// groups keep the ID they were built with.
    /// </summary>
    protected int m_groupCounter = 0;
    /// <summary>
    /// True while m_resolveSticking is being enumerated. ResolveSticking logs a warning if a group
    /// is queued during that time, because adding to a list during foreach invalidates the
    /// enumerator.
    /// </summary>
    protected bool m_resolveStickingIterating = false;
    protected BtmLevel m_level = null;
    /// <summary>
    /// True while m_resolveSplitting is being enumerated. During that time ResolveSplitting refuses
    /// new requests and returns false.
    /// </summary>
    protected bool m_bResolvingSplitting = false;
    /// <summary>
    /// Only membership is kept here, and it feeds the BlocksInAttraction properties. Attracted
    /// blocks are not moved by this class.
    /// </summary>
    protected List<BtmBlockBase> m_attractedBlocks = new List<BtmBlockBase>(10);
    /// <summary>
    /// The sliding, falling and flying lists are used for crossing queries. The actual motion of
    /// each block is driven by its entry in m_movingBlocks.
    /// </summary>
    protected List<BtmBlockBase> m_slidingBlocks = new List<BtmBlockBase>(10);
    protected List<BtmBlockBase> m_fallingBlocks = new List<BtmBlockBase>(10);
    protected List<BtmBlockBase> m_flyingBlocks = new List<BtmBlockBase>(10);
    protected List<BtmBlockFan> m_fanBlocks = new List<BtmBlockFan>(10);

    // PipeHandling
    protected class PipeHandling
    {
        /// <summary>
        /// Per-actor record of travel through a pipe network. Records are pooled in
        /// m_pipeHandlingPool and reset field by field in AddPipeHandling.
        /// </summary>
        public ActorBase		itemToHandle = null;
		public BtmBlockPipe		pipe = null;
        /// <summary>
        /// Direction of travel out of the current pipe. At entry it starts as the reverse of the
        /// entrance's end direction.
        /// </summary>
        public int				dirx = 0;
        public int				diry = 0;
        /// <summary>
        /// Horizontal direction held before the latest pipe step, or 0 if none has been held. It is
        /// handed to OnHandlingEnd on exit so that an actor leaving vertically still receives a
        /// horizontal value.
        /// </summary>
        public int				lastDirNotNull = 0;
        /// <summary>
        /// Countdown to the next pipe step. It is reloaded from timeLeftBeforeMovingRef each time
        /// it expires.
        /// </summary>
        public float			timeLeftBeforeMoving = 0.0f;
        public float			timeLeftBeforeMovingRef = 0.0f;
        /// <summary>
        /// Layer in which neighbouring pipes are looked up.
        /// </summary>
        public BtmLayer.eBtmLayerType	layer;
        public BtmLevelScreen	screen = null;
        /// <summary>
        /// While either of these two flags is set, the step timer is paused.
        /// _updatePipeHandledActor clears screenTransitionning once the camera is idle and clears
        /// directionnalChoiceOccuring after reversing the direction.
        /// </summary>
        public bool				screenTransitionning = false;
        public bool				directionnalChoiceOccuring = false;
        protected Arrows		directionnalChoiceArrow = null;
        
        public Arrows Arrow
        {
            get { return directionnalChoiceArrow; }
        }
        
        /// <summary>
        /// Detaches the arrow, disables it and returns it to the shared pool. It does nothing when
        /// no arrow is bound, so it can be called more than once.
        /// </summary>
        public void	unbindArrow()
        {
            if( directionnalChoiceArrow != null )
            {
                directionnalChoiceArrow.transform.parent = null;
                directionnalChoiceArrow.Enable( false );
                BtmBlockManager.ArrowPool.Push( directionnalChoiceArrow );
                directionnalChoiceArrow = null;
            }
        }
        /// <summary>
        /// Binds an arrow only if none is bound yet. It takes one from the pool, or instantiates
        /// the decoration palette item if the pool is empty. The arrow is then parented to the
        /// pipe's visual at local z -1 with unit scale.
        /// </summary>
        public void bindArrow()
        {
            if( directionnalChoiceArrow == null )
            {	
                if( BtmBlockManager.ArrowPool.Count > 0 )
                {
                    directionnalChoiceArrow = BtmBlockManager.ArrowPool.Pop();
                }
                else
                {
                    // GetComponent returns null if the instantiated prefab has no Arrows
                    // component, and the calls that follow would then fail.
                    GameObject arrow = GameObject.Instantiate( BtmMain.Instance.GameplayTable.m_decorationPalette.GetItem( 7 ) ) as GameObject;
                    directionnalChoiceArrow = arrow.GetComponent<Arrows>();
                }

                directionnalChoiceArrow.Owner( pipe );
                directionnalChoiceArrow.Enable( true );
                directionnalChoiceArrow.transform.parent = pipe.VisualBase.transform;
                directionnalChoiceArrow.transform.localPosition = new Vector3( 0.0f, 0.0f, -1.0f );
                directionnalChoiceArrow.transform.localScale = Vector3.one;
            }
        }
    }
    /// <summary>
    /// Active pipe travels. Entries that finish in a frame go to m_pipeHandledActorsEnded and are
    /// removed only after the foreach loop, so the list is not modified while it is enumerated.
    /// </summary>
    protected List<BtmBlockManager.PipeHandling>	m_pipeHandledActors = new List<PipeHandling>( 10 );
    protected List<BtmBlockManager.PipeHandling>	m_pipeHandledActorsEnded = new List<PipeHandling>( 10 );
    protected Stack<BtmBlockManager.PipeHandling>	m_pipeHandlingPool = new Stack<PipeHandling>();
    
    // Moving stuff
    protected Dictionary<BtmBlockBase, MoveInfo>	m_movingBlocks = new Dictionary<BtmBlockBase, MoveInfo>( 10 );
    /// <summary>
    /// m_movingBlocks holds one MoveInfo per moving block and is what _updateMovingBlocks
    /// interpolates. Its MoveInfos come from this pool and go back to it when a move ends or is
    /// refused.
    /// </summary>
    protected Stack<MoveInfo>						m_moveInfoPool = new Stack<MoveInfo>( 10 );
    /// <summary>
    /// Removals collected while m_bMovingBlockUse is true, because removing from a Dictionary while
    /// it is being enumerated invalidates the enumerator. _removeMovingBlocks flushes them later in
    /// the frame.
    /// </summary>
    protected List<BtmBlockBase>					m_toRemoveMovingblock = new List<BtmBlockBase>( 10 );
    /// <summary>
    /// Blocks whose LateUpdateManaged is called every frame, right after moving blocks have been
    /// updated.
    /// </summary>
    protected List<BtmBlockBase>					m_lateUpdateBlocks = new List<BtmBlockBase>( 10 );
    /// <summary>
    /// Move handlers, consulted in list order. When several handlers accept a block, the last one
    /// to accept decides the move.
    /// </summary>
    protected List<IBlockMoveHandler>				m_blockMoveHandler = new List<IBlockMoveHandler>( 10 );

    // Reject anim stuff
    protected Vector2	m_rejectAppearingActorStart = Vector2.zero;
    /// <summary>
    /// The start and end positions of the reject-appearing tween. The end is the actor's position
    /// at the moment the tween starts.
    /// </summary>
    protected Vector2	m_rejectAppearingActorEnd = Vector2.zero;
    protected float	m_rejectAppearingActorScaleEnd = 1.0f;
    /// <summary>
    /// The moving block in canon-reject state that is allowed to hold its move until the camera is
    /// idle and then to recentre the camera on its new screen.
    /// </summary>
    public ActorBase LastCanonRejectActor { get; set; }

    // Group stuff
    protected List<BtmBlockGroup>					m_groups = new List<BtmBlockGroup>( 10 );
    /// <summary>
    /// The group pool and the queues of groups waiting for sticking, splitting or deletion. The
    /// queues are drained in the order set by LateUpdateManaged.
    /// </summary>
    protected List<BtmBlockGroup>					m_groupsToMerge = new List<BtmBlockGroup>( 10 );
    protected Stack<BtmBlockGroup>					m_groupsPool = new Stack<BtmBlockGroup>( 10 );
    protected List<BtmBlockGroup>					m_resolveSticking = new List<BtmBlockGroup>( 10 );
    protected List<BtmBlockGroup>					m_resolveSplitting = new List<BtmBlockGroup>( 10 );
    protected List<BtmBlockGroup>					m_groupsToDelete = new List<BtmBlockGroup>( 10 );

    /// <summary>
    /// MoveInfos that were registered with the fake-first-move flag. At the start of the next
    /// LateUpdateManaged they get the material-change check and continue-move propagation.
    /// </summary>
    private List<MoveInfo>							m_deferredSlideDestroy = new List<MoveInfo>();
    /// <summary>
    /// Scratch list reused by PropagateGroupForMove so that it does not allocate on every call.
    /// </summary>
    private List<BtmBlockBase>						propagatedGroup = new List<BtmBlockBase>( 10 );
    /// <summary>
    /// Magnet moves queued during the frame, with at most one entry per block and per group. They
    /// are triggered between the two sticking passes.
    /// </summary>
    private List<MoveInfo>							m_defferedMagnetMovesTriggering = new List<MoveInfo>();
    protected bool                                  bDiscardNextCameraChange = false;

    /// <summary>
    /// Resets the static BigMamaCount and subscribes to static events. Those subscriptions keep a
    /// reference to this instance until Dispose removes them.
    /// </summary>
    public BtmBlockManager( BtmLevel _owner )
    {
        BigMamaCount = 0;
        m_level	= _owner;
        registerCallbacks();
    }

    /// <summary>
    /// True while at least one actor is travelling through a pipe.
    /// </summary>
    public bool PipeMoveHandlingOccuring { get { return m_pipeHandledActors.Count > 0; } }
    public int BlocksInAttractionNumber { get { return m_attractedBlocks.Count; } }
    public bool BlocksInAttraction { get { return m_attractedBlocks.Count > 0; } }

    #region IDisposable implementation

    /// <summary>
    /// Must be called when the level is torn down, so that the static trigger and rewind events
    /// stop calling into this manager.
    /// </summary>
    public void Dispose()
    {
        unregisterCallbacks();
    }

    #endregion

    /// <summary>
    /// Fan blocks register and unregister themselves here.
    /// </summary>
    public void AddToFanSource( BtmBlockFan _blockFan )
    {
        m_fanBlocks.Add( _blockFan );
    }
    
    public void RemoveFromFanSource( BtmBlockFan _blockFan )
    {
        m_fanBlocks.Remove( _blockFan );
    }

    /// <summary>
    /// Registered blocks get their LateUpdateManaged call from this manager, after movement, rather
    /// than on their own.
    /// </summary>
    public void AddToLateUpdateManaged( BtmBlockBase _block )
    {
        m_lateUpdateBlocks.Add( _block );
    }
    public void RemoveFromLateUpdateManaged( BtmBlockBase _block )
    {
        m_lateUpdateBlocks.Remove( _block );
    }

    /// <summary>
    /// Handlers stay registered until they are removed, and _updateMovingBlocks refreshes their
    /// areas every frame.
    /// </summary>
    public void AddBlockMoveHandler( IBlockMoveHandler _moveHandler )
    {
        m_blockMoveHandler.Add( _moveHandler );
    }
    public void RemoveBlockMoveHandler( IBlockMoveHandler _moveHandler )
    {
        m_blockMoveHandler.Remove( _moveHandler );
    }

    #region MovingState
    /// <summary>
    /// The block joins the flying list even if _addMovingBlock refuses the move, so list membership
    /// can exist without a dictionary entry.
    /// </summary>
    public void AddToFlyingBlocks( BtmBlockBase _block, int _dirx, int _diry, float _speed, bool _bCheckGridAlign)
    {
        m_flyingBlocks.Add( _block );
        _addMovingBlock( _block, _dirx, _diry, _speed, _bCheckGridAlign, true, false );
    }

    /// <summary>
    /// If this is called from inside the moving-block loop, the dictionary entry is removed later
    /// in the frame.
    /// </summary>
    public void RemoveFromFlyingBlocks( BtmBlockBase _block )
    {
        m_flyingBlocks.Remove( _block );
        _removeMovingBlockDeferred( _block );
    }

    /// <summary>
    /// Only the block is recorded; the attractor argument is not stored.
    /// </summary>
    public void AddBlockToAttraction( BtmBlockBase _block, ActorBase _attractor )
    {
        m_attractedBlocks.Add( _block );    
    }

    public void RemoveBlockFromAttraction( BtmBlockBase _block, ActorBase _attractor )
    {
        m_attractedBlocks.Remove( _block );    
    }

    /// <summary>
    /// A falling move has no horizontal component, so dirx is 0 and only _diry drives it.
    /// </summary>
    public void AddBlockToFalling( BtmBlockBase _block, int _diry, float _speed, bool _bCheckGridAlign, bool _bForceFirstMoveContinue )
    {
        m_fallingBlocks.Add( _block );   
        _addMovingBlock( _block, 0, _diry, _speed, _bCheckGridAlign, true, _bForceFirstMoveContinue );
    }
    
    public void RemoveBlockFromFalling( BtmBlockBase _block )
    {
        m_fallingBlocks.Remove( _block );
        _removeMovingBlockDeferred( _block );
    }

    /// <summary>
    /// The block is told its slide direction before the move is registered, so it can react before
    /// its first step.
    /// </summary>
    public void AddBlockToSliding( BtmBlockBase _block, int _dirx, float _speed, bool _bCheckGridAlign, bool _bForceFirstMoveContinue )
    {
        m_slidingBlocks.Add( _block );   
        _block.OnTrySlideInDir( _dirx );
        _addMovingBlock( _block, _dirx, 0, _speed, _bCheckGridAlign, true, _bForceFirstMoveContinue );
    }
    
    public void RemoveBlockFromSliding( BtmBlockBase _block )
    {
        m_slidingBlocks.Remove( _block );
        _removeMovingBlockDeferred( _block );
    }
    #endregion
    #region MovingSomething
    // movable or not
    public BtmBlockBase GetMovingBlockCrossing( float _startx, float _starty, float _endx, float _endy, bool _bUseHalfWidthOffset )
    {
        // A segment that changes in y is tested only against sliding blocks, which move
        // horizontally, and its result is returned even when it is null. A segment that changes
        // only in x is tested against falling blocks. Diagonal segments therefore never reach the
        // falling list, and zero-length segments return null.
        if( _starty != _endy && m_slidingBlocks.Count > 0 )	
        {
            return _getMovingBlockCrossing( ref m_slidingBlocks, _startx, _starty, _endx, _endy, _bUseHalfWidthOffset, false, null );
        }
        
        if( _startx != _endx && m_fallingBlocks.Count > 0 )
        {
            return _getMovingBlockCrossing( ref m_fallingBlocks, _startx, _starty, _endx, _endy, _bUseHalfWidthOffset, false, null );
        }
        return null;
    }

    /// <summary>
    /// Flying blocks can move along either axis, so the query direction is stored first and used to
    /// filter out blocks that move along the same axis.
    /// </summary>
    public BtmBlockBase GetFlyingBlockCrossing( float _startx, float _starty, float _endx, float _endy, bool _bUseHalfWidthOffset )
    {
        if( m_flyingBlocks.Count > 0 )
        {
            m_helperDirx = BtmUtil.GetDirFactor( _startx, _endx );
            m_helperDiry = BtmUtil.GetDirFactor( _starty, _endy );
            return _getMovingBlockCrossing( ref m_flyingBlocks, _startx, _starty, _endx, _endy, _bUseHalfWidthOffset, false, _filterFlyingBlock );
        }
        return null;
    }

    /// <summary>
    /// The filter returns true to skip a block.
    /// </summary>
    public delegate bool FilterBlockDelegate( BtmBlockBase _block );

    /// <summary>
    /// Skips blocks whose direction has a non-zero dot product with the query direction. For a
    /// query going (1,0), a block moving (-1,0) gives -1 and is skipped, while a block moving (0,1)
    /// gives 0 and is kept.
    /// </summary>
    protected bool _filterFlyingBlock( BtmBlockBase _block )
    {
        return ( _block.Dirx * m_helperDirx + _block.Diry * m_helperDiry ) != 0;
    }

    /// <summary>
    /// Each block sweeps a segment from half a cell ahead of its position, along its direction,
    /// back to its position minus MoveDx/MoveDy and half a cell more. The result is the
    /// intersecting block whose position is closest to the query start. With half-width offset, a
    /// block at x=3 with Dirx=1 and MoveDx=0.2 sweeps from x=3.5 to x=2.3.
    /// </summary>
    protected BtmBlockBase _getMovingBlockCrossing( ref List<BtmBlockBase> _blockList, float _startx, float _starty, float _endx, float _endy, bool _bUseHalfWidthOffset, bool _bIncludeExtremity, FilterBlockDelegate _filterBlockDelegateOrNil )
    {
        BtmBlockBase nearestBlock	= null;
        float nearestSqrDist		= float.MaxValue;
        float offsetx				= 0.0f;
        float offsety				= 0.0f;
        if( _blockList.Count > 0 )
        {
            for( int i = 0; i < _blockList.Count; ++i )
            {
                BtmBlockBase block = _blockList[i];
                if( _filterBlockDelegateOrNil != null && _filterBlockDelegateOrNil( block ) )
                    continue;

                if( _bUseHalfWidthOffset )
                {
                    offsetx		= block.Dirx * 0.5f;
                    offsety		= block.Diry * 0.5f;
                }
                // The distance is measured from the query start to the block's position, not to
                // the intersection point.
                if( BtmUtil.SegmentIntersectFast( _startx, _starty, _endx, _endy, block.x + offsetx, block.y + offsety, block.x - block.MoveDx - offsetx, block.y - block.MoveDy - offsety, _bIncludeExtremity ) )
                {
                    float deltax	= _startx - block.x;
                    float deltay	= _starty - block.y;
                    float sqrDist	= deltax * deltax + deltay * deltay;
                    if( sqrDist < nearestSqrDist )
                    {
                        nearestSqrDist	= sqrDist;
                        nearestBlock	= block;
                    }
                }
            }
        }
        return nearestBlock;
    }
    #endregion
    #region RejectAppearing
    /// <summary>
    /// Takes the actor's current position as the tween's end point, then moves the actor to the
    /// start point at the start scale. Transform sync happens immediately, so the actor does not
    /// show at its end position for a frame. _time is used as both the duration and the remaining
    /// time.
    /// </summary>
    public void StartRejectAppeaing( float _startx, float _starty, ActorBase _actor, float _time, int _dirx, int _diry)
    {
        m_rejectAppearingActor				= _actor;
        m_rejectAppearingActorStart.x		= _startx;
        m_rejectAppearingActorStart.y		= _starty;
        m_rejectAppearingActorEnd.x			= _actor.x;
        m_rejectAppearingActorEnd.y			= _actor.y;
        m_rejectAppearingActorTimeLeft		= _time;
        m_rejectAppearingActorDuration		= _time;
        
        _actor.x							= m_rejectAppearingActorStart.x;
        _actor.y							= m_rejectAppearingActorStart.y;
        _actor.sx							= m_rejectAppearingActorScaleStart;
        _actor.sy							= m_rejectAppearingActorScaleStart;
        _actor.ForceSyncTransform( false );
    }

    /// <summary>
    /// Call once per frame until it returns true. Progress is 1 - timeLeft/duration: with a
    /// duration of 0.5 and 0.2 left, the actor sits 60% of the way to its end and at 60% of the
    /// scale range. Only sx is lerped, and sy copies it, so the scaling stays uniform.
    /// </summary>
    public bool UpdateRejectAppearing()
    {
        // This uses BtmTime.deltaTime rather than the frozen delta used for block moves.
        m_rejectAppearingActorTimeLeft		-= BtmTime.deltaTime;
        if( m_rejectAppearingActorTimeLeft < 0.0f )
        {
            m_rejectAppearingActorTimeLeft	= 0.0f;
        }
        float scale			= (1.0f - (m_rejectAppearingActorTimeLeft / m_rejectAppearingActorDuration ));
        m_rejectAppearingActor.x							= Mathf.Lerp( m_rejectAppearingActorStart.x, m_rejectAppearingActorEnd.x, scale );
        m_rejectAppearingActor.y							= Mathf.Lerp( m_rejectAppearingActorStart.y, m_rejectAppearingActorEnd.y, scale );
        m_rejectAppearingActor.sx							= Mathf.Lerp( m_rejectAppearingActorScaleStart, m_rejectAppearingActorScaleEnd, scale );
        m_rejectAppearingActor.sy							= m_rejectAppearingActor.sx;
        if( m_rejectAppearingActorTimeLeft <= 0.0f)
        {
            return true;
        }
        return false;
    }
    
    #endregion
    #region Groups
    
    /// <summary>
    /// While the moving-block loop is running, the block is queued once; the Contains check drops
    /// duplicates. Outside the loop the entry is removed at once.
    /// </summary>
    protected void _removeMovingBlockDeferred( BtmBlockBase _block )
    {
        if( m_bMovingBlockUse == true )
        {
            if( m_toRemoveMovingblock.Contains( _block ) == false )
                m_toRemoveMovingblock.Add( _block ); 
        }
        else
        {
            _removeMovingBlock( _block );
        }
    }
    /// <summary>
    /// Pooled groups are reused with their original ID, and only new groups take the next counter
    /// value. In both cases the group is added to m_groups.
    /// </summary>
    protected BtmBlockGroup		_createBlockGroup()
    {
        BtmBlockGroup group = null;
        if( m_groupsPool.Count > 0 )
            group		= m_groupsPool.Pop();
        else
        {
            group		= new BtmBlockGroup( m_groupCounter, this ); 
            m_groupCounter++;
        }
        m_groups.Add( group );
        return group;
    }
    /// <summary>
    /// With auto-remove, a group is pooled only if it was still in m_groups. A group queued for
    /// deletion twice in one frame is therefore pushed onto the pool once. The rewind path passes
    /// false because it clears m_groups itself afterwards.
    /// </summary>
    protected void				_deleteBlockGroup( BtmBlockGroup _group, bool _clear, bool _bAutoRemoveFromList = true )
    {
        if( _bAutoRemoveFromList == false || m_groups.Remove( _group ) == true )
        {
            if( _clear == true )
                _group.Clear();
            _group.ResetState();
            m_groupsPool.Push( _group );
        }
    }
    /// <summary>
    /// Clears the block's group reference after removing it, so later calls do nothing.
    /// </summary>
    public void				UnaffectGroup( BtmBlockBase _block )
    {
        if( _block.Group != null )
        {
            _block.Group.RemoveFromGroup( _block );
            _block.Group	= null;
        }
    }
    /// <summary>
    /// Covers four cases. If neither block has a group, a new group is created with both. If only
    /// one has a group, the other joins it. If both have different groups, the groups merge. If
    /// they already share a group, nothing happens.
    /// </summary>
    public void				AffectGroup( BtmBlockBase _block, BtmBlockBase _otherBlock )
    {
        if( _block.Group == null )
        {
            if( _otherBlock.Group != null )
            {
                _otherBlock.Group.AddToGroup( _block );
            }
            else
            {
                BtmBlockGroup	group	= _createBlockGroup();
                group.AddToGroup( _block );
                group.AddToGroup( _otherBlock );	
            }
        }
        else 
        {
            if( _otherBlock.Group != null )
            {
                if( _block.Group != _otherBlock.Group )
                {
                    _mergeBlockGroup( _block.Group, _otherBlock.Group  );
                }
            }
            else
            {
                _block.Group.AddToGroup( _otherBlock );
            }
        }
    }
    /// <summary>
    /// The surviving group is the one already standing, with group 1 checked first. If neither is
    /// standing, the larger group survives, and group 1 wins ties. For example, a falling group of
    /// 3 merged with a falling group of 5 keeps the 5-block group. The absorbed group is pooled
    /// without Clear, and the survivor rechecks sticking this frame.
    /// </summary>
    protected void		_mergeBlockGroup( BtmBlockGroup _group1, BtmBlockGroup _group2 )
    {
        if( _group1 != _group2 && _group1 != null && _group2 != null )
        {
            BtmBlockGroup toMerge	= null;
            if( _group1.SyncedState == BtmBlockBase.eBlockState.BS_Standing )
                toMerge				= _group1;
            else if( _group2.SyncedState == BtmBlockBase.eBlockState.BS_Standing )
                toMerge				= _group2;

            if( toMerge == null )
            {
                toMerge				= _group1.Count >= _group2.Count ? _group1 : _group2;
            }
            BtmBlockGroup groupToAdd	= toMerge == _group2 ? _group1 : _group2;
            toMerge.AddGroupToGroup( groupToAdd, true);
            toMerge.CheckStickingThisFrame( );
            _deleteBlockGroup( groupToAdd, false, true );
        }
    }
    
    /// <summary>
    /// In edit mode only the editor icons update. Otherwise the order matters. Deferred slides run
    /// before movement, and splitting runs before sticking. Magnet moves sit between two sticking
    /// passes, so groups they form stick in the same frame. Deferred removals are flushed once all
    /// loops are done. Groups with at most one member are cleaned before deletion pools them.
    /// </summary>
    public void		LateUpdateManaged()
    {
        if( m_level.IsInEditMode() == true )
        {
            _updateEditMode();
            return;
        }
        if (BtmRewind.instance.isUndoingUntilLastKeyframe) 
        {
        }
            
        _slideDestroyDeferred();
        _updateMovingBlocks();
        _lateUpdateManaged();
        _resolveBlockGroupSplitting();
        _resolveBlockGroupSticking();
        _defferedMagnetMovesTriggering();
        _resolveBlockGroupSticking();
        _removeMovingBlocks();
        _updatePipeHandledActor( );
        _resolveGroupCleaning();
        _resolveBlockGroupDestroy();
        _updateGroupHighlight();
    }
    
    /// <summary>
    /// Iterates by index. Blocks added to the list during this loop are also called this frame.
    /// </summary>
    private void _lateUpdateManaged()
    {
        if( m_lateUpdateBlocks.Count > 0 )
        {
            for( int i = 0; i < m_lateUpdateBlocks.Count; ++i )
            {
                BtmBlockBase block = m_lateUpdateBlocks[i];
                block.LateUpdateManaged();
            }
        }
    }
    
    /// <summary>
    /// The material-change check runs before continue-move propagation for each deferred MoveInfo.
    /// The list is cleared in one go afterwards.
    /// </summary>
    protected void _slideDestroyDeferred()
    {
        if (m_deferredSlideDestroy.Count > 0)
        {
            for( int i = 0; i < m_deferredSlideDestroy.Count; ++i )
            {
                MoveInfo info = m_deferredSlideDestroy[i];
                _checkBlockMaterialChangerHandler(info.block, info);
                _propagateContinueMove(info.block, info);
            }
            m_deferredSlideDestroy.Clear();
        }
    }

    /// <summary>
    /// Only groups flagged as highlighted update their highlight each frame.
    /// </summary>
    protected void	_updateGroupHighlight()
    {
        if( m_groups.Count > 0 )
        {
            for( int i = 0; i < m_groups.Count; ++i )
            {
                BtmBlockGroup group = m_groups[i];
                if( group.Highlighted )
                {
                    group.UpdateHighlight();
                }
            }
        }
    }
    #endregion
    #region Move tools

    /// <summary>
    /// Moves a block one cell in the given direction, or refuses. The move is refused when the
    /// grid-alignment check fails, when an always-static actor with a non-enterable material fills
    /// the target cell, or when the block is not in canon state. It is also refused when a
    /// conflicting move stops this block. Such a block goes to Standing. An accepted move starts
    /// with full time and zero elapsed.
    /// </summary>
    protected void	_addMovingBlock( BtmBlockBase _block, int _dirx, int _diry, float _speed, bool _bCheckGridAlign, bool _bCheckAlreadyMoving, bool _bFakeFirstMoveContinue)
    {
        if( _bCheckGridAlign == false || _block.OnGridAlignMoveCheck( _dirx, _diry, true ) == true )
        {
            // LiID is the row and follows diry, and CoID is the column and follows dirx. This is
            // the cell one step ahead.
            BtmBlockBase space		= (BtmBlockBase)m_level.GetActorAt( BtmLayer.eBtmLayerType.BLT_Physics, _block.GlobalLiID + _diry, _block.GlobalCoID + _dirx, null );
            if( space != null && space != _block && space.AlwaysStatic == true )
            {
                if( !ActorBase.IsMaterialVoidEnterable( space.Material ) || !BtmBlockBase.IsCanonState( _block.State ))
                {
                    _block.GoToState( BtmBlockBase.eBlockState.BS_Standing );
                    return;
                }
            }
            MoveInfo info			= null;
            bool	toAdd			= true;
            if( _bCheckAlreadyMoving == true )
            {
                // An existing entry is overwritten in place, and toAdd stays false, because
                // Dictionary.Add would throw on a duplicate key.
                if( m_movingBlocks.TryGetValue( _block, out info ) == true )
                    toAdd			= false;
                // Drops any removal requested earlier this frame, so that the restarted move is
                // not cancelled at the flush.
                m_toRemoveMovingblock.Remove( _block );
            }

            if( info == null )
                info				= _createMoveInfo();

            info.block				= _block;
            info.dirx				= _dirx;
            info.diry				= _diry;
            info.time				= _speed;
            info.timeLeft			= _speed;
            info.timeElapsed		= 0.0f;
            info.scaleMove			= _bFakeFirstMoveContinue;
            
            _computeFromTo( ref info, _block ); 
            
            BtmBlockBase stopper 	= null;
    		// The stopper, or its whole group, goes to Standing. If the stopper is another block,
    		// this block's move is still registered.
    		if( _shouldStopMoves( _block, info, out stopper) )
            {
                if(stopper.Group != null)
                {
                    stopper.Group.PropagateState(BtmBlockBase.eBlockState.BS_Standing);
                }
                else
                {
                    stopper.GoToState(BtmBlockBase.eBlockState.BS_Standing);
                }
                // This block lost the conflict. A freshly taken MoveInfo goes straight back to the
                // pool, while an entry already in the dictionary is scheduled for removal.
                if(stopper == _block)
                {
                    if( toAdd == true )
                        _releaseMoveInfo( ref info );
                    else
                        _removeMovingBlockDeferred( _block );
                    return;
                }
            }

            if( toAdd == true )
            {
                if( m_bMovingBlockUse == true )
                {
                    Debug.Log( "Adding while using" );
                }

                m_movingBlocks.Add( _block, info );
                if (_block.MaterialBehavior != null)
                    _block.MaterialBehavior.OnGridAlignMove(info.dirx, info.diry);
            
                // Fan group stuff
                if( _block.Group != null )
                {
                    // When the block joins a group that is already moving, it copies a group
                    // mate's elapsed time. The sine-based squash in _updateMovingBlocks then stays
                    // in phase across the group.
                    foreach( var pair in m_movingBlocks )
                    {
                        if( pair.Value.block != _block )
                        {
                            if( pair.Key.Group == _block.Group )
                            {
                                info.timeElapsed	= pair.Value.timeElapsed;
                                break;
                            }
                        }
                    }
                }
                
                // A fake first move also enables the squash animation through scaleMove. It
                // schedules this MoveInfo for continue-move propagation at the start of the next
                // LateUpdateManaged.
                if (_bFakeFirstMoveContinue) {
                    m_deferredSlideDestroy.Add(info);
                }
            }
        }
    }
    /// <summary>
    /// Two moves conflict when their destinations are closer than 0.1 units (squared distance &lt;
    /// 0.01) and their directions differ. If _block is not in a magnet-forced state, _block stops.
    /// Otherwise, if the other block is not magnet-forced, the other block stops. Two magnet-forced
    /// blocks never stop each other, and moves in the same direction never conflict. The first
    /// conflict found decides.
    /// </summary>
    protected bool		_shouldStopMoves( BtmBlockBase _block, MoveInfo moveInfo, out BtmBlockBase _toStopBlock )
    {
        _toStopBlock = null;	
        foreach( var pair in m_movingBlocks )
			if( pair.Key != _block ){
			if( Vector2.SqrMagnitude( pair.Value.to - moveInfo.to ) < 0.01f )
			{
				if( !BtmBlockBase.IsMagnetForceMoveState( _block.State ) )
				{
					if( (moveInfo.dirx != pair.Value.dirx || moveInfo.diry != pair.Value.diry))
					{	
						_toStopBlock = _block;
						return true;
					}
				}
				else if( !BtmBlockBase.IsMagnetForceMoveState( pair.Key.State ) )
				{
					if( (moveInfo.dirx != pair.Value.dirx || moveInfo.diry != pair.Value.diry))
					{	
						_toStopBlock = pair.Key;
						return true;
					}
				}
			}
		}
        return false;	
    }
    
    /// <summary>
    /// Taken from the pool when possible. The caller has to overwrite every field it relies on.
    /// </summary>
    protected MoveInfo	_createMoveInfo()
    {
        if( m_moveInfoPool.Count > 0 )
            return m_moveInfoPool.Pop();
        return new MoveInfo();
    }
    protected void		_releaseMoveInfo( ref MoveInfo _info )
    {
        m_moveInfoPool.Push( _info );	
    }
    /// <summary>
    /// The start point is the block's current position, which can be off grid. The end point is the
    /// snapped centre of the next cell.
    /// </summary>
    protected void		_computeFromTo( ref MoveInfo _moveInfo, BtmBlockBase _block )
    {
        _moveInfo.from.x			= _block.x;
        _moveInfo.from.y			= _block.y;
        BtmGridUtil.SnapToGrid(_block.GlobalLiID + _moveInfo.diry, _block.GlobalCoID + _moveInfo.dirx, out _moveInfo.to.x, out _moveInfo.to.y);
    }
    /// <summary>
    /// Called after the loops that defer removals, so entries are removed outside dictionary
    /// enumeration.
    /// </summary>
    protected void	_removeMovingBlocks()
    {
        if( m_toRemoveMovingblock.Count > 0 )
        {
            foreach( BtmBlockBase block in m_toRemoveMovingblock )
            {
                _removeMovingBlock( block );
            }	
            m_toRemoveMovingblock.Clear();
        }	
    }
    #endregion
    #region Updates
    /// <summary>
    /// Scale goes back to 1 because the squash animation may have left the block scaled.
    /// </summary>
    protected void	_removeMovingBlock( BtmBlockBase _block )
    {
        MoveInfo info	= null; 
        if( m_movingBlocks.TryGetValue( _block, out info ) )
        {
            _releaseMoveInfo( ref info );
            m_movingBlocks.Remove( _block );
            _block.sx		= 1.0f;
            _block.sy		= 1.0f;
        }
    }
    /// <summary>
    /// A group left with one member or none after splitting is cleared and queued for deletion. The
    /// queue is cleared after the loop, so nothing can be added to it during resolution.
    /// </summary>
    protected void	_resolveBlockGroupSplitting()
    {
        if( m_resolveSplitting.Count > 0 )
        {
            m_bResolvingSplitting	= true;
            foreach( BtmBlockGroup group in m_resolveSplitting )
            {
                group.ResolveSplitting();
                if( group.Count <= 1 )
                {
                    group.Clear();
                    m_groupsToDelete.Add( group );
                }
            }

            m_resolveSplitting.Clear();
            m_bResolvingSplitting	= false;
        }
    }
    /// <summary>
    /// A group left with at most one member after sticking is cleared and queued for deletion.
    /// </summary>
    protected void	_resolveBlockGroupSticking()
    {
        if( m_resolveSticking.Count > 0 )
        {
            m_resolveStickingIterating	= true;
            
            foreach( BtmBlockGroup group in m_resolveSticking )
            {
                group.ResolveSticking();
                if( group.Count <= 1 )
                {
                    group.Clear();
                    m_groupsToDelete.Add( group );
                }
            }

            m_resolveStickingIterating	= false;
            m_resolveSticking.Clear();
        }
    }
    /// <summary>
    /// The same group may appear here more than once. _deleteBlockGroup pools it only while it is
    /// still in m_groups, so any repeated entry is ignored.
    /// </summary>
    protected void	_resolveBlockGroupDestroy()
    {
        if( m_groupsToDelete.Count > 0 )
        {
            foreach( BtmBlockGroup group in m_groupsToDelete )
            {
                _deleteBlockGroup( group, true, true );
            }
            m_groupsToDelete.Clear();
        }
    }
    /// <summary>
    /// Catches groups that shrank to at most one member through any path, not only through
    /// splitting or sticking.
    /// </summary>
    protected void	_resolveGroupCleaning()
    {
        foreach (BtmBlockGroup group in m_groups)
        {
            if (group.Count <= 1)
            {
                group.Clear();
                m_groupsToDelete.Add(group);
            }
        }
    }
    
    /// <summary>
    /// Runs four passes over the moving blocks, and does nothing while the frozen delta time is
    /// zero. The first pass interpolates positions and unregisters blocks from the grid. The second
    /// re-registers blocks that arrived or are still moving. The third lets move handlers redirect
    /// arrived blocks. The fourth either stops each arrived block or starts its next cell.
    /// m_bMovingBlockUse stays set throughout, so removals are deferred.
    /// </summary>
    protected void	_updateMovingBlocks()
    {
        float rawDt		= BtmTime.frozenDeltaTime;
        float helperTimeCoef = m_level.Main.GameplayTable.BlockRejectingScalesSpeed;
        Vector2 helperVectMin = m_level.Main.GameplayTable.BlockRejectingMinScale;
        Vector2 helperVectMax = m_level.Main.GameplayTable.BlockRejectingMaxScale;
        m_bMovingBlockUse	= true;
        if( rawDt > 0.0f && m_movingBlocks.Count > 0 )
        {
            MoveInfo moveInfo;
            BtmBlockBase block;
            foreach( KeyValuePair<BtmBlockBase, MoveInfo> pair in m_movingBlocks )
            {
                block			= pair.Key;
                moveInfo		= pair.Value;
                // Only the last canon-rejected block waits here. While the camera is moving, its
                // move makes no progress. Once the camera is idle and the block has reached
                // another screen, input is blocked and the camera recentres on that screen.
                if( block.CanonRejecting && block == LastCanonRejectActor )
                {
                    if( block.Level.Main.MainCamera.Idle() )
                    {
                        BtmLevelScreen screen = block.Level.GetScreenAtSafe( block.x, block.y );
                        if( screen != null && screen != block.Level.CurrentScreen )
                        {
                            float	centerx		= 0.0f;
                            float	centery		= 0.0f;
                            screen.GetCenterPos( out centerx, out centery );
                            block.Level.DeclareInputBlocker(block);
                            BtmMain.Instance.MainCamera.CenterOnItemWithScreenTickness( BtmMain.Instance.MainPlayer.CamFollow, m_level, centerx, centery, BtmMain.Instance.MainPlayer.CamFollowSpeed );
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                moveInfo.timeElapsed += rawDt;
                moveInfo.timeLeft -= rawDt;
                float timeLeft = moveInfo.timeLeft;
                if (timeLeft <= 0.0f)
                    timeLeft = 0.0f;
                if( moveInfo.dirx != 0 )
                {
                    // Progress is 1 - timeLeft/time. With time 0.25 and 0.1 left, progress is 0.6,
                    // so a move from x=2 to x=3 places the block at 2.6.
                    block.x					= Mathf.Lerp( moveInfo.from.x, moveInfo.to.x, 1.0f - (timeLeft / moveInfo.time ) );
                    if( moveInfo.scaleMove ) {
                        // The sine gives a value from 0 to 1, which blends between the minimum and
                        // maximum squash vectors. The vertical case swaps x and y, so the squash
                        // follows the direction of travel.
                        float scale = Mathf.Sin(moveInfo.timeElapsed * helperTimeCoef  * moveInfo.time) * 0.5f + 0.5f;
                        Vector2 newCoef = Vector2.Lerp(helperVectMin, helperVectMax, scale);
                        block.sx = newCoef.x;
                        block.sy = newCoef.y;
                    }
                }
                if( moveInfo.diry != 0 )
                {
                    block.y					= Mathf.Lerp( moveInfo.from.y, moveInfo.to.y, 1.0f - (timeLeft / moveInfo.time ) );
                    if( moveInfo.scaleMove ) {
                        float scale = Mathf.Sin(moveInfo.timeElapsed * helperTimeCoef  * moveInfo.time) * 0.5f + 0.5f;
                        Vector2 newCoef = Vector2.Lerp(helperVectMin, helperVectMax, scale);
                        block.sx = newCoef.y;
                        block.sy = newCoef.x;
                    }                   
                }

                // Unregistered here and registered again in the next pass, so grid occupancy
                // reflects the new positions.
                block.Unregister();
            }
            foreach( KeyValuePair<BtmBlockBase, MoveInfo> pair in m_movingBlocks )
            {
                block			= pair.Key;
                moveInfo		= pair.Value;
                if( moveInfo.timeLeft <= 0.0f )
                {
                    // Arrived blocks are recorded as grid-aligned at their current state, and
                    // contact-end messages are sent backwards, opposite to the move.
                    m_level.AddActorGridAlignedThisFrame( block, moveInfo.dirx, moveInfo.diry, block.State );
                    block.PropagateContactEndMessage( -moveInfo.dirx, -moveInfo.diry );
                }
                if( block.Standing == false)
                {
                    if (block.CanonRejecting == false)
                    {
                        block.ForceSyncRegister();
                    }
                }
            }
            // Handler areas are refreshed once, before any arrived block asks the handlers for a
            // redirection.
            _updateBlockMoveHandler();
            int fanCount = 0;
            foreach( KeyValuePair<BtmBlockBase, MoveInfo> pair in m_movingBlocks )
            {
                fanCount++;
                block			= pair.Key;
                moveInfo		= pair.Value;
                if( moveInfo.timeLeft <= 0.0f )
                {
                    int	newDirx	= moveInfo.dirx;
                    int	newDiry	= moveInfo.diry;
                    // newDirx and newDiry keep the current direction unless an accepting handler
                    // overwrites them.
                    IBlockMoveHandler moveHandler = _getBlockMoveHandler( block, moveInfo, ref newDirx, ref newDiry );
                    block.OnGridAlignMoveCheck( newDirx, newDiry, false );
                    if( moveHandler != null )
                    {
                        moveHandler.HandleBlockMove( block, newDirx, newDiry );
                    }
                }
            }
            foreach( KeyValuePair<BtmBlockBase, MoveInfo> pair in m_movingBlocks )
            {
                block			= pair.Key;
                moveInfo		= pair.Value;
                if( moveInfo.timeLeft <= 0.0f )
                {
                    // A block that became Standing is snapped exactly onto its target cell and its
                    // entry is removed.
                    if( block.Standing )
                    {
                        block.x		= moveInfo.to.x;
                        block.y		= moveInfo.to.y;
                        _removeMovingBlockDeferred( block );
                    }
                    else
                    {
                        _computeFromTo( ref moveInfo, block );
                        BtmBlockBase stopper 	= null;
		                if( _shouldStopMoves( block, moveInfo, out stopper) )
                        {
                            // The stopper's entry is queued for removal. If the stopper is another
                            // block, this block still continues into its next cell.
                            _removeMovingBlockDeferred( stopper );
                            if(stopper.Group != null)
                            {
                                stopper.Group.PropagateState(BtmBlockBase.eBlockState.BS_Standing);

                            }
                            else
                            {
                                stopper.GoToState(BtmBlockBase.eBlockState.BS_Standing);

                            }
                            if(stopper == block){
                            
                                continue;
                            }
                        }
                        _propagateContinueMove( block, moveInfo );

                        // Overshoot carries into the next cell. With time 0.25 and timeLeft at
                        // -0.03, the new timeLeft is 0.22, so the block starts the next cell 12%
                        // of the way in. Speed stays constant across frame boundaries.
                        moveInfo.timeLeft = moveInfo.time + (moveInfo.timeLeft);
                        if( moveInfo.dirx != 0 )
                        {
                            block.x					= Mathf.Lerp( moveInfo.from.x, moveInfo.to.x, 1.0f - (moveInfo.timeLeft / moveInfo.time ) );
                        }
                        if( moveInfo.diry != 0 )
                        {
                            block.y					= Mathf.Lerp( moveInfo.from.y, moveInfo.to.y, 1.0f - (moveInfo.timeLeft / moveInfo.time ) );
                        }
                    }
                }
                block.ForceSyncTransformWithoutRegisterSync();
            }
        }
        m_bMovingBlockUse		= false;
    }
    
    /// <summary>
    /// Asks the handlers about a block that is not moving, with no MoveInfo and a direction of 0,0.
    /// The accepting handler is then given the direction it chose.
    /// </summary>
    public void ForceCheckHandleMove( BtmBlockBase _block )
    {
        int dirx = 0;
        int diry = 0;
        IBlockMoveHandler blockMoveHandler =_getBlockMoveHandler( _block, null, ref dirx, ref diry );
        if( blockMoveHandler != null ) {
            blockMoveHandler.HandleBlockMove( _block, dirx, diry );
        }
    }
    
    // MovHandler
    private void _updateBlockMoveHandler()
    {
        // Runs once per frame while blocks are moving.
        if( m_blockMoveHandler.Count > 0 )
        {
            for( int i = 0; i < m_blockMoveHandler.Count; ++i )
            {
                IBlockMoveHandler moveHandler = m_blockMoveHandler[i];
                moveHandler.UpdateHandleBlockMoveArea();
            }
        }
    }
    /// <summary>
    /// Queries each handler in order and stops at the first whose CanTriggerMaterialChange returns
    /// true.
    /// </summary>
    private void _checkBlockMaterialChangerHandler( BtmBlockBase blockBase, MoveInfo moveInfo ) {
        if (m_blockMoveHandler.Count > 0) {
            for(int i = 0; i < m_blockMoveHandler.Count; ++i) {
                IBlockMoveHandler moveHandler = m_blockMoveHandler[i];
                if (moveHandler.CanTriggerMaterialChange(blockBase)){
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Every handler is asked, and each acceptance overwrites the direction. The last handler to
    /// accept is returned. With no acceptance, the result is null and the caller's direction is
    /// unchanged.
    /// </summary>
    private IBlockMoveHandler _getBlockMoveHandler( BtmBlockBase blockBase, MoveInfo moveInfo, ref int _dirx, ref int _diry )
    {
        IBlockMoveHandler res = null;
        if( m_blockMoveHandler.Count > 0 )
        {
            int newDirx;
            int newDiry;
            for( int i = 0; i < m_blockMoveHandler.Count; ++i )
            {
                IBlockMoveHandler moveHandler = m_blockMoveHandler[i];
                if( moveHandler.CanHandleBlockMove( blockBase, moveInfo, out newDirx, out newDiry ) )
                {
                    res = moveHandler;
                    _dirx = newDirx;
                    _diry = newDiry;
                }
            }
        }
        return res;
    }
    /// <summary>
    /// Looks at the two cells perpendicular to the move direction. Neighbour[dir,0] is the x offset
    /// and Neighbour[dir,1] the y offset. Each standing block found there gets HandleMoveContinue
    /// before the block itself continues its move.
    /// </summary>
    protected void	_propagateContinueMove( BtmBlockBase _block, MoveInfo _moveInfo )
    {
        int beforeDir;
        int afterDir;
        ActorBase.PerpendicularDirIds(ActorBase.DirIdFromDirxDiry(_moveInfo.dirx, _moveInfo.diry), out beforeDir, out afterDir);
        BtmBlockBase other = _block.Level.GetActorAt(_block.LayerID, _block.GlobalLiID + ActorBase.Neighbour[beforeDir, 1], _block.GlobalCoID + ActorBase.Neighbour[beforeDir, 0]) as BtmBlockBase;
        if (other != null && other.Standing) {
            _block.HandleMoveContinue( other, _moveInfo.dirx, _moveInfo.diry);
        }
        other = _block.Level.GetActorAt(_block.LayerID, _block.GlobalLiID + ActorBase.Neighbour[afterDir, 1], _block.GlobalCoID + ActorBase.Neighbour[afterDir, 0]) as BtmBlockBase;
        if (other != null && other.Standing) {
            _block.HandleMoveContinue( other, _moveInfo.dirx, _moveInfo.diry);
        }
        _block.ContinueMove( _moveInfo.dirx, _moveInfo.diry );
    }
    /// <summary>
    /// Returns false while splitting is being resolved, so the caller knows the group was not
    /// queued. Duplicates are not filtered, so a group queued twice resolves twice.
    /// </summary>
    public bool ResolveSplitting( BtmBlockGroup _group )
    {
        if( m_bResolvingSplitting == true )
        {
            return false;
        }
        m_resolveSplitting.Add( _group );
        return true;
    }
    /// <summary>
    /// The group is queued even when the warning fires.
    /// </summary>
    public void ResolveSticking( BtmBlockGroup _group )
    {
        if( m_resolveStickingIterating == true )
        {
            Debug.LogWarning("Will lead to an error");
        }
        m_resolveSticking.Add( _group );
    }
    #endregion
    #region PipeHandling
    /// <summary>
    /// The actor starts moving against the entrance's end direction, and its step timer is loaded
    /// from the gameplay table. Any arrow left on the pooled record is unbound. The actor is hidden
    /// and told that handling began, and the entrance shakes.
    /// </summary>
    public void	AddPipeHandling( ActorBase _actor, BtmBlockPipeEntrance _blockPipeEntrance )
    {
        PipeHandling info	= null;
        if( m_pipeHandlingPool.Count > 0 )
            info			= m_pipeHandlingPool.Pop();
        else
            info			= new PipeHandling();
        info.itemToHandle				= _actor;
        info.pipe						= _blockPipeEntrance;
        info.dirx						= -_blockPipeEntrance.EndDirectionX;
        info.diry						= -_blockPipeEntrance.EndDirectionY;
        info.lastDirNotNull				= 0;
        info.timeLeftBeforeMovingRef	= m_level.Main.GameplayTable.PipeTimeMove;
        info.timeLeftBeforeMoving		= info.timeLeftBeforeMovingRef;
        info.layer						= _blockPipeEntrance.LayerID;
        info.screen						= _actor.Level.GetScreenAtSafe( _blockPipeEntrance.x, _blockPipeEntrance.y );
        info.screenTransitionning			= false;
        info.directionnalChoiceOccuring		= false;
        info.unbindArrow();
        
        m_pipeHandledActors.Add( info );
        
        _actor.GetIActorHandler().OnHandlingHide();
        _actor.GetIActorHandler().OnHandlingBegin();
        // can be a call per pipe instead of per entering
        _shakePipe( _blockPipeEntrance, info.timeLeftBeforeMovingRef, BtmMain.Instance.GameplayTable.PipeScaleMove, ePipeShakeFeedback.Entrance );
    }

    /// <summary>
    /// Two pipes count as involved when an active travel's current pipe has the same GroupID. A
    /// pipe without a group is never involved.
    /// </summary>
    public bool	IsInvolvedInPipeHandling( BtmBlockPipe _pipe )
    {
        if( _pipe.Group == null )
            return false;
        if( m_pipeHandledActors.Count > 0 )
        {
            foreach( PipeHandling info in m_pipeHandledActors )
            {
                if(  info.pipe.Group != null && info.pipe.GroupID == _pipe.GroupID )
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    public enum ePipeShakeFeedback {
        None = 0,
        Entrance,
        Exit,
        Transition
    }
    
    /// <summary>
    /// Each shake counts as one move on the level. Unless skipped, the pipe's own transform is
    /// reset to unit scale, and its visual base is tweened linearly from the amplitude scale back
    /// to its current scale over _time.
    /// </summary>
    protected void	_shakePipe( BtmBlockPipe _pipe, float _time, float _amplitude, ePipeShakeFeedback _feedback = ePipeShakeFeedback.None, bool _bSkipScaleShake = false )
    {
        m_level.IncreaseMoveCount( 1 );
        m_level.PipeShake( _pipe );
        if( _bSkipScaleShake == false ) {
            _pipe.transform.localScale	= StartShakeScale;
            AmplitudeShakeScale.x		= _amplitude;
            AmplitudeShakeScale.y		= _amplitude;
            GameObject pipeBase			= _pipe.VisualBase.gameObject;
            Hashtable args				= new Hashtable();
            args.Add( "scale", AmplitudeShakeScale );
            args.Add( "easetype",  iTween.EaseType.linear);
            args.Add( "time",  _time );
            iTween.ScaleFrom( pipeBase, args );
        }
        
        if( _feedback != ePipeShakeFeedback.None ) {
            switch( _feedback ) {
            case ePipeShakeFeedback.Entrance:
                Manager.feedback.play( Manager.feedback.blockFeedbackBank.pipeIn, _pipe.getScreen(), _pipe.position, _pipe );
                break;
            case ePipeShakeFeedback.Transition:
                Manager.feedback.play( Manager.feedback.blockFeedbackBank.pipeTransition, _pipe.getScreen(), _pipe.position, _pipe );
                break;
            case ePipeShakeFeedback.Exit:
                Manager.feedback.play( Manager.feedback.blockFeedbackBank.pipeOut, _pipe.getScreen(), _pipe.position, _pipe );
                break;
            };
        }
    }
    
    /// <summary>
    /// For each active travel, the step waits while the pipe is not standing, while the camera
    /// transition runs, or while a direction choice is pending. When the timer expires, neighbours
    /// are searched in direction-index order, skipping the direction the actor came from. The first
    /// connecting pipe wins. Without one, the actor exits if the pipe allows it, and otherwise the
    /// direction is reversed.
    /// </summary>
    protected void _updatePipeHandledActor()
    {
        if( m_pipeHandledActors.Count > 0 )
        {
            foreach( PipeHandling info in m_pipeHandledActors )
            {
                if( info.pipe.Standing == false ) {
                    // Waiting for the standing
                }
                else if( !info.screenTransitionning && !info.directionnalChoiceOccuring )
                {
                    // This timer uses Unity's Time.deltaTime.
                    info.timeLeftBeforeMoving -= Time.deltaTime;
                    if( info.timeLeftBeforeMoving <= 0.0f )
                    {
                        info.timeLeftBeforeMoving = info.timeLeftBeforeMovingRef;
                        
                        // When the actor travels right (1,0), the opposite direction is left,
                        // which is the cell it came from, so that cell is never chosen as the next
                        // pipe.
                        int oppositeDirIdx = ActorBase.OppositeDirId( ActorBase.DirIdFromDirxDiry(info.dirx, info.diry) );
                        bool newPipeFound = false;
                        for( int dirIdx = 0; dirIdx < 4; dirIdx++ )
                        {
                            if( oppositeDirIdx == dirIdx && dirIdx >= 0 )
                                continue;
                            if( info.pipe.CanConnectFromDir( dirIdx ) )
                            {
                                int	neighbourX = ActorBase.Neighbour[dirIdx, 0];
                                int	neighbourY = ActorBase.Neighbour[dirIdx, 1];
                                int	liid = info.pipe.GlobalLiID + neighbourY;
                                int	coid = info.pipe.GlobalCoID + neighbourX;
                                BtmBlockPipe nextPipe		= m_level.GetActorAt( info.layer, liid, coid ) as BtmBlockPipe;
                                // Both pipes must accept the connection: the current pipe towards
                                // dirIdx, and the next pipe from the opposite side.
                                if( nextPipe != null && nextPipe.CanConnectFromDir( ActorBase.OppositeDirId( dirIdx ) ) )
                                {
                                    newPipeFound			= true;
                                    // The horizontal direction is saved before it is replaced.
                                    // When the actor goes right and then turns down,
                                    // lastDirNotNull becomes 1.
                                    if( info.dirx != 0 )
                                        info.lastDirNotNull = info.dirx;
                                    
                                    info.dirx				= neighbourX;
                                    info.diry				= neighbourY;
                                    info.pipe				= nextPipe;
                                    break;
                                }
                            }
                        }
                        
                        if( newPipeFound )
                        {
                            _shakePipe( info.pipe, info.timeLeftBeforeMovingRef, BtmMain.Instance.GameplayTable.PipeScaleMove, ePipeShakeFeedback.Transition );
                            BtmLevelScreen screen	= info.pipe.Level.GetScreenAtSafe( info.pipe.x, info.pipe.y );
                            // Entering a pipe on another screen recentres the camera and pauses
                            // stepping until the camera is idle.
                            if( screen != info.screen )
                            {
                                info.screen			= screen;
                                float centerx		= 0.0f;
                                float centery		= 0.0f;
                                screen.GetCenterPos( out centerx, out centery );
                                BtmMain.Instance.MainCamera.CenterOnItemWithScreenTickness( BtmCamera.eFollowType.GlobalBoundsOrNulScreens, info.pipe.Level, centerx, centery, BtmMain.Instance.GameplayTable.CameraScreenSpeedTransition );
                                info.screenTransitionning = true;
                            }
                        }
                        else if( info.pipe.CanBeExited() )
                        {
                            // The actor is placed one cell beyond the last pipe in the direction
                            // of travel.
                            info.itemToHandle.x		= info.pipe.x + info.dirx * 1.0f;
                            info.itemToHandle.y		= info.pipe.y + info.diry * 1.0f;
                            m_pipeHandledActorsEnded.Add( info );
                            // lastDirNotNull is passed as the horizontal direction when set, and
                            // dirx is used otherwise. diry is always the final vertical direction.
                            info.itemToHandle.GetIActorHandler().OnHandlingEnd( info.lastDirNotNull != 0 ? info.lastDirNotNull : info.dirx, info.diry );
                            info.itemToHandle.GetIActorHandler().OnHandlingShow();
                            _shakePipe( info.pipe, info.timeLeftBeforeMovingRef, BtmMain.Instance.GameplayTable.PipeScaleMove, ePipeShakeFeedback.Exit, true);
                        }
                        else
                        {
                            info.directionnalChoiceOccuring = true;
                        }
                    }
                }
                else if( info.screenTransitionning )
                {
                    if( info.pipe.Level.Main.MainCamera.Idle() )
                    {
                        info.screenTransitionning = false;
                    }
                }
                else if( info.directionnalChoiceOccuring )
                {
                    // The direction is reversed: travel (1,0) becomes (-1,0). The next search then
                    // skips the new opposite, so the actor may head back through the pipe it came
                    // from.
                    int oppositeDirIdx = ActorBase.OppositeDirId( ActorBase.DirIdFromDirxDiry(info.dirx, info.diry) );
                    if( oppositeDirIdx >= 0 )
                    {
                        info.dirx = ActorBase.Neighbour[oppositeDirIdx, 0];
                        info.diry = ActorBase.Neighbour[oppositeDirIdx, 1];
                        info.unbindArrow();
                        _shakePipe( info.pipe, info.timeLeftBeforeMovingRef, BtmMain.Instance.GameplayTable.PipeScaleMove, ePipeShakeFeedback.Transition );
                        info.directionnalChoiceOccuring = false;
                    }
                }
            }

            // Finished records lose their arrow, go back to the pool and leave the active list,
            // all after enumeration has ended.
            if( m_pipeHandledActorsEnded.Count > 0 )
            {
                foreach( PipeHandling info in m_pipeHandledActorsEnded )
                {
                    info.unbindArrow();
                    m_pipeHandlingPool.Push( info );
                    m_pipeHandledActors.Remove( info );
                }
                m_pipeHandledActorsEnded.Clear();
            }
        }
    } 
    #endregion

    #region Event handling
    /// <summary>
    /// Subscribes to static events; Dispose undoes each of these subscriptions.
    /// </summary>
    private void		registerCallbacks()
    {
        BtmBlockTrigger.onPlayerTrigger += onTrigger;
        BtmRewind.onRewindLoadBegin += onRewindLoadBegin;
        BtmRewind.onRewindLoadEnd += onRewindLoadEnd;
    }
        
    private void unregisterCallbacks()
    {
        BtmBlockTrigger.onPlayerTrigger -= onTrigger;
        BtmRewind.onRewindLoadBegin -= onRewindLoadBegin;
        BtmRewind.onRewindLoadEnd -= onRewindLoadEnd;
    }
    /// <summary>
    /// Only the two camera-lock event types change anything, by toggling whether the camera may
    /// centre.
    /// </summary>
    private void onTrigger(TriggerEventType _eventType, Psychobot _player)
    {
        switch (_eventType)
        {
            case TriggerEventType.LockCameraMove:
            {
                BtmMain.Instance.MainCamera.CenteringAllowed = false;
                break;
            }
            case TriggerEventType.UnlockCameraMove:
            {
                BtmMain.Instance.MainCamera.CenteringAllowed = true;
                break;
            }
            default: 
                break;
        }
    }
    #endregion

    #region Rewind
    /// <summary>
    /// Clears the movement lists, the moving-block dictionary and the pipe travels, then resets
    /// every group and pools it. Auto-remove is off while looping over m_groups, which avoids
    /// changing the list during the loop, and the list is cleared afterwards.
    /// </summary>
    private void onRewindLoadBegin()
    {
        m_attractedBlocks.Clear();
        m_slidingBlocks.Clear();
        m_fallingBlocks.Clear();
        m_flyingBlocks.Clear();
        m_movingBlocks.Clear();
        m_pipeHandledActors.Clear();
        for (int i = 0; i < m_groups.Count; ++i)
        {
            _deleteBlockGroup(m_groups[i], true, false);
        }
        m_groups.Clear();
    }

    /// <summary>
    /// Group membership is rebuilt by the level once the rewound state has loaded.
    /// </summary>
    private void	onRewindLoadEnd()
    {
        m_level.CheckGroupAffect();
    }
    #endregion

    #region Psychobot moving group
    /// <summary>
    /// Decides whether _fromBlock can move in a direction while carrying its group and everything
    /// that group pushes. It first grows a list of the group and the blocks it pushes, then looks
    /// for an obstacle. On success the collected blocks join the group, which resolves splitting
    /// when it next stands. A failure sets the group's fly speed to zero.
    /// </summary>
    public bool PropagateGroupForMove( BtmBlockBase _fromBlock, BtmBlockBase.eBlockState _moveSate, int _dirx, int _diry, bool _bGravity )
    {
        ActorBase hindrance = null;
        BtmBlockBase shieldBlock = null;
        // A cloud block can never fall under gravity.
        bool cloud = _fromBlock.Material == eMaterial.Cloud;
        if (cloud && _bGravity)
        {
            //Un cloud ne peut pas tomber avec la gravité
            return false;
        }
        // Group not initialize normaly
        if( _fromBlock.State == BtmBlockBase.eBlockState.BS_RejectAppearing )
            return false;

        // A block without a group, or alone in its group, only checks the cell ahead. It can move
        // when that cell is empty, or when the hindrance already has the same direction and state.
        // A hindrance with the Psychobot ID gets a shield impulse either way.
        if( _fromBlock.Group == null || _fromBlock.Group.Count == 1 )
        {
            hindrance					= _fromBlock.GetSomethingInDir( _dirx, _diry, true );
            if( hindrance != null && hindrance.ID == PsychobotID )
            {
                ((Psychobot)hindrance).Shield.Impulse( _fromBlock, false );
            }
            return hindrance == null || BtmBlockBase.SameDirAndState( hindrance, _moveSate, _dirx, _diry );
        }

        propagatedGroup.Clear();
        BtmBlockBase block;
        _fromBlock.Group.AddMembersToList( ref propagatedGroup );
        int countLoop;
        int count = propagatedGroup.Count;
        BtmBlockBase neighbour = null;
        Psychobot thePsychobot = null;
        // Each pass scans the blocks known at the pass start and adds at most one pushed
        // neighbour, together with its whole group, before rescanning. The loop ends when a pass
        // adds nothing. For example, a chain A pushes B, B pushes C takes three passes: B is
        // added, then C, then nothing.
        do
        {
            countLoop = count;
            for( int j = 0; j < countLoop; ++j )
            {
                block = propagatedGroup[j];
                neighbour = block.GetBlockInDir( _dirx, _diry );
                if (neighbour == null)
                    continue;
                // Rejected blocks that are still appearing, and cloud blocks pushed by a non-cloud
                // block, are never added to the chain.
                if( neighbour.State == BtmBlockBase.eBlockState.BS_RejectAppearing)
                    continue;
                if (neighbour.Material == eMaterial.Cloud && _fromBlock.Material != neighbour.Material)
                {
                    continue;
                }
                if( neighbour.IsConsideredAsStatic() == false)
                {
                    if (cloud == false || neighbour.Material == _fromBlock.Material)
                    {
                        // We don't want the already prepropagated just because one block would want to be pushed same dir than its friends
                        if( neighbour.Dirx != _dirx || neighbour.Diry != _diry )
                        {
                            if( propagatedGroup.Contains( neighbour ) == false )
                            {
                                if( neighbour.Group != null && neighbour.State != _moveSate )
                                    neighbour.Group.AddMembersToList( ref propagatedGroup );
                                else if( neighbour.State != _moveSate )
                                    propagatedGroup.Add( neighbour );
                                break;
                            }
                        }
                    }
                }
            }
            count = propagatedGroup.Count;
        }
        while( countLoop != count ) ;
        // First pass on conditions for moving
        hindrance = null;
        // The first blocking condition found ends the scan. Conditions are a static member, a
        // magnet-standing member on a downward move, or something ahead that cannot be ignored.
        for( int j = 0; j < propagatedGroup.Count; ++j )
        {
            block			= propagatedGroup[j];
            if( block.IsConsideredAsStatic() == true)
            {
                hindrance	= block;
                break;
            }
            if (_diry == -1 &&
                block.State == BtmBlockBase.eBlockState.BS_MagnetStanding)
            {
                hindrance = block;
                break;
            }
            hindrance		= block.GetSomethingInDir( _dirx, _diry, true );

            if( hindrance == null )
                continue;

            // A Psychobot ahead does not block. Its shield impulse is applied only if no other
            // hindrance is found, and then the Psychobot itself becomes the hindrance checked
            // below.
            if( hindrance.ID == PsychobotID )
            {
                thePsychobot		= (Psychobot)hindrance;
                shieldBlock		= block;
                hindrance		= null;
            }
            else
            {
                if( hindrance != null && hindrance.IsConsideredAsStatic() && hindrance.ID != PsychobotID )
                {
                    break;
                }
                BtmBlockBase blockHindrance	= hindrance as BtmBlockBase;
                // Obstacles are ignored when they already move in the same direction, when they
                // are clouds entered by a non-cloud block, or when they belong to the chain
                // itself.
                if( blockHindrance != null && blockHindrance.Dirx == _dirx && blockHindrance.Diry == _diry )
                {
                // We skip if it has the same dir as _moved
                    hindrance = null;
                }
                // We n'empêche JAMAIS une unité non-cloud d'entrer dans un cloud mais le cloud dans une unité non-cloud peut les entraîner
                else if (blockHindrance != null && blockHindrance.Material == eMaterial.Cloud && _fromBlock.Material != blockHindrance.Material)
                {
                    hindrance = null;
                }
                else if( propagatedGroup.Contains( blockHindrance ) )
                {
                    hindrance = null;
                }
                else
                {
                    break;
                }
            }
        }
        if( hindrance == null && shieldBlock != null && thePsychobot != null)
        {
            thePsychobot.Shield.Impulse( shieldBlock, false );
            hindrance		= thePsychobot;
        }
        // Moving is allowed when nothing blocks, or when the hindrance already moves the same way
        // in the requested state.
        if( hindrance == null || BtmBlockBase.SameDirAndState( hindrance, _moveSate, _dirx, _diry ) )
        {
            _fromBlock.Group.AddListToGroup( propagatedGroup );
            _fromBlock.Group.ResolveSplittingOnNextStand();
            _fromBlock.Group.TimeFlySpeed = _fromBlock.GetFlyingTime();
            return true;
        }
        else
        {
            _fromBlock.Group.TimeFlySpeed = 0.0f;
        }
        return false;
    }

    /// <summary>
    /// Keeps one queued magnet move per block, and ignores requests for a block whose group already
    /// has one queued. With _bPriorityToChangeDir, the queued direction is replaced when it differs
    /// from the block's current direction. Otherwise the first request stands.
    /// </summary>
    public void		MagnetMoveDeffered( BtmBlockBase _block, int _dirx, int _diry, bool _bPriorityToChangeDir )
    {
        MoveInfo moveInfo	= null;
        for( int i = 0; i < m_defferedMagnetMovesTriggering.Count; ++i )
        {
            moveInfo		= m_defferedMagnetMovesTriggering[i];
            if( moveInfo.block == _block )
            {
                if( _bPriorityToChangeDir && (moveInfo.block.Dirx != _dirx || moveInfo.block.Diry != _diry) )
                {
                    moveInfo.dirx = _dirx;
                    moveInfo.diry = _diry;
                }
                return;
            }
            else if( moveInfo.block.Group != null && moveInfo.block.Group == _block.Group )
            {
                return;
            }
        }
        moveInfo		= _createMoveInfo();
        moveInfo.block	= _block;
        moveInfo.dirx	= _dirx;
        moveInfo.diry	= _diry;
        m_defferedMagnetMovesTriggering.Add( moveInfo );
    }

    /// <summary>
    /// Each queued MoveInfo goes back to the pool right after its block is triggered.
    /// </summary>
    private void	_defferedMagnetMovesTriggering()
    {
        if( m_defferedMagnetMovesTriggering.Count > 0 )
        {
            for( int i = 0; i < m_defferedMagnetMovesTriggering.Count; i++ )
            {
                MoveInfo _moveInfo = m_defferedMagnetMovesTriggering[i];
                
                _moveInfo.block.MagnetMoveDeffered( _moveInfo.dirx, _moveInfo.diry );
                _releaseMoveInfo( ref _moveInfo );
            }
            m_defferedMagnetMovesTriggering.Clear();
        }
    }

    /// <summary>
    /// In edit mode the switch icons toggle their question-mark display once every
    /// TimeBetweenIconSwap seconds. When the display toggles, the timer restarts at zero, so any
    /// overshoot is dropped.
    /// </summary>
    private void	_updateEditMode()
    {
        if (m_switchIcons.Count > 0)
        {
            timeBetweenSwap += Time.deltaTime;
            if (timeBetweenSwap > TimeBetweenIconSwap)
            {
                showInterrogationMark = !showInterrogationMark;
                timeBetweenSwap = 0.0f;
            }
            foreach (SwitchIcon switchIcon in m_switchIcons)
            {
                switchIcon.UpdateIconEditor(showInterrogationMark);
            }
        }
    }
    #endregion

    #region Editor
    /// <summary>
    /// Switch icons updated only while the level is in edit mode, through _updateEditMode.
    /// </summary>
    private List<SwitchIcon> m_switchIcons = new List<SwitchIcon>(10);
    private bool showInterrogationMark = false;
    private float timeBetweenSwap = 0.0f;
    private float TimeBetweenIconSwap = 1.0f;
    /// <summary>
    /// A null icon is ignored, and an icon already registered is not added twice.
    /// </summary>
    internal void	AddEditorSwitchIconUpdate( SwitchIcon switchIcon )
    {
        if( switchIcon != null && m_switchIcons.Contains( switchIcon ) == false )
        {
            m_switchIcons.Add( switchIcon );	
        }
    }
    internal void	RemoveEditorSwitchIconUpdate( SwitchIcon switchIcon )
    {
        if( switchIcon != null )
        {
            m_switchIcons.Remove( switchIcon );
        }
    }
    #endregion
}
