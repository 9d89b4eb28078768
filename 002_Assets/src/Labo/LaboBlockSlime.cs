/*
 * Runs a grid block that stands in for a dormant slime actor. Each frame, and while the block is
 * in the inventory, it moves two eyes toward random points around their rest positions and makes
 * the body sprite swell and shrink. Both animations pause while the block is off screen. The
 * element (Neutral, Fire or HighVoltageBeam) sets the material, the eye sprites and a looping
 * effect, and non-neutral elements are pushed to the four neighbouring blocks; material changes
 * map back to an element. In play mode, Start creates a linked Slime that is kept not alive;
 * TransformIntoSlime wakes that slime and destroys this block, and CreateFromSlime puts the block
 * back in the level from a slime.
 */
using UnityEngine;

public class BtmBlockSlime : BtmBlockBase
{
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * EDITOR PROPERTIES
	//
	public Slime			AssociatedSlime				{ get { return m_associatedSlime; } }

	[BtmEditorData("SlimeElem", typeof(ActorBase.GenericSlimeElemEnumFilter))]
	public eElement			SlimeElem				
	{ 
		get { return m_slimeElem; } 
		// Only a real change runs the handler, so assigning the current element again replays no
		// effect and does not propagate again.
		set
		{ 
			if(value != m_slimeElem) 
			{ 
				eElement l_previousElem	= m_slimeElem;
				m_slimeElem 			= value; 
				_onSlimeElemChanged(l_previousElem, m_slimeElem); 
			} 
		} 
	}


	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * COMPONENTS
	//
	public tk2dSprite		EyeLeft;
	public tk2dSprite		EyeRight;

	public tk2dSprite		VisualSprite;
	public OnBecameVisibleProxy	VisibilityProxy;


	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * FIELDS
	//
	private const int SlimeID = 17;
	public const int EyeLeft_Neutral = 3;
	public const int EyeLeft_Fire = 16;
	public const int EyeLeft_Elec = 5;
	public const int EyeRight_Neutral = 13;
	public const int EyeRight_Fire = 17;
	public const int EyeRight_Elec = 1;

	public float 			MinEyeMove 					= -0.08f;
	public float 			MaxEyeMove					= 0.08f;
	public float			MinEyeMoveSpeed				= 100.0f;
	public float			MaxEyeMoveSpeed				= 200.0f;

	public Vector2			MinScale					= new Vector2(1.0f, 1.0f);
	public Vector2			MaxScale					= new Vector2(1.02f, 1.02f);
	public float			ScaleSpeed					= 8.0f;

	/// <summary>
	/// The element is serialized but hidden from the inspector, so it is saved with the level and
	/// edited only through SlimeElem.
	/// </summary>
	[UnityEngine.SerializeField][UnityEngine.HideInInspector]
	private eElement		m_slimeElem				= eElement.Neutral;

	/// <summary>
	/// Handle of the looping elemental effect; it is null when no loop is playing, and
	/// _onSlimeElemChanged only starts a new loop while it is null.
	/// </summary>
	private FeedbackManager.LoopInstance		feedbackH;
	/// <summary>
	/// Phase of the body's sine animation; it is seeded randomly in Awake so that several slime
	/// blocks do not swell in step.
	/// </summary>
	private float			m_timer 					= 0;
	private Slime			m_associatedSlime;
	private float			m_moveFactor				= 1.0f;
	private float			m_moveSpeedFactor			= 1.0f;
	private float			m_scaleFactor				= 1.0f;
	private float			m_scaleSpeedFactor			= 1.0f;

	/// <summary>
	/// Gates both the eye movement and the body animation; the visibility proxy switches it off and
	/// on.
	/// </summary>
	protected bool			m_bUpdateEye				= true;


	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * INTERNAL CLASSES
	//
	protected class EyeInfo
	{
		public Transform tr;
		public Vector3	 pivot;
		public Vector3	 start;
		public Vector3	 target;
		public float	 time;
		public float	 remaining;
	}

	private EyeInfo m_eyeLeft		= new EyeInfo();
	private EyeInfo	m_eyeRight		= new EyeInfo();


	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * COMPONENT MANAGEMENT
	//
	public override void	Awake()
	{
		base.Awake();

		// looking for eyes
		m_eyeLeft.tr		= this.EyeLeft.transform;
		m_eyeLeft.pivot		= m_eyeLeft.tr.localPosition;

		m_eyeRight.tr		= this.EyeRight.transform;
		m_eyeRight.pivot	= m_eyeRight.tr.localPosition;

		m_timer				= Random.Range(0.0f, 1000.0f);

		_reinitMove(m_eyeLeft);
		_reinitMove(m_eyeRight);
	}

