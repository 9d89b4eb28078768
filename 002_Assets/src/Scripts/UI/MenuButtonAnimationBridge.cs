using UnityEngine;

public class MenuButtonAnimationBridge : MenuAnimationBridge {
	//set in editor
	public FeedbackOneshot clickFeedback;

	/// <summary>
	/// Called from the click animation. A null clickFeedback plays nothing.
	/// </summary>
	public void PlayClickFeedback() {
		//no error here, some buttons don't have a click feedback
		if (clickFeedback != null) {
			playFeedback(clickFeedback);
		}
	}
}
