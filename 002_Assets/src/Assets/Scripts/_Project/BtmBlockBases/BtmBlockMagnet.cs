/*
 * Runs a magnet block that casts a beam along its Direction, finds the first actor in that line
 * that the filters do not skip, tells that actor it touches a magnet beam, and pulls standing
 * attractable blocks back toward the magnet. The block also acts as a block-move handler:
 * UpdateHandleBlockMoveArea and LateUpdateManaged both recompute m_trailDirX/Y and the area
 * target, and CanHandleBlockMove then redirects blocks moving inside that area. _attract records
 * the pulled block in m_blockHandled, and _setReachedActor keeps the reached actor, the area
 * target and the shield feedback in step with each other. TacUpdate pulses the sprite scale, and
 * _updateCircleTrailAndFeedback drives the trail and the looping sound from the reached block's
 * state.
 */
using UnityEngine;
using Perlin;


public class BtmBlockMagnet : BtmBlockBase, IBlockMoveHandler {
	
	//Constantes
	public const float SinSpeed = 5f;
	public const float SinAmplitude = 0.03f;
	public const float CosAmplitude = 0.02f;
	#region EditorProperties

	[BtmEditorData( "Direction", "Direction of the activation",typeof(ActorBase.GenericDirectionFilter) )]
	public eDirection Direction
	{ 
		get
		{
			return m_direction;
		}
		set
		{
			if( m_direction != value )
			{
				m_direction = value;
				_onDirectionChanged();
			}
		}
	}
	#endregion
	
	#region Fields
	public tk2dAnimatedSprite	m_orientationSprite;
	public OnBecameVisibleProxy VisibilityProxy;
	public CircleTrailItem CircleTrailItemPrefab;
	
	protected ActorBase m_reachedActor;
	protected BtmBlockBase m_reachedBlock;
	protected CircleTrail m_circleTrail;
	protected int m_trailDirX;
	protected int m_trailDirY;
	private FeedbackManager.LoopInstance m_feedbackLoopH;
	private FeedbackManager.LoopInstance m_feedbackBlockShieldH;
	
	[HideInInspector]
	[SerializeField]
	protected eDirection m_direction;
	
	/// <summary>
	/// Scale the pulse oscillates around; _onDirectionChanged sets it so that West and East mirror
	/// the sprite on one axis.
	/// </summary>
	protected Vector3 m_baseScale = Vector3.one;
	protected Vector3 m_shakeScale = Vector3.one;
	
	/// <summary>
	/// Set to 5 while a block is being attracted and back to 1 otherwise, in
	/// _updateCircleTrailAndFeedback.
	/// </summary>
	public float SinSpeedFactor = 1f;
	
	private ActorBase m_areaTargetActor;
	private BtmBlockBase m_blockHandled;

	/// <summary>
	/// Compared against actor IDs in _filterReachedActor.
	/// </summary>
	private static int PsychobotID = 16;
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Recomputes the beam direction and the area target on its own, without touching
	/// m_reachedActor or any contact state.
	/// </summary>
	void IBlockMoveHandler.UpdateHandleBlockMoveArea()
	{
		int dirID = (int)m_direction;
		m_trailDirX = ActorBase.Neighbour[dirID,0];
		m_trailDirY = ActorBase.Neighbour[dirID,1];			
		
		m_areaTargetActor = m_level.GetFirstActorInDirection( GlobalLiID, GlobalCoID, m_trailDirX, m_trailDirY, null, 0, _filterReachedTargetActor , true, false, null );
	}
	
	bool IBlockMoveHandler.CanTriggerMaterialChange( BtmBlockBase _block )
	{
		return false;
	}
	
	/// <summary>
	/// A block is in the area when it is the area target, or when its offset from the magnet has
	/// the same sign as the target's offset on each axis and is no larger in magnitude. For
	/// example, with the target at offset (4,0), a block at (2,0) passes (2*4&gt;=0, 4&lt;=16,
	/// 0&lt;=0); a block at (2,1) fails because 1&lt;=0 is false; a block at (-2,0) fails because
	/// -8&lt;0. A block in the area is told to move opposite to the beam, toward the magnet.
	/// </summary>
	bool IBlockMoveHandler.CanHandleBlockMove( BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry )
	{
		bool bIsInArea = false;
		if( _block.CanMagnetAttract( m_direction ) )
		{
			if( m_areaTargetActor == _block )
			{
				bIsInArea = true;
			}
			else if( m_areaTargetActor != null )
			{
				int targetx = m_areaTargetActor.GlobalCoID - GlobalCoID;
				int targety = m_areaTargetActor.GlobalLiID - GlobalLiID;
				
				int blockx = _block.GlobalCoID - GlobalCoID;
				int blocky = _block.GlobalLiID - GlobalLiID;
				
				if( blockx * targetx >= 0 && blocky * targety >= 0 && blockx*blockx <= targetx*targetx && blocky*blocky <= targety*targety )
				{
					bIsInArea = true;	
				}
			}
		}
		if( bIsInArea )
		{
			_dirx = -m_trailDirX;
			_diry = -m_trailDirY;
		}
		else
		{
			_dirx = 0;
			_diry = 0;
		}
		return bIsInArea;
	}
	
