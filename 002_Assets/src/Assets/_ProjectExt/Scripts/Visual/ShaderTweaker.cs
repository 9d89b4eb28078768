/*
 * Feeds per-frame values to water and glitch materials and sets global environment colours for
 * shaders. UpdateTimers reads Time.deltaTime, so it expects one call per frame. It passes the main
 * camera's position to the water material and, on a random countdown, rolls new glitch
 * perturbations and a time value. applyEnvironmentColors copies a skin's four colours into global
 * shader properties that any shader reading those names will see.
 */
using UnityEngine;
using System;

public class ShaderTweaker : MonoBehaviour 
{
	// MEMBERS
	[BtmEditorLiveTweakData("GlitchUpdateRate", null)]
	public Vector2 GlitchUpdateRate
	{ 
		get { return m_glitchUpdateRate; }
		set { m_glitchUpdateRate = value; }
	}

	[BtmEditorLiveTweakData("GlitchPerturbation", null)]
	public Vector4 GlitchPerturbation
	{ 
		get { return m_glitchPerturbation; } 
		set { m_glitchPerturbation = value; }
	}

	// HIDDEN LIVE TWEAKED MEMBERS
	[HideInInspector, SerializeField]
	public Vector2 m_glitchUpdateRate = new Vector2(0.1f, 0.2f);
	[HideInInspector, SerializeField]
	private Vector4 m_glitchPerturbation = new Vector4(0.001f, 0.005f, 0.001f, 0.005f);

	// ************************************************************************
	// PUBLIC/PRIVATE MEMBERS
	public Material Slime;
	public Material Water;
	public Material Glitch;

	private float glitchTimeUpdateRemaining = 0f;

	// METHODS
	public void UpdateTimers()
	{		
		float deltaTime = Time.deltaTime;

		//update water and color regarding the camera current position
		Water.SetVector("_cameraTranslation", BtmMain.Instance.MainCamera.m_MainCamera.transform.position);
				
		// The countdown starts at zero, so the first call with a positive deltaTime already rolls
		// new glitch values.
		glitchTimeUpdateRemaining -= deltaTime;
		if(glitchTimeUpdateRemaining < 0f)
		{
			// The next interval is a random point between GlitchUpdateRate.x and .y. With the
			// defaults 0.1 and 0.2, a random value of 0.5 gives 0.15 seconds.
			glitchTimeUpdateRemaining = Mathf.Lerp(GlitchUpdateRate.x, GlitchUpdateRate.y, UnityEngine.Random.value);

			// m_glitchPerturbation packs two ranges: x to y for horizontal perturbation and z to w
			// for vertical.
			Glitch.SetFloat("_horizontalPerturbation", UnityEngine.Random.Range(m_glitchPerturbation.x, m_glitchPerturbation.y));
			Glitch.SetFloat("_verticalPerturbation", UnityEngine.Random.Range(m_glitchPerturbation.z, m_glitchPerturbation.w));
			// Random.Range with int arguments excludes the maximum, so _timeElapsed is a whole
			// number from 0 to 999.
			Glitch.SetFloat("_timeElapsed", (float)UnityEngine.Random.Range(0, 1000));
		}
	}

    public void applyEnvironmentColors(BackgroundPalette.Environment.Skin _skin)
    {
        ShaderTweaker.applyEnvironmentColors(_skin.playgroundColorMultiply, _skin.playgroundColorAdditive, 
                                     _skin.backgroundColorMultiply, _skin.backgroundColorAdditive);
    }

	/// <summary>
	/// Playground and background colours each have a multiply and an additive part, set under four
	/// fixed global names.
	/// </summary>
	private static void applyEnvironmentColors(Color _playgroundColorMultiply, Color _playgroundColorAdditive, 
	                                        Color _backgroundColorMultiply, Color _backgroundColorAdditive)
	{
		Shader.SetGlobalColor("_GlobalPlaygroundColorMultiply", _playgroundColorMultiply);
		Shader.SetGlobalColor("_GlobalPlaygroundColorAdditive", _playgroundColorAdditive);

		Shader.SetGlobalColor("_GlobalBackgroundColorMultiply", _backgroundColorMultiply);		
		Shader.SetGlobalColor("_GlobalBackgroundColorAdditive", _backgroundColorAdditive);
	}
}
