/*
 * Runs a directional receiver block that switches on when a HighVoltageBeam, LaserBeam, Air or
 * Fire source reaches it from the side it expects, and then tints and pulses its decoration in
 * that element's colour. OnElementContact only stores the contact as deferred data. Each late
 * update then checks, in order, whether the activation should drop, whether a steady source is
 * confirmed, whether the receiver should switch off automatically, and finally drives the glow. An
 * ended contact, a source removed from the level or a source whose element turned Neutral clears
 * all deferred data and switches the receiver off. The confirmed activator is saved in a frame
 * archive for rewind.
 */
using UnityEngine;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////////////////////////////////
public class BtmBlockReceiver : BtmBlockSwitch
{
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * EDITOR PROPERTIES
	//
    [BtmEditorDataAttribute("Direction", "Direction of the activation", typeof(ActorBase.GenericDirectionFilter))]
    public eDirection   Direction
    {
        get { return m_direction; }
        set
        {
            if(m_direction != value)
            {
                // The resolver receives the old and the new direction before the field changes;
                // the visuals are refreshed after the change.
                _resolveDirectionAndLinksCollision(m_direction, value);
                m_direction = value;
                _onDirectionChanged();
            }
        }
    }
    public Quaternion   rotation                { get { return ActorBase.getRotation(m_direction); } }
    public Vector3      transformPos(Vector3 _local) { return transform.position + rotation * _local; }
    public bool         Activated               
    { 
        get { return m_bActivated; } 
        set 
        { 
            // The setter acts only on a real change: it refreshes the visuals and then passes the
            // state on to the inherited manual activation.
            if(m_bActivated != value)
            {
                m_bActivated = value;
                _onActivatedChanged();
                _setManualActivation(m_bActivated);
            }
        } 
    }
        
    private void _resolveDirectionAndLinksCollision(eDirection _oldDir, eDirection _newDir)
    {
    }
    
    public Color	MainColor	
	{ 
		get { return m_mainColor; } 
		// A change of color is written straight to the decoration sprite.
		set { if(m_mainColor != value) { m_mainColor = value; _onMainColorChanged(); } } 
	}
	
	
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * COMPONENTS
	//
    public Transform CentralIconPivot;                          // Rotating pivot for the central icon animation (rotation is computed from source direction)
    public tk2dAnimatedSprite   Decoration;
    public tk2dAnimatedSprite   m_orientationSprite;            // Orientation element, only sets anim, no rotation
    public tk2dAnimatedSprite   m_linksCentralSprite;           // Symbol of the element giving power to the block, on off anim
    public tk2dSprite           m_switchIconSprite;
    
    
    #region EDITOR PROPERTIES
	[UnityEngine.SerializeField][UnityEngine.HideInInspector]
    protected eDirection    m_direction     = eDirection.East;
	[UnityEngine.SerializeField][UnityEngine.HideInInspector]
    private Color           m_mainColor = Color.white;
    #endregion
    
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	// * FIELDS
	//
    protected bool              m_bActivated;
    /// <summary>
    /// m_activator is the confirmed source; until confirmation the source is held only in
    /// m_actorContactDeffered.
    /// </summary>
    protected ActorBase         m_activator;
    
	/// <summary>
	/// The keys are the four elements that _elementCompatible accepts, and OnElementContact stores
	/// a deferred element only after that check, so the lookup in _updateActivation finds an entry.
	/// </summary>
	private static Dictionary<eElement, Color> ElementColor       = new Dictionary<eElement, Color>()
	{
		{eElement.Air, Color.white},
		{eElement.HighVoltageBeam, new Color(21.0f/255.0f, 200.0f/255.0f, 236.0f/255.0f) },
		{eElement.LaserBeam, new Color(247.0f/255.0f, 7.0f/255.0f, 12.0f/255.0f) },
		{eElement.Fire, new Color(235.0f/255.0f, 56.0f/255.0f,4.0f/255.0f) }
	};
    
    private const float GlowSpeed = 10.0f;
    
    /// <summary>
    /// The deferred fields hold the latest compatible contact, its element and its grid offset;
    /// _unaffect resets all of them together.
    /// </summary>
    private int         m_contactFrameCounter;
    private bool        m_bCanCheckActivation;
    private ActorBase   m_actorContactDeffered;
    private eElement    m_actorElementDeffered;
    private int         m_activatorDeferredDirx;
    private int         m_activatorDeferredDiry;
    
    public override void	Start()
    {
        base.Start();
        _onActivatedChanged();
    }
    
