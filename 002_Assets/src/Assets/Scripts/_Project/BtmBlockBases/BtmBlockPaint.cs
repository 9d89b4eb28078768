/*
 * Makes a colored block that breaks when it gains input focus, with the same deferred break and
 * shared wobble wave as the manual-break block. The static wave arrays belong to this class alone,
 * so paint blocks keep a wave separate from manual-break blocks. MainColor is the saved color and
 * tints ColorSprite. The R, G, B and A properties expose its channels to the editor as integers
 * from 0 to 255 without being saved. The break particles take MainColor as their start color.
 */
using UnityEngine;
using Perlin;

public class BtmBlockPaint : BtmBlockBase {
    /// <summary>
    /// Converts a 0–255 channel value to the 0–1 range Color uses; 255 maps to 1.0.
    /// </summary>
    const float ToComponentFactor = 1f / 255f;
    #region Fields
	private const float MaxAngle = 4f;
	#region Editor Visible Fields
	public tk2dSprite ColorSprite;
	public tk2dSprite BreakSprite;

    [HideInInspector]
    [SerializeField]
    protected Color m_mainColor;
	#endregion Editor Visible Fields
	private float		angleOffset = 0f;
	
	private float 		m_startAngleZ;	
	#endregion

    #region Properties
    [BtmEditorDataAttribute("ColorMain", null, null, true, true, null, -1, Save = true, Visible = false)]
    public Color MainColor
    {
        get
        {
            return m_mainColor;
        }
        set
        {
            // ColorSprite is tinted only when the color changes, so assigning the same color does
            // not refresh the sprite.
            if ( m_mainColor != value )
            {
                m_mainColor = value;
				ColorSprite.color = value;
            }
        }
    }	
    [BtmEditorDataAttribute("R", null, null, true, true, null, -1, Save = false, Visible = true)]
    public int R
    {
        get
        {
            // Truncates instead of rounding: a channel of 0.5 gives (int)127.5 = 127.
            return Mathf.Clamp( (int) (m_mainColor.r * 255f), 0, 255);
        }
        set
        {
            // Out-of-range input is clamped first, so 300 becomes 255 (1.0) and -5 becomes 0. The
            // value is then passed through the MainColor setter, which retints the sprite.
            int newVal = Mathf.Clamp( value, 0, 255 );
            MainColor = MainColor.r( newVal * ToComponentFactor );
        }
    }
    [BtmEditorDataAttribute("G", null, null, true, true, null, -1, Save = false, Visible = true)]
    public int G
    {
        get
        {
            return Mathf.Clamp( (int) (m_mainColor.g * 255f), 0, 255);
        }
        set
        {
            int newVal = Mathf.Clamp( value, 0, 255 );
            MainColor = MainColor.g( newVal * ToComponentFactor );
        }
    }
    [BtmEditorDataAttribute("B", null, null, true, true, null, -1, Save = false, Visible = true)]
    public int B
    {
        get
        {
            return Mathf.Clamp( (int) (m_mainColor.b * 255f), 0, 255);
        }
        set
        {
            int newVal = Mathf.Clamp( value, 0, 255 );
            MainColor = MainColor.b( newVal * ToComponentFactor );
        }
    }
    [BtmEditorDataAttribute("A", null, null, true, true, null, -1, Save = false, Visible = true)]
    public int A
    {
        get
        {
            return Mathf.Clamp( (int) (m_mainColor.a * 255f), 0, 255);
        }
        set
        {
            int newVal = Mathf.Clamp( value, 0, 255 );
            MainColor = MainColor.a( newVal * ToComponentFactor );
        }
    }
    #endregion

    #region Methods
	/// <summary>
	/// Static wave state shared by all paint blocks; the first paint block to update in a frame
	/// advances it.
	/// </summary>
	static private int ReseterIndex = 0;
	static private float[] AngleOffsetsTimes = new float[20];
	static private float[] AngleOffsets = new float[20];
	static private int AngleOffsetLastFrameUpdate= -1;


	
	public override void Start ()
	{
		base.Start ();
		// Per-position noise tilt, clamped by Mathf.Lerp to ±4 degrees.
		m_startAngleZ = Mathf.Lerp(-MaxAngle,MaxAngle,SimplexNoise.Generate(x,y));
		_updateAngle();
	}	
		
			
	
	private void _updateAngle()
	{
		Vector3 angles = VisualBase.localEulerAngles;
		angles.z = m_startAngleZ + angleOffset; 
		VisualBase.localEulerAngles = angles;
	}
	
	private void _updateOffsetAngle()
	{
		if( AngleOffsetLastFrameUpdate != Time.frameCount )
		{			
			AngleOffsetLastFrameUpdate = Time.frameCount;
			for( int i = 0; i < AngleOffsetsTimes.Length; i++ )
			{
				// Slots past ReseterIndex are reset to zero and only start moving once the
				// propagation curve reaches them.
				if( i <= ReseterIndex )
				{
					AngleOffsetsTimes[i] += Time.deltaTime * BtmGameplayTable.Current.BlockPeterRotationSpeed;
					AngleOffsets[i] = BtmGameplayTable.Current.BlockPeterRotationCurve.Evaluate( AngleOffsetsTimes[i]) * BtmGameplayTable.Current.BlockPeterRotationAmplitude;
				}
				else
				{
					AngleOffsetsTimes[i] = 0;
					AngleOffsets[i] = 0;
				}
			}
			float a = BtmGameplayTable.Current.BlockPeterPropagationCurve.Evaluate( Time.time * BtmGameplayTable.Current.BlockPeterPropagationSpeed ); 
			// The propagation curve value scales to a slot count: a = 0.25 gives (int)5.0 = 5, so
			// slots 0–5 animate.
			ReseterIndex = (int)Mathf.Lerp( 0, AngleOffsetsTimes.Length, a );			
		}		
		// The slot is the column modulo 20, so blocks 20 columns apart wobble together.
		angleOffset = AngleOffsets[ GlobalCoID % AngleOffsets.Length ];
		
	}

	
	protected override void TacUpdate()
	{
		base.TacUpdate ();
		_updateOffsetAngle();
		_updateAngle();
		// The break runs here, one update after focus began: it marks a rewind keyframe, plays the
		// effect, tints its particles and destroys the block.
		if( m_bBreakThisFrame )
		{
			m_bBreakThisFrame = false;
			BtmRewind.instance.MarkLastFrameAsKeyFrame();
			Manager.feedback.play( FeedbackBank.block.manualBreakStep2, getScreen(), position + new Vector3( 0, 0, -10 ), this );
			_tweakParticleColor();
			GppDestroy();
		}
	}
	
	private void _tweakParticleColor()
	{    
		// Must run directly after the break feedback's play call, since it reads the most recently
		// started one-shot particle.
		ParticleManager.OneshotInstance psInstance = Manager.feedback.GetParticleInLastStartedOneshotFeedback();
		if( psInstance != null && psInstance.particle != null )
		{
			psInstance.particle.startColor = MainColor; 
		}		
	}

	public override bool NeedInputFocus ()
	{
		if( m_level == null || m_level.IsInEditMode() )
		{
			return false;	
		}
		return true;
	}

	public override void OnInputFocusBegin ()
	{
		if( m_level.IsInputFocus( this ) )
		{
			m_level.ReleaseInputFocus( this, true );
		}
		// Focus is released at once; only the flag carries the break over to the next TacUpdate.
		m_bBreakThisFrame = true;		
	}
	
	bool m_bBreakThisFrame = false;

	public override void OnInputFocusEnd () {}

	public override void OnInputFocusUpdate () {}
	#endregion
}
