/*
 * Each frame, writes the current profile's memory block, memory bar, bonus key and
 * completion-percent values into whichever of the four labels are assigned. Nothing is written
 * while no profile is loaded.
 */
using UnityEngine;

public class MenuLabelProgress : BaseMonoBehaviour {
	public UILabel memoryBlockCount;
	public UILabel memoryBarCount;
	public UILabel bonusKeyCount;
	public UILabel percentCount;

	public string labelFormat = "{0} x";
	public string labelFormatPercent = "{0}%";

	protected void Update() {
		if (BtmGameProfile.current == null) {
			return;
		}

		if (memoryBlockCount) {
			memoryBlockCount.text = labelFormat.format(BtmGameProfile.current.memoryBlockCount);
		}

		if (memoryBarCount) {
			memoryBarCount.text = labelFormat.format(BtmGameProfile.current.memoryBarCount);
		}

		if (bonusKeyCount) {
			bonusKeyCount.text = labelFormat.format(BtmGameProfile.current.bonusKeyCount);
		}

		if (percentCount) {
			percentCount.text = labelFormatPercent.format(BtmGameProfile.current.completionPercent);
		}
	}
}
