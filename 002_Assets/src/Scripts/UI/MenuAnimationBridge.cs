/// <summary>
/// Plays one-shot feedback from animation events, either always, only while the animation runs
/// forward, or only in reverse. Direction is read on each call by checking whether any enabled
/// AnimationState has a negative speed, and each played feedback is logged first.
/// </summary>
public class MenuAnimationBridge : BaseAnimationBridge {
	/**
	 * are we currently playing an anim backwards?
	 */
	private bool animIsReversed {
		get {
			foreach (UnityEngine.AnimationState state in animation) {
				if (state.enabled && state.speed < 0) {
					return true;
				}
			}
			return false;
		}
	}

	protected void playFeedback(FeedbackOneshot _oneshot) {
		logAudioFeedback();
		Manager.feedback.play(_oneshot);
	}
	
	protected void playFeedbackForward(FeedbackOneshot _oneshot) {
		if (!animIsReversed) {
			logAudioFeedback();
			Manager.feedback.play(_oneshot);
		}
	}
	
	protected void playFeedbackReverse(FeedbackOneshot _oneshot) {
		if (animIsReversed) {
			logAudioFeedback();
			Manager.feedback.play(_oneshot);
		}
	}
}
