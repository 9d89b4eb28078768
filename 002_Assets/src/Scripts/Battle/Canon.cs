using UnityEngine;

// The visual of a canon block, instantiated by BtmBlockCanon: the point attracted actors go to,
// the body's animations, and the central button whose clip shows the canon's mode.
public class Canon : MonoBehaviour
{
	public enum eMode
	{
		Auto,	// shoots by itself
		Multi,	// aimed in four directions
		Manu,	// one direction, shot by hand
	}

	public Transform AttractionPoint;
	public CanonAnimationPlayer AnimationPlayer;
	public tk2dAnimatedSprite CenterSprite;

	// clip of the central button per mode (index eMode); the "on" clips are for a canon
	// that is empty (Multi) or whose button has the input focus (Manu)
	public string[] CenterClips = { "Auto", "Multi", "Manu" };
	public string[] CenterClipsOn = { "Auto", "MultiEmpty", "ManuFocus" };

	private string m_centerClip;

	public void PlayCenterAnim(eMode _mode, bool _bOn = false)
	{
		string clip = _bOn ? CenterClipsOn[(int)_mode] : CenterClips[(int)_mode];
		if (CenterSprite == null || clip == m_centerClip)
		{
			return;
		}

		m_centerClip = clip;
		CenterSprite.Play(clip);
	}
}
