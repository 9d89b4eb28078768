/*
 * Serializable settings for one audio node of type Start, Loop or Stop. They cover the candidate
 * clips and how a clip is chosen, fades, duration constraint, start offset and delay ranges, pitch
 * range or curve, and distance attenuation. The EnableGroupAttribute marks form inspector groups:
 * start true on a group's toggle field and false on its last field.
 */
using UnityEngine;

[System.Serializable]
public class AudioNode
{
	public enum AudioNodeType
	{
		Start,
		Loop,
		Stop
	}
	public AudioNodeType	type;
	[AdditionnalInfo(AdditionnalInfo.Type.AudioClipDetails)]
	public AudioClip[]		clips;

	public enum ClipSelectionMode
	{
		RandomNoRepeat,
		Sequential,
		RandomNoRepeatEachLoop,
	}
	[ToolTip("RandomNoRepeat: choose a random clip in the list on the first play (avoid selecting the last clip).\nSequential: choose the next clip in the list on the first play.\nRandomNoRepeatEachLoop: choose a random clip in the list when the loop ends (avoid selecting the last clip)")]
	public ClipSelectionMode clipSelectionMode = ClipSelectionMode.RandomNoRepeat;

	[EnableGroupAttribute(true )] public bool useFade = false;
	       public bool linearFade = false;
	       public float	fadeInMs = 0f;
	[EnableGroupAttribute(false)] public float	fadeOutMs = 0f;

	[EnableGroupAttribute(true )]
	[ToolTip("If set, the duration constraint will occurs after potential fade in.\nOnce waited for the duration, a potential fade out will be triggered.\nExample: fadeIn 50ms + durationConstraint 200ms + fadeOut 50ms will take 300ms to complete, not 200ms!")]
	public bool useDurationConstraint = false;
	public float	durationConstraintRange1Ms = 0f;
	[EnableGroupAttribute(false)]
	public float	durationConstraintRange2Ms = 0f;

	[EnableGroupAttribute(true )] public bool useOffset = false;
	public float	offsetStartRange1Ms = 0f;
	[EnableGroupAttribute(false)]
	public float	offsetStartRange2Ms = 0f;

	[EnableGroupAttribute(true )] public bool useDelay = false;
	public float	delayStartRange1Ms = 0f;
	[EnableGroupAttribute(false)]
	public float	delayStartRange2Ms = 0f;

	/// <summary>
	/// Each pitch bound is shown as a slider limited to -3 to 3, and both default to 1.
	/// </summary>
	[RangeAttribute(-3.0f, 3.0f)] public float pitchMin = 1f;
	[RangeAttribute(-3.0f, 3.0f)] public float pitchMax = 1f;

	[EnableGroupAttribute(true )]
	public bool usePitchCurve = false;
	public AnimationCurve pitchCurve;
	/// <summary>
	/// Only considered with externalUpdateHandling off and BasedOnInternalSpeed selected, as the
	/// tooltip describes.
	/// </summary>
	public float internalUpdateSpeed; // in s
	[EnableGroupAttribute(false)]
	public bool externalUpdateHandling = true;
	public enum PitchInternalHandlingMode
	{
		BasedOnInternalSpeed,
		BasedOnAttenuation,
		BasedOnFade		// When both Fade are activated, pitch value is at medium 
	}
	[ToolTip("To be considered, this variable needs 'externalUpdateHandling' to be OFF.\n\n* BasedOnInternalSpeed: progression in pitch curve is base on the variable 'internalUpdateSpeed'.\n\n* BasedOnAttenuation: progression based on attenuation: full attenuated is left of the curve, full hearable is right of the curve. Interpolated between.\n\n* BasedOnFade: progression based on fade: fadeIn cover the left-middle part of the curve, fadeOut the middle-right part. In between we stay in the middle of the curve.\n")]
	public PitchInternalHandlingMode pitchInternalHandlingMode;

	[EnableGroupAttribute(true,  EnableGroupAttribute.Type.Attenuation)]
	public bool useAttenuation = false;
	[RangeAttribute(0f, 1f)]
	public float volume = 1f;
	public enum AttenuationMode
	{
		SmoothSinus,
		Linear
	}
	[EnableGroupAttribute(false, EnableGroupAttribute.Type.Attenuation)]
	public AttenuationMode attenuationMode	= AttenuationMode.SmoothSinus;
	/// <summary>
	/// The defaults give a factor of 1 at distance 1 and 0.2 at distance 3.
	/// </summary>
	public float farAttenuationFactor		= 0.2f;
	public float nearAttenuationFactor		= 1f;
	public float farDistance				= 3f;
	public float nearDistance				= 1f;

	/// <summary>
	/// Serialized but hidden from the inspector; code reaches these through the enabled and
	/// friendly properties.
	/// </summary>
	[HideInInspector] [SerializeField]
	protected bool		isEnabled			= true;
	[HideInInspector] [SerializeField]
	protected string	friendlyName		= string.Empty;

	public bool enabled
	{
		get { return isEnabled; }
		set { isEnabled = value; }
	}
	public string friendly
	{
		get { return friendlyName; }
		set { friendlyName = value; }
	}

	/// <summary>
	/// Starts at -1, which matches no clip index. As a private field without SerializeField, it is
	/// not saved with the asset.
	/// </summary>
	private int lastClipID = -1;
	public int LastClipID
	{
		get { return lastClipID; }
		set { lastClipID = value; }
	}

}