	public override void	Start()
	{
		base.Start();
		_checkAssociatedSlimeCreated();

		// Registering proxy
		this.VisibilityProxy.Register(new OnBecameVisibleProxy.OnBecameVisibleCallback(this._onBecameVisible), new OnBecameVisibleProxy.OnBecameInvisibleCallback(this._onBecameInvisible));
	}

	protected override void	TacUpdate()
	{
		base.TacUpdate();
		_updateAnim();
	}

	protected void	_updateAnim()
	{
		if(m_bUpdateEye)
		{
			_updateMove(m_eyeRight);
			_updateMove(m_eyeLeft);
		
			m_timer += Time.deltaTime;
			// l_a1 runs over [-1,1] and l_a2 over [0,2], so the x blend goes from 0 to 1 while the
			// y blend goes from 0.5 to 1.5, which Mathf.Lerp clamps to 1. For example, at l_a1 = 1
			// x is at its maximum and y is midway; at l_a1 = -1 x is at MinScale and y is at its
			// maximum.
			float l_a1 = Mathf.Sin(m_timer * ScaleSpeed * m_scaleSpeedFactor);
			float l_a2 = 1.0f - l_a1;
			Vector3 l_scale		= VisualSprite.scale;
			l_scale.x			= Mathf.Lerp(MinScale.x, m_scaleFactor * MaxScale.x, l_a1 * 0.5f + 0.5f);
			l_scale.y			= Mathf.Lerp(MinScale.y, m_scaleFactor * MaxScale.y, l_a2 * 0.5f + 0.5f);
			VisualSprite.scale	= l_scale;
		}
	}
	
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * INHERITANCE
	//

	// <BtmBlockBase>
	public override bool	SlideDestroy(ActorBase _from) 
	{
		// The block is destroyed only by an actor in canon state. The death effect plays 10 units
		// toward the camera, a block source gets the splash at this cell, destruction waits for
		// the end of the frame, and true reports that the block was destroyed.
		if(_from.IsInCanonState())
		{	
			Manager.feedback.play(FeedbackBank.block.slimeDeath, getScreen(), position + new Vector3(0.0f, 0.0f, -10.0f), this);

			// Transfer if block
			BtmBlockBase l_from = (_from as BtmBlockBase);
			if(l_from != null)
			{
				l_from.StickSplashFrom(x, y, true);
			}
			
            GppDestroyEndFrame();
            return true;
        }
        return false;
    }
	public override void	InventoryUpdate() { _updateAnim(); }
	// </BtmBlockBase>



	// Eyes managment
	protected void _updateMove(EyeInfo _eyeInfo)
	{
		// l_t falls from 1 to 0 as remaining runs out, and the lerp goes from target to start, so
		// the eye moves from start to target. When l_t drops below zero it is clamped, leaving the
		// eye exactly on target before a new move begins from there.
		_eyeInfo.remaining				-= Time.deltaTime;

		float l_t						= _eyeInfo.remaining / _eyeInfo.time;
		bool  l_bRestart				= false;
		if(l_t < 0.0f)
		{
			l_t							= 0.0f;
			l_bRestart					= true;
		}

		l_t								= MathfExt.Smooth(l_t);
		_eyeInfo.tr.localPosition		= Vector3.Lerp(_eyeInfo.target, _eyeInfo.start, l_t);

		if(l_bRestart)
		{
			_reinitMove(_eyeInfo);
		}
	}

	protected void	_reinitMove(EyeInfo _eyeInfo)
	{
		_eyeInfo.start					= _eyeInfo.tr.localPosition;
		// Each axis gets an offset between MinEyeMove and MaxEyeMove scaled by m_moveFactor. The
		// duration comes from the squared distance, so the speed fields work as seconds per
		// squared unit. Example: a 0.08 step gives a squared distance of 0.0064 and a time of 0.64
		// to 1.28 s at factor 1, or 0.032 to 0.064 s at factor 0.05.
		_eyeInfo.target					= _eyeInfo.pivot + new Vector3(Mathf.Lerp(MinEyeMove * m_moveFactor, MaxEyeMove * m_moveFactor, Random.value), 
																	   Mathf.Lerp(MinEyeMove * m_moveFactor, MaxEyeMove * m_moveFactor, Random.value), 
																	   0.0f);
		float l_dist					= Vector3.SqrMagnitude(_eyeInfo.start - _eyeInfo.target);
		_eyeInfo.time					= Mathf.Lerp(l_dist * MinEyeMoveSpeed * m_moveSpeedFactor, l_dist * MaxEyeMoveSpeed * m_moveSpeedFactor, Random.value);
		_eyeInfo.remaining				= _eyeInfo.time;
	}


