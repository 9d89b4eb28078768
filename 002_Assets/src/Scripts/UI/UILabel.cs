/*
 * Makes this element the label's color parent and, when disableGameObject is set, hides the label
 * at near-zero combined alpha.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MenuLabel : BaseMenuElement {

	//assigned in editor
	public UILabelSlave label;

	protected override void Awake() {
		base.Awake();

		label.parentColor = this;
	}

	protected override void updateColor() {
		if (disableGameObject) {
			bool visible = combinedColor.a > 1e-06f;
			label.gameObject.SetActive(visible);
		}
	}
}
