/*
 * Each on-camera cloud block wobbles its sub-sprites: the first such block to update in a frame
 * computes a sine offset into shared static fields, and every visible cloud then scales by (1 + s,
 * 1 + c).
 */
using UnityEngine;

public class CloudMaterialBehavior : MagnetCommonMaterialBehavior 
{
	public const float SinSpeed = 5f;
	public const float SinAmplitude = 3f / 100f;
	public const float CosAmplitude = 2f / 100f;
	
	private static float s;
	private static float c;
	private static int LastFrameScaleUpdate = -1;
	
	public float SinSpeedFactor = 1f;
	
    protected override eElement GetFlyReactElement()
	{
		return eElement.Air;
	}
	
	public override bool RetainCanonProjectile () {
		return false;
	}
	
	// MONOBEHAVIOUR
	public override void Update () { 
		base.Update();
		
		if (BtmMain.Instance.MainCamera.Contains(m_blockOwner.x, m_blockOwner.y))
		{
			if (LastFrameScaleUpdate != Time.frameCount) {
				LastFrameScaleUpdate = Time.frameCount;
				
				s = Mathf.Sin(Time.time * SinSpeed * SinSpeedFactor);
				// With sin = 1, x scales to 1.03 and y to 1.00; with sin = -1, x scales to 0.97
				// and y to 1.04.
				c = 1f - s;
				
				s *= SinAmplitude;
				c *= CosAmplitude;
			}
			
			m_blockOwner.ScaleSubSprites(1f + s, 1f + c);
		}
	}
}
