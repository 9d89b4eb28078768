/*
 * Authored-level button row with edit, publish and delete references; its setupLevel does nothing.
 */
using UnityEngine;

public partial class AuthoredLevelButtons : UILevelDetailsButtons {
	public UIButton buttonEdit;
	public UIButton buttonPublish;
	public MenuPageCommunityDialog dialogPublish;
	public UIButton buttonDelete;

	protected override void setupLevel() {}
}
