/*
 * Menu element that parents a PlaneXY sprite's color to this element. When disableGameObject is
 * set, it deactivates the sprite once the combined alpha is effectively zero.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MenuSprite : BaseMenuElement {
	public PlaneXY sprite;

	protected override void Awake() {
		base.Awake();
		BaseSlaveColor.setParentColor(sprite, this);
	}

	protected override void updateColor() {
		if (disableGameObject) {
			// The 1e-6 threshold treats near-zero alpha as invisible.
			bool visible = combinedColor.a > 1e-06f;
			sprite.gameObject.SetActive(visible);
		}
	}
}