	// On the screen
	protected void _onBecameInvisible()
	{
		m_bUpdateEye = false;
	}

	protected void _onBecameVisible()
	{
		m_bUpdateEye = true;
	}

	// Slime creating
	protected void	_checkAssociatedSlimeCreated()
	{
		// The early return stops a second linked slime from being created.
		if(m_associatedSlime != null)
		{
			return;
		}

		if(m_level != null && m_level.IsInEditMode() == false)
		{
			// If EditMode at start, associatedSlime will be created when transitting to PlayMode
			m_associatedSlime		= BtmFactory.CreateActor(SlimeID, x , y, m_level, BtmLayer.eBtmLayerType.BLT_Player) as Slime;
			m_associatedSlime.SetAssociatedSlimeBlock			(this);
			m_associatedSlime.isAlive = false;

			BtmRewind.instance.ManuallyAddArchive(m_associatedSlime);
		}
	}

	protected void	_onSlimeElemChanged(eElement _oldElem, eElement _newElem)
	{
        FeedbackLoop l_loopToBePlayed = null;
		switch(_newElem)
		{
            case eElement.Fire:
                l_loopToBePlayed = FeedbackBank.block.blockFiring;
                Material			= eMaterial.SlimeFire;
                EyeLeft.spriteId	= EyeLeft_Fire;
				EyeRight.spriteId	= EyeRight_Fire;

				_propagateElem(eElement.Fire);
            break;
            
            case eElement.HighVoltageBeam:
                l_loopToBePlayed = FeedbackBank.block.blockElectrifying;
				Material			= eMaterial.SlimeElec;
				EyeLeft.spriteId	= EyeLeft_Elec;
				EyeRight.spriteId	= EyeRight_Elec;

				_propagateElem(eElement.HighVoltageBeam);
			break;
            
            case eElement.Neutral:
				Material			= eMaterial.Slime;
				EyeLeft.spriteId	= EyeLeft_Neutral;
				EyeRight.spriteId	= EyeRight_Neutral;
			break;
            
            // Any other element goes through the SlimeElem setter as Neutral, which runs this
            // handler again and takes the Neutral branch.
            default:
                SlimeElem			= eElement.Neutral;
                EyeLeft.spriteId	= EyeLeft_Neutral;
				EyeRight.spriteId	= EyeRight_Neutral;
            break;
		}
        
        // The current loop is stopped first with force. A new loop then starts only for Fire or
        // HighVoltageBeam and only inside a level, and it is attached to the visual only if it has
        // a particle.
        checkElementalFeedbackDestruction(true);
        if(m_level != null && feedbackH == null)
        {
            if(l_loopToBePlayed != null)
            {
    	        feedbackH = Manager.feedback.play(l_loopToBePlayed, getScreen(), Vector3.zero, this);
    	        if(feedbackH.particle != null)
    	        {
    		        feedbackH.AttachTo(VisualBase, new Vector3(0.0f, 0.0f, -0.08f));
    	        }
            }
        }
	}
    
    private void checkElementalFeedbackDestruction(bool _bForceDestruction)
    {
        if(feedbackH != null)
		{
			// Without force, the loop is stopped only once the element is Neutral.
			if(_bForceDestruction || m_slimeElem == eElement.Neutral)
			{
				if(feedbackH.particle != null)
				{
					feedbackH.Unattach();
				}
				Manager.feedback.stop(ref feedbackH);
			}
		}
    }
    
    // <ActorBase>
    #region ELEMENT_FEEDBACK
    public override void DestroyImmediate()
    {
        // The loop is stopped before the base destroys the block.
        checkElementalFeedbackDestruction(true);
        base.DestroyImmediate();
    }
    #endregion
    
    #region SLIME_MANAGEMENT
    public override void OnTrySlideInDir(int _dirx) 
	{
		if(m_associatedSlime != null)
		{
			// The direction is stored on the dormant slime, and TransformIntoSlime reads it back
			// when it is given a walk direction of 0.
			m_associatedSlime.WalkingDirDeffered = _dirx;
		}
	}
    #endregion
    
    protected override void _onMaterialChanged(eMaterial _oldMaterial, eMaterial _newMaterial)
    {
        // Only the two slime element materials keep an element; any other material resets it to
        // Neutral before the base handler runs.
        switch(_newMaterial)
        {
            case eMaterial.SlimeFire:
                SlimeElem = eElement.Fire;
                break;
            case eMaterial.SlimeElec:
                SlimeElem = eElement.HighVoltageBeam;
                break;
            default:
                SlimeElem = eElement.Neutral;
                break;
        }
        base._onMaterialChanged(_oldMaterial, _newMaterial);
    }
    // </ActorBase>
    
