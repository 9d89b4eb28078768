/*
 * Shows achievements a page at a time, one per slot. Entries of achievementTable are paired by
 * index with the saved states in BtmGameSave.achievements.
 */
using UnityEngine;

public class MenuTabAchievement : BaseMenuTab {
	public AchievementTable achievementTable;
	public MenuTabAchievementSlot[] slots;
	public static int startAchievement;

	protected override void Awake() {
		var achievements = achievementTable;
		// For example, 10 achievements over 4 slots give ceil(2.5) = 3 pages.
		pageCount = Mathf.CeilToInt((float)achievements.achievements.Length / (float)slots.Length);
		// Static, so it is set before the tab wakes. With 4 slots, achievement 6 opens page 6 / 4
		// = 1, and -1 keeps the current page.
		if (startAchievement != -1) {
			currentPage = startAchievement / slots.Length;
		}
		base.Awake();
	}

	protected override void setPagesActive(int _iPage, bool _active) {
		base.setPagesActive(_iPage, _active);

		var achievements = achievementTable;
		var achievementSave = BtmGameSave.achievements;

		int achievementCount = achievements.achievements.Length;
		int firstAchievement = _iPage * slots.Length;
		for (int i = 0; i < slots.Length; ++i) {
			var slot = slots[i];
			// Slots past the last achievement get null and hide themselves.
			if (firstAchievement + i < achievementCount) {
				slot.setup(achievements.achievements[firstAchievement + i], achievementSave.achievements[firstAchievement + i]);
			}
			else {
				slot.setup(null, null);
			}
		}
	}
}
