/*
 * Popup that takes an achievement index, shows that achievement's unlocked icon and name from the
 * gameplay table, and remembers the index. When clicked, it opens the achievement gallery tab at
 * that same index.
 */
using UnityEngine;

public class AchievementPopup : NotificationPopup
{
	public PlaneXY icon;
	public UILabel label;

	int achievementIndex;

	public void onAchievementUnlocked(int _index)
	{
		var table = BtmMain.Instance.GameplayTable.achievements;
		AchievementData achievement = table.achievements[_index];
		icon.renderer.material.mainTexture = achievement.iconUnlocked;
		label.text = achievement.name;
		achievementIndex = _index;

		showPopup();
	}

	protected override void onClicked()
	{
		BtmMain.Instance.loadIngameMenu(GalleryTab.Achievement, achievementIndex);
	}
}
