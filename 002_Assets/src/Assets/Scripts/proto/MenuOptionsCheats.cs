/*
 * Debug options button that runs unlockAll_cheat on the current profile and plays unlockFeedback
 * if one is assigned.
 */
using UnityEngine;

public class MenuOptionsCheats : BaseMonoBehaviour {
	public UIButton unlockAll;
	public FeedbackOneshot unlockFeedback;

	protected void Awake() {
		EventDelegate.Add(unlockAll.onClick, onUnlockAll);
	}

	private void onUnlockAll() {
		Debug.Log("unlock all");
		BtmGameProfile.current.unlockAll_cheat();
		if (unlockFeedback) {
			Manager.feedback.play(unlockFeedback);
		}
	}
}
