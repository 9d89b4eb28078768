/*
 * Robot gallery tab that opens at the static startPage. Each page is set up from the robot chapter
 * at its index. The matching picture becomes Viewed when it is Unlocked or when the chapter is
 * Repaired, which refreshes the new icon.
 */
using UnityEngine;

public class MenuTabRobot : MenuTab {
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
		var page = pages[_iPage].GetComponent<MenuPageRobot>();
		if (page) {
			var chapterState = BtmGameProfile.current.getRobotChapter(_iPage);
			page.setup(chapterState);

			var pictureState = BtmGameProfile.current.robotPictures[_iPage];
			// A Repaired chapter marks its picture Viewed even if the picture state was not
			// Unlocked.
			if (pictureState == PictureState.Unlocked || chapterState.state == ChapterState.Repaired) {
				BtmGameProfile.current.robotPictures[_iPage] = PictureState.Viewed;
				updateIconNew();
			}
		}
	}

	private void updateIconNew() {
		iconNewVisible = !BtmGameProfile.current.allRobotPicturesViewed;
		screen.updateIconNew();
	}
}