    protected void	_onMainColorChanged()
    {
        Decoration.color = MainColor;
    }
    #region INHERITANCE
    public	override void	Init() 
    { 
        base.Init();
        _setRequireManualActivation(true);
        
    }
    /// <summary>
    /// _updateActivation runs before _updateActivator, so a source confirmed in one late update
    /// switches the receiver on in the next one.
    /// </summary>
    protected override bool needTacLateUpdate() { return true; }
    protected override void TacLateUpdate()
    {
        _updateActivation();
        _updateActivator();
        _checkUnactiveAuto();
        _updateGlowing();
    }
    #endregion
    
    #region RECEIVER_TRANSFORM_REACTION
    // no orient, only changing anim
	protected void		_onDirectionChanged()
	{
        if(m_orientationSprite != null)
        {
            // Animation names are looked up by the direction's bit, so direction index 2 uses key
            // 4; the decoration plays the same name with "_light" appended.
            m_orientationSprite.Play(AnimLinkDictionnary[0x01 << (int)m_direction]);
        }
        
        Decoration.Play(AnimLinkDictionnary[0x01 << (int)m_direction] + "_light");
        
        CentralIconPivot.localEulerAngles = new Vector3(0.0f, 0.0f, DirAngleZ[(int)m_direction]);
        
        if(m_switchIcon != null)
        {
            m_switchIcon.Direction(m_direction);
        }
	}
    #endregion
    
    #region SWITCH
    protected void	_onActivatedChanged()
    {
        if(m_linksCentralSprite != null)
        {
            m_linksCentralSprite.Play(Activated ? "On" : "Off");
        }
        
        Decoration.Visible = Activated;
    }
    
    protected bool	_needAutoActivate() { return false;}
    
    // sprite effect for intensify feedback
    private void _updateGlowing()
    {
        if(Activated && Decoration)
        {
            // The sine is mapped from [-1,1] to [0,1], so the alpha swings between 0.8 and 1.0
            // with a period of about 0.63 s at GlowSpeed 10.
            Decoration.color = Decoration.color.a(Mathf.Lerp(0.8f, 1f, Mathf.Sin(Time.time * GlowSpeed) * 0.5f + 0.5f));
        }
    }
    #endregion
    
    
    #region ACTIVATION CHECKING
    // checking if activator (deffered) is destroyed, then switch is unactive
    protected void			_checkUnactiveAuto()
    {
        // A pending source that no longer has a level counts as gone and switches the receiver
        // off.
        if(m_actorContactDeffered != null && m_actorContactDeffered.Level == null)
        {
            _unactive();
        }
    }
    
    // if contact actor successfully (standing), no slide, it is the current activator
    protected void			_updateActivator()
    {
        // A block source is confirmed on the second update in which it is standing and not
        // shaking; the counter is reset only by _unaffect. A slime is confirmed at once unless it
        // is falling. Other actor types are never confirmed here.
        if(m_actorContactDeffered != m_activator)
        {
            if(m_actorContactDeffered is BtmBlockBase)
            {
                BtmBlockBase l_block = (BtmBlockBase)m_actorContactDeffered;
                if(l_block != null && l_block.Standing && !l_block.Shaking)
                {
                    m_contactFrameCounter++;
                    if(m_contactFrameCounter > 1)
                    {
                        m_bCanCheckActivation = true;
                        m_activator = m_actorContactDeffered;
                    }
                }
            }
            else if(m_actorContactDeffered is Slime)
            {
                Slime l_slime = (Slime)m_actorContactDeffered;
                if(l_slime != null && l_slime.MoveState != Character.eMoveState.Falling)
                {
                    m_bCanCheckActivation = true;
                    m_activator = m_actorContactDeffered;
                }
            }
        }
    }
    
    // if current activator has no active element anymore, auto unactive
    protected void         _updateActivation()
    {
        // The property is set directly here, so the deferred data is kept, unlike in _unactive.
        if(Activated && m_activator == null)
        {
            Activated = false;
            return;
        }
        if(Activated && m_activator != null && m_activator.MaterialBehavior != null && m_activator.MaterialBehavior.ElementActive == eElement.Neutral)
        {
            _unactive();
            return;
        }

        
        
        // Frame counter that checks during 2 frames and no more, else unactive
        if(m_bCanCheckActivation == false)
        {
            return;
        }
        
        // actual process of activation: level adding/removing
        if(Activated == false)
        {
            // The contact offset has to share an axis value with the offset of the side opposite
            // the facing, with no sign opposed. If that offset were (-1,0), a contact at (-1,0)
            // passes (products 1 and 0), but one at (1,0) fails because the x product is -1.
            MainColor = ElementColor[m_actorElementDeffered];
            
            int l_oppNSWE	= (int)m_direction;	l_oppNSWE	= m_OppositeNSWE[l_oppNSWE];
            int l_neighX	= Neighbour[l_oppNSWE, 0];
            int l_neighY	= Neighbour[l_oppNSWE, 1];
            int l_destX		= m_activatorDeferredDirx;
            int l_destY		= m_activatorDeferredDiry;
            
            // if directions are the same (X or Y only)
            if(l_neighX == l_destX || l_neighY == l_destY)
            {
                // actual same axis
                if(l_neighX * l_destX >= 0 && l_neighY * l_destY >= 0)
                {
                    Activated = true;
                }
            }
            
            // The activator gets a Neutral reaction on every pass that reaches this point, whether
            // or not the direction test passed. m_bCanCheckActivation stays set, so the test
            // repeats until the receiver switches on or is reset.
            if(m_activator != null)
            {
                m_activator.OnElementContactReaction(this, eElement.Neutral);
            }
        }
    }
    #endregion
    