	void IBlockMoveHandler.HandleBlockMove( BtmBlockBase _block, int _dirx, int _diry )
	{
		// Only acts on the direction that CanHandleBlockMove returned, which is the reverse of the
		// beam; attraction here is requested with direction-change priority.
		if( m_trailDirX == -_dirx && m_trailDirY == -_diry )
		{
			_attract(_block,true);			
		}		
	}
	
	public  override void Start()
	{
		base.Start();
		VisibilityProxy.Register(OnBecameVisibleProxy,OnBecameInvisibleProxy);
		m_circleTrail = new CircleTrail( this, CircleTrailItemPrefab );
		m_circleTrail.DensityDrawing = true;
		_updateCircleTrailParams();
		// Registration with the block manager happens only in play mode, so in the editor
		// LateUpdateManaged never runs and no block is pulled.
		if(m_level != null && !m_level.IsInEditMode())
		{
			m_level.BlockManager.AddToLateUpdateManaged( this );
			m_level.BlockManager.AddBlockMoveHandler( this );					
		}
	}
	protected void OnBecameVisibleProxy()
	{
		enabled = true;
	}
		
	protected void OnBecameInvisibleProxy()
	{
		enabled = false;
	}
	
	protected override void TacUpdate()
	{
		// sinVal ranges over [-1,1], so cosVal = 1 - sinVal ranges over [0,2]. After scaling, the
		// x offset lies in [-0.03,0.03] and the y offset in [0,0.04].
		float sinVal = Mathf.Sin( Time.time * SinSpeed * SinSpeedFactor );
		float cosVal = 1f - sinVal;
		sinVal *= SinAmplitude;
		cosVal *= CosAmplitude;
		m_shakeScale.x = m_baseScale.x + sinVal;
		m_shakeScale.y = m_baseScale.y + cosVal;		
		m_orientationSprite.scale = m_shakeScale;
		if( m_blockHandled != null )
		{
			// The handled block pulses around unit scale with the same offsets as the magnet
			// sprite.
			m_blockHandled.sx = 1f + sinVal; 
			m_blockHandled.sy = 1f + cosVal;
		}		
	}
	
	protected void _onDirectionChanged()
	{
		// The animation is looked up by the direction turned into a single bit (1 << index).
		m_orientationSprite.Play( AnimLinkDictionnary[ 1 << (int)m_direction ] );
		Vector3 newAngles = m_orientationSprite.transform.localEulerAngles;
		
		switch( m_direction )
		{
			case eDirection.North:
				newAngles.z = 0;
				m_baseScale = new Vector3( 1, 1, 1 );
				break;
			case eDirection.South:
				newAngles.z = 0;
				m_baseScale = new Vector3( 1, 1, 1 );
				break;
			case eDirection.West:
				newAngles.z = 90;
				m_baseScale = new Vector3( -1, 1, 1 );
				break;
			case eDirection.East:
				newAngles.z = -90;
				m_baseScale = new Vector3( 1, -1, 1 );
				break;
			// Any other direction only resets the rotation and keeps the previous base scale.
			default:
				newAngles.z = 0;
				break;
		}
		m_orientationSprite.scale = m_baseScale;
		
		m_orientationSprite.transform.localEulerAngles = newAngles;
		
	}
	
	private void	_attract( BtmBlockBase _block, bool _bPriorityToChangeDir )
	{
		_setBlockHandled( _block );
		_block.MagnetMove( -m_trailDirX, -m_trailDirY, _bPriorityToChangeDir );		
	}
	
	public override float	EvalutateDistance( AudioNode _node )
	{
		// Off-screen, or with no attraction loop playing and no reached actor, the result is
		// float.MaxValue. Otherwise it is the node's distance to a trail that runs 100 units along
		// Direction from the block.
		if( m_level == null || !m_level.CurrentScreen.Contains( x, y ) )
		{
			return float.MaxValue;
		}
		
		Psychobot pbot = m_level.Main.MainPlayer;
		float dist;
		
		if( m_feedbackLoopH != null && m_reachedActor != null )
		{
			dist = ActorBase.DistanceFromTrail(	_node, x, y, 
												x + (100 * Neighbour[(int)Direction,0] ), 
												y + (100 * Neighbour[(int)Direction,1] ),
												Direction, pbot	);			
		}
		else
		{
			dist = float.MaxValue;
		}
		return dist;
	}
	
