/*
 * Makes a block that breaks when it gains input focus and wobbles in a wave while it waits.
 * OnInputFocusBegin releases focus and sets a flag. The next TacUpdate then marks a rewind
 * keyframe, plays the break effect, recolors its particles white and destroys the block. The
 * wobble arrays are static and shared by every instance of this class; the first instance to tick
 * in a frame advances them, and each block reads one of the 20 slots chosen by its column.
 */
using UnityEngine;
using Perlin;

public class BtmBlockManualBreak : BtmBlockBase {

	#region Fields
	private const float MaxAngle = 4f;
	#region Editor Visible Fields
	public tk2dSprite ColorSprite;
	public tk2dSprite BreakSprite;
	#endregion Editor Visible Fields
	private float		angleOffset = 0f;
	
	private float 		m_startAngleZ;	
	#endregion


	/// <summary>
	/// How many leading slots are animating; the propagation curve updates it every frame.
	/// </summary>
	private static int ReseterIndex = 0;
	private static float[] AngleOffsetsTimes = new float[20];
	private static float[] AngleOffsets = new float[20];
	private static int AngleOffsetLastFrameUpdate= -1;
	
	#region Methods
	
	public override void Start ()
	{
		base.Start ();
		// A fixed tilt derived from noise at the block's position. Mathf.Lerp clamps its t, so the
		// tilt stays within ±4 degrees.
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
				// Slots up to ReseterIndex advance along the rotation curve. Later slots are reset
				// to zero, so their wave starts over when they become active again.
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
			// For example, if the curve gives a = 0.5, ReseterIndex = (int)Lerp(0,20,0.5) = 10, so
			// slots 0–10 animate.
			ReseterIndex = (int)Mathf.Lerp( 0, AngleOffsetsTimes.Length, a );			
		}		
		// Blocks in the same column modulo 20 share a slot, so column 23 uses slot 3.
		angleOffset = AngleOffsets[ GlobalCoID % AngleOffsets.Length ];
		
	}		
	
	protected override void TacUpdate()
	{
		base.TacUpdate ();
		_updateOffsetAngle();
		_updateAngle();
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
		// Reads the particle of the break feedback just played, so this must run directly after
		// that play call.
		ParticleManager.OneshotInstance psInstance = Manager.feedback.GetParticleInLastStartedOneshotFeedback();
		if( psInstance != null && psInstance.particle != null )
		{
			psInstance.particle.startColor = Color.white; 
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
		// The break itself is carried out by the next TacUpdate.
		m_bBreakThisFrame = true;		
	}
	
	bool m_bBreakThisFrame = false;
	
	public override void OnInputFocusEnd () {}
	
	public override void OnInputFocusUpdate () {}
	#endregion
}
