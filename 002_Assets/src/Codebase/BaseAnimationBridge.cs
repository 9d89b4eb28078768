/*
 * Abstract base whose helper calls an empty logging hook, then plays a one-shot feedback sequence.
 */
using UnityEngine;


public abstract class BaseAnimationBridge : BaseMonoBehaviour
{
	protected void logAudioFeedback()
	{
	}

	protected void playFeedbackSequenceForward(FeedbackOneShotSequence _oneshotSequence)
	{
		logAudioFeedback();

		_oneshotSequence.Play();
	}
}
