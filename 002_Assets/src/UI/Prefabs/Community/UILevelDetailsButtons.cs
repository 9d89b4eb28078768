/*
 * setup stores the level, shows this object only for a non-null level, hides the error button,
 * then calls the subclass's setupLevel.
 */
using UnityEngine;

public abstract class UILevelDetailsButtons : BaseMonoBehaviour {
	public UILabel uiStatus;
	public ErrorButton buttonError;

	protected CommunityLevel level { get; private set; }

	protected abstract void setupLevel();

	public void setup(CommunityLevel _level) {
		level = _level;
		showButtons(level != null);
		buttonError.hide();

		if (level != null) {
			setupLevel();
		}
	}

	protected void showButtons(bool _visible) {
		gameObject.SetActive(_visible);
	}
}