	// Going to state
	protected override void	_onStateChange(eBlockState _previousState, eBlockState _nextState)
	{
		base._onStateChange(_previousState, _nextState);
		_updateFactors(_nextState);
	}

	private void	_updateFactors(eBlockState _state)
	{
		// Mouth-attracted, standing (only when in a level) and the default state keep neutral
		// factors. Any other state makes eye moves 1.2 times wider and 20 times shorter, and makes
		// the body swell to 1.1 times its size (up to 1.122 on x) at twice the speed.
		if(_state == eBlockState.BS_MouthAttracted)
		{
			_setFactor(1.0f, 1.0f, 1.0f, 1.0f);
		}
		else if(m_level != null && IsStandingState(_state))
		{
			_setFactor(1.0f, 1.0f, 1.0f, 1.0f);
		}
		else if(_state != default(eBlockState))
		{
			_setFactor(1.2f, 0.05f, 1.1f, 2.0f);
		}
		else
		{
			_setFactor(1.0f, 1.0f, 1.0f, 1.0f);
		}
	}
	
	protected void _setFactor(float _moveFactor, float _speedFactor, float _scaleFactor, float _scaleSpeedFactor)
	{
		// Eye moves restart only when their factors change, so calls that repeat the same state do
		// not break the current motion; the scale factors need no restart because they are read
		// every frame.
		if(_speedFactor != m_moveSpeedFactor || m_moveFactor != _moveFactor)
		{
			m_moveSpeedFactor		= _speedFactor;
			m_moveFactor			= _moveFactor;

			_reinitMove(m_eyeLeft);
			_reinitMove(m_eyeRight);
		}

		m_scaleSpeedFactor			= _scaleSpeedFactor;
		m_scaleFactor				= _scaleFactor;
	}


	// Propagations & material
	protected void _propagateElem(eElement _elem)
	{
		if(m_level == null)
		{
			return;
		}

		int l_li = GlobalLiID;
		int l_co = GlobalCoID;
		// Only the first four Neighbour entries are visited. Null cells and this block are
		// skipped, and each neighbour receives the offset it was reached by.
		for(int nei = 0; nei < 4; ++nei)
		{
			int l_dy				= Neighbour[nei, 1];		// skip middle
			int l_dx				= Neighbour[nei, 0];
			BtmBlockBase l_block	= Level.GetActorAt(LayerID, l_li + l_dy, l_co + l_dx) as BtmBlockBase;
			if( l_block != null 
			&&  l_block != this)
			{
				l_block.OnElementContact(this, _elem, l_dx, l_dy);
			}
		}
    }
    


	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * OTHERS
	//
	public void		SetAssociatedSlime(Slime _slime)
	{
		m_associatedSlime = _slime;
	}

	public void		TransformIntoSlime(float _x, float _y, int _walkDir)
	{
		// The block is destroyed before the linked slime is moved, scaled to 1, marked alive and
		// set walking. m_associatedSlime is used without a check, so it must have been created in
		// Start or given through SetAssociatedSlime.
		GppDestroy();

		if(m_associatedSlime.SlimeElement != SlimeElem)
		{
			m_associatedSlime.SlimeElement = SlimeElem;
		}

		m_associatedSlime.x = _x;
		m_associatedSlime.y = _y;
		m_associatedSlime.sx = 1.0f;
		m_associatedSlime.sy = 1.0f;
		m_associatedSlime.isAlive			= true;
		// A walk direction of 0 falls back to the one recorded by OnTrySlideInDir.
		if(_walkDir == 0)
		{
			_walkDir								= m_associatedSlime.WalkingDirDeffered;
		}
		m_associatedSlime.WalkingDirDeffered	= _walkDir;
		m_associatedSlime.GoToState(Character.eMoveState.Walking);
	}

	public void		CreateFromSlime(Slime _slime, float _x, float _y)
	{
		// Moving position
		AllowRegister(true);
		this.x = _x;
		this.y = _y;
		sx = 1.0f;
		sy = 1.0f;
		ForceSyncTransform(false);

		// Registering
		Register();
		Visible = true;
		GoToState(eBlockState.BS_Standing);

		// Update element
		if(SlimeElem != _slime.SlimeElement)
		{
			SlimeElem = _slime.SlimeElement;
		}

		// Enter
		CheckGroupAffect();
	}



	public override void	Collect()
	{
		base.Collect();
		// While the block is collected it uses the mouth-attracted factors, and uncollecting
		// returns it to the standing factors.
		_updateFactors(eBlockState.BS_MouthAttracted);
	}

	public override void	Uncollect(bool _restorePos = false, float _x = -1, float _y = -1)
	{
		base.Uncollect(_restorePos, _x, _y);
		_updateFactors(eBlockState.BS_Standing);
	}
}
