/*
 * Sets the label once at start to the running version number, or to a fixed literal when
 * BtmMain.Instance is missing.
 */
using UnityEngine;

public class VersionNumberLabel : BaseMonoBehaviour {
	public UILabel LabelToLocalize = null;

	void Start() {
		LabelToLocalize.text = (BtmMain.Instance ? BtmMain.Instance.versionInfo.versionNumber : "v 1.x.y");
	}
}
