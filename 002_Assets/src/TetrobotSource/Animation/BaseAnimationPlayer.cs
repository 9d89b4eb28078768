/*
 * Base for components that play one clip at a time on a legacy Animation. playAnim returns false
 * while the current state is still enabled; otherwise it sets that clip's speed and starts it.
 */
using UnityEngine;

public abstract class BaseAnimationPlayer : BaseMonoBehaviour
{
	public new Animation animation;
	protected AnimationState currentAnim;

	protected bool isPlayingAnim
	{
		get { return currentAnim && currentAnim.enabled; }
	}

	protected AnimationClip currentClip
	{
		get { return isPlayingAnim ? currentAnim.clip : null; }
	}

	protected bool playAnim(AnimationClip _clip, float _speed = 1)
	{
		if (isPlayingAnim)
			return false;

		currentAnim = animation[_clip.name];
		currentAnim.speed = _speed;
		return animation.Play(_clip.name);
	}
}
