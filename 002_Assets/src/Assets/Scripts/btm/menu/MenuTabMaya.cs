/*
 * Picture gallery tab that opens at the static startPage. Each page object's index doubles as its
 * index in mayaPictures: a page is set up as shown unless its picture is Locked, and an Unlocked
 * picture becomes Viewed when displayed, refreshing the new icon.
 */
using UnityEngine;

public class MenuTabMaya : MenuTab {
	public static int startPage;

	protected override void Awake() {
		currentPage = startPage;
		base.Awake();
	}

	public override void initIconNew() {
		base.initIconNew();
		if (BtmGameProfile.current != null) {
			updateIconNew();
		}
	}

	protected override void onActivatePage(int _iPage) {
		base.onActivatePage(_iPage);
		var page = pages[_iPage].GetComponent<MenuPageGallery>();
		if (page) {
			var state = BtmGameProfile.current.mayaPictures[_iPage];
			page.setup(state != PictureState.Locked);
			
			if (state == PictureState.Unlocked) {
				BtmGameProfile.current.mayaPictures[_iPage] = PictureState.Viewed;
				updateIconNew();
			}
		}
	}

	private void updateIconNew() {
		iconNewVisible = !BtmGameProfile.current.allMayaPicturesViewed;
		screen.updateIconNew();
	}
}
