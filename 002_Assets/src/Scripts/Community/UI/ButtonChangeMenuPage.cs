/*
 * On click, shows the assigned community menu page, or goes back when none is assigned.
 */
using UnityEngine;

public class ButtonChangeMenuPage : BaseMonoBehaviour {
	public CommunityMenuPage targetPage;
	public UIButton button;

	protected void Awake() {
		EventDelegate.Add(button.onClick, () => {
			if (targetPage) {
				Manager.communityMenu.show(targetPage);
			}
			else {
				Manager.communityMenu.back();
			}
		});
	}
}