	public override bool IsEditorOrientable()
	{
		return true;
	}
	
	public override void	OnEditorOrientate( int _dirx, int _diry )
	{
		int dirId = ActorBase.DirIdFromDirxDiry( _dirx, _diry );
		// Goes through the Direction setter so that the sprite animation, rotation and scale are
		// refreshed.
		this.Direction = (eDirection)dirId;
	}
	
	public override void LateUpdateManaged()
	{
		// A reached actor that has died is dropped first, which ends its beam contact before the
		// new beam is cast.
		_checkReachedActorIsAlive();
		int dirID = (int)m_direction;
		m_trailDirX = ActorBase.Neighbour[dirID,0];
		m_trailDirY = ActorBase.Neighbour[dirID,1];			
		
		ActorBase reached = m_level.GetFirstActorInDirection( GlobalLiID, GlobalCoID, m_trailDirX, m_trailDirY, null, 0, _filterReachedActor , true, false, null );
		
		if( reached != null )
		{
			// A moving block that crosses the beam between the magnet and the reached actor
			// becomes the target, unless the filter would skip it, in which case the reached actor
			// is used.
			ActorBase target = m_level.BlockManager.GetMovingBlockCrossing( this.x, this.y, reached.x, reached.y, true );			
			
			if( target != null && _filterReachedActor(target) )
			{
				target = null;
			}
			
			
			if( target == null )
			{
				target = reached;
			}			
			
			if( target != null )
			{
				float cx,cy;
				target.RayCastCollider( x, y, m_trailDirX, m_trailDirY, out cx, out cy );
				
				// The contact notice goes to the reached actor, not to the crossing block.
				reached.OnElementContact( this, eElement.MagnetBeam,m_trailDirX, m_trailDirY );				
			}
			
			BtmBlockBase block = reached as BtmBlockBase;
			// Only a standing block that accepts attraction in this direction is pulled. _attract
			// runs before _setReachedActor, so that same call can already start the shield
			// feedback for the block.
			if( block != null && block.CanMagnetAttract(m_direction) && block.Standing )
			{
				_attract(block,false);
			}			
			
			
			
		}
		_setReachedActor( reached );
		_updateCircleTrailAndFeedback();
	}
	
	private void	_updateCircleTrailParams()
	{
		if( null != m_circleTrail )
		{
			m_circleTrail.UseTargetScaleFactor = true;
			m_circleTrail.DrawTwice( 0.25f );			
			m_circleTrail.SetParams(
					BtmGameplayTable.Current.MagnetNumTrailItemPerCell,
					BtmGameplayTable.Current.MagnetShiftSpeed,
					BtmGameplayTable.Current.MagnetMinMaxScale,
					BtmGameplayTable.Current.MagnetMinMaxScaleOffset,
					BtmGameplayTable.Current.MagnetMinMaxScaleOffsetSpeeds,
					null
					);
		}
	}
	
	protected void	_updateCircleTrailAndFeedback()
	{
		bool bHandleFeedback = false;
		
		// The trail shows while the reached block is shaking toward the magnet, is
		// magnet-standing, or is flying back against the beam (its Dirx/Diry equal minus the trail
		// direction).
		if( m_reachedBlock != null && m_reachedBlock.CanMagnetAttract( m_direction ) )
		{
			if( m_reachedBlock.State == BtmBlockBase.eBlockState.BS_ShakeAttracting ||
				m_reachedBlock.State == BtmBlockBase.eBlockState.BS_MagnetStanding ||
			   (m_reachedBlock.State == BtmBlockBase.eBlockState.BS_MagnetFlying &&
				m_reachedBlock.Dirx == -m_trailDirX && m_reachedBlock.Diry == -m_trailDirY )
			   )
			{
				SinSpeedFactor = 5;
				m_circleTrail.Show();
				bHandleFeedback = true;
				m_circleTrail.SetTarget( m_reachedBlock, 0, 0, 0, 0 );				
			}
			else
			{
				SinSpeedFactor = 1;
				m_circleTrail.Hide( false );
			}
		}
		else
		{
			SinSpeedFactor = 1;
			m_circleTrail.Hide( false );
		}
		
		// The attract sound is started once and kept in m_feedbackLoopH until the condition is
		// lost. EvalutateDistance also reads that handle.
		if( bHandleFeedback && m_feedbackLoopH == null )
		{
			m_feedbackLoopH = Manager.feedback.play( FeedbackBank.block.magnetAttract,
													getScreen(),
													position, this );
		}
		else if( !bHandleFeedback && m_feedbackLoopH != null )
		{
			Manager.feedback.stop( ref m_feedbackLoopH );
		}
		
		m_circleTrail.Update();
	}
	
