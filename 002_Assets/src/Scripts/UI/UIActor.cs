using UnityEngine;

[ExecuteInEditMode]
public class MenuActor : BaseMenuElement {
	//set in editor
	public ActorBase actor;

	private tk2dSprite[] sprites;

	/// <summary>
	/// Replaces the base Awake, so the parent lookup is done here.
	/// </summary>
	protected override void Awake() {
		findParentColor();
		// Passing true includes inactive children, so sprites hidden now still get colored later.
		sprites = actor.getComponentsInChildren<tk2dSprite>(true);
	}

	protected override void updateColor() {
		//combine parents
		var combinedColor = this.combinedColor;

		//we don't disable when color alpha is 0 because we have to keep parenting lights (components don't parent transforms)
		var visible = combinedColor.a > 1e-06f; 

		if (visible) {
			applyColor(combinedColor);
		}

		// Toggling the actor is optional, so lights parented under it can keep running.
		if (disableGameObject) {
			actor.gameObject.SetActive(visible);
		}
	}

	private void applyColor(Color _combinedColor) {
		for (int i = 0; i < sprites.Length; i++) {
			var s = sprites[i];
			s.color = _combinedColor;
		}
	}
}
