/*
 * Faceblock gallery tab. On Awake it opens at the page holding startBlock. Each shown page is
 * filled with its faceblock's state, and an Unlocked faceblock becomes Viewed once displayed,
 * which refreshes the new icon on the tab and the screen.
 */
using UnityEngine;

public class MenuTabFaceblock : MenuTab {
	public static BtmBlockPalette.PaletteSlot startBlock;

	protected override void Awake() {
		// A value of -1 cast to the enum means no start block was requested.
		if (startBlock != (BtmBlockPalette.PaletteSlot)(-1)) {
			for (int i = 0; i < pages.Length; ++i) {
				var page = pages[i].GetComponent<FaceblockPage>();
				if (!page || page.blockType != startBlock) continue;
				
				// The index is halved, so page object 5 falls on page index 2.
				currentPage = i / 2;
				break;
			}
		}
		base.Awake();
	}

	public override void initIconNew() {
		base.initIconNew();
		// Before a profile is loaded only the base hides the icon; onProfileLoaded calls this
		// again afterwards.
		if (BtmGameProfile.current != null) {
			updateIconNew();
		}
	}

	protected override void onActivatePage(int _iPage) {
		base.onActivatePage(_iPage);
		var page = pages[_iPage].GetComponent<FaceblockPage>();
		if (page) {
			var state = BtmGameProfile.current.faceblocks[page.blockType];
			page.setup(state);
			
			// Marking the faceblock Viewed here lets the new icon disappear once every faceblock
			// has been seen.
			if (state == FaceblockState.Unlocked) {
				BtmGameProfile.current.faceblocks[page.blockType] = FaceblockState.Viewed;
				updateIconNew();
			}
		}
	}

	private void updateIconNew() {
		iconNewVisible = !BtmGameProfile.current.allFaceblocksViewed;
		screen.updateIconNew();
	}
}