	/// <summary>
	/// Defers to _filterReachedActor, except that an unfiltered AlwaysStatic actor stops the search
	/// at once.
	/// </summary>
	protected bool	_filterReachedTargetActor( ActorBase _actor )
	{
		bool bFiltered = _filterReachedActor( _actor );
		if( !bFiltered && _actor.AlwaysStatic ) 
		{
			return false;
		}		
		if( _actor.LayerID == BtmLayer.eBtmLayerType.BLT_Physics )
		{
			BtmBlockBase block = _actor as BtmBlockBase;
			if( block.State == BtmBlockBase.eBlockState.BS_RejectAppearing )
			{
				return true;	
			}
		}
		return bFiltered;
	}
	
	/// <summary>
	/// Returning true lets the beam pass through the actor. That happens for dead actors, portals,
	/// fences and physics blocks that are reject-appearing. An actor whose ID matches PsychobotID
	/// is sent beam contact here and is also passed through, so this filter has side effects each
	/// time a search runs.
	/// </summary>
	protected bool	_filterReachedActor( ActorBase _actor )
	{		
		if( !_actor.isAlive )
		{
			return true;
		}
		else if( _actor.ID == PsychobotID )
		{
			_actor.OnElementContact( this, eElement.MagnetBeam, m_trailDirX, m_trailDirY );			
			return true;
		}
		else if( _actor.ID == BtmBlockPalette.PortalID )
		{
			return true;
		}
		else if( _actor.Material == eMaterial.Fence ) //Fences are not blocking
		{
			return true; 
		}
		else if( _actor.LayerID == BtmLayer.eBtmLayerType.BLT_Physics )
		{
			BtmBlockBase block = _actor as BtmBlockBase;
			if( block.State == BtmBlockBase.eBlockState.BS_RejectAppearing )
			{
				return true;	
			}
		}
		return false;
	}
	
	private void _checkReachedActorIsAlive()
	{
		if( m_reachedActor != null && !m_reachedActor.isAlive )
		{
			_setReachedActor( null );	
		}		
	}
	
	protected void	_setReachedActor( ActorBase other )
	{
		// A dead actor counts as null, so contact is never kept on it.
		if( other != null && !other.isAlive )
		{
			other = null;
		}
		if( m_reachedActor != other )
		{
			if( m_reachedActor != null )
			{
				// Ends contact on the previous actor only when the reached actor actually changes,
				// so contact is not restarted every frame.
				m_reachedActor.OnElementContactEnd( this, eElement.MagnetBeam); 
			}
			
			m_reachedActor = other;			
			m_reachedBlock = other as BtmBlockBase;			
		}
		
		
		// The area target is overwritten on every call, so the move-handler area always follows
		// the latest beam result.
		m_areaTargetActor = other;
		_checkAttractionFeedback();
	}
	
	/// <summary>
	/// Changing the handled block stops the previous block's shield effect. The new block's effect
	/// is started in _checkAttractionFeedback.
	/// </summary>
	private void _setBlockHandled( BtmBlockBase _block )
	{
		if( m_blockHandled != _block )
		{
			if( m_feedbackBlockShieldH != null )
			{
				m_feedbackBlockShieldH.Unattach();
				Manager.feedback.stop( ref m_feedbackBlockShieldH );
			}
		}
		m_blockHandled = _block;
	}
	
	
	private void _checkAttractionFeedback()
	{
		// The handled block is kept only while it is still the actor the beam reaches.
		if( m_reachedActor != m_blockHandled )
		{
			m_blockHandled = null;
		}
		
		if( m_blockHandled != null && m_feedbackBlockShieldH == null )
		{
			m_feedbackBlockShieldH = Manager.feedback.play( FeedbackBank.block.blockMagnetAttracted, 
														m_blockHandled.getScreen(), 
														m_blockHandled.position,
														m_blockHandled );	
			// The effect follows the block's visuals with a small offset toward the camera.
			m_feedbackBlockShieldH.AttachTo( m_blockHandled.VisualBase.transform, new Vector3( 0, 0, -0.08f ) );		
			m_feedbackBlockShieldH.particle.scale = new Vector3( 1, 1, 0 );
			m_feedbackBlockShieldH.particle.ForceRestart( false );
		}
		
		if( m_blockHandled == null && m_feedbackBlockShieldH != null )
		{
			m_feedbackBlockShieldH.Unattach();
			Manager.feedback.stop( ref m_feedbackBlockShieldH );
		}
	}


	#endregion
}