    #region ACTOR INTERACTION
    public override bool IsEditorOrientable() { return true; }
    public override void OnEditorOrientate(int _dirx, int _diry)
    {
        Direction = (eDirection)DirIdFromDirxDiry(_dirx, _diry);
    }
    
    public override void	OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
    {
        if(_elementCompatible(_element) == true)
        {
            // Each compatible contact overwrites the last one. A contact with no source actor
            // skips the steady-source check and allows the activation check at once.
            m_actorContactDeffered              = _sourceOrNil;
            m_actorElementDeffered              = _element;
            m_activatorDeferredDirx             = _dirx;
            m_activatorDeferredDiry             = _diry;
            
            if(_sourceOrNil == null)
            {
                m_bCanCheckActivation = true;
            }
        }
    }
    public override void	OnElementContactEnd(ActorBase _sourceOrNil, eElement _element)
    {
        if(_elementCompatible(_element) == true)
        {
            // The end counts only if it comes from the confirmed activator or from the pending
            // source.
            if(m_activator == _sourceOrNil || m_actorContactDeffered == _sourceOrNil)
            {
                _unactive();
            }
        }
    }
    public override void OnContactEnd(ActorBase _actorContactEnd)
    {
        base.OnContactEnd(_actorContactEnd);
        
        // Reset
        if(Activated && m_activator == _actorContactEnd)
        {
            _unactive();
        }
    }
    
    #endregion
    
    #region ACTIVATION HANDLING
    protected void	_unactive()
    {
        // The deferred data is cleared before Activated is switched off, so the setter's refresh
        // already sees the reset state.
        _unaffect();
        
        Activated = false;
    }
    
    protected void _unaffect()
    {
        m_contactFrameCounter   = 0;
        m_bCanCheckActivation   = false;
        m_actorContactDeffered  = null;
        m_actorElementDeffered  = eElement.Neutral;
        m_activatorDeferredDirx = 0;
        m_activatorDeferredDiry = 0;
        m_activator             = null;
        
    }
    #endregion
    
    #region ELEMENTS
    protected bool _elementCompatible(eElement _element)
    {
        return (_element == eElement.HighVoltageBeam 
             || _element == eElement.LaserBeam
             || _element == eElement.Air
             || _element == eElement.Fire);
    }
    #endregion
    
	#region ARCHIVE
	public class FrameArchiveReceiver : BtmBlockSwitch.FrameArchive
	{
		public ActorBase m_activator;

		/// <summary>
		/// The activator is stored as one reference, so its size is counted as one pointer: 4 or 8
		/// bytes depending on the platform.
		/// </summary>
		public static int sizeOfFrameArchiveReceiver { get { return 0 + System.IntPtr.Size; } }
	}

	public override bool useArchive { get { return true; } }
	public override System.Type		archiveType { get { return typeof(FrameArchiveReceiver); } }
    public override int sizeOf { get { return FrameArchiveReceiver.sizeOfFrameArchiveReceiver + FrameArchive.sizeOf; } }

    public override object	Save()
	{
		FrameArchiveReceiver l_ret = new FrameArchiveReceiver();
		SaveCommon(l_ret);

		l_ret.m_activator = m_activator;

		return l_ret;
	}
	
	public override void	Load(object _frame)
	{
		FrameArchiveReceiver l_arch = (FrameArchiveReceiver)_frame;

        // The base is loaded first; then a null activator resets everything, while a restored
        // activator takes its Activated state from the inherited switch state and the deferred
        // contact data is not restored.
        base.Load(_frame);

		m_activator = l_arch.m_activator;		
		if(m_activator == null)
		{
           _unactive();
		}
		else
		{
			Activated = IsSwitchActive();
		}
	}
	#endregion
}
