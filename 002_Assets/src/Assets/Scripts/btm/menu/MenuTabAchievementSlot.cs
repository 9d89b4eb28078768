/*
 * Fills one achievement slot. A null _data hides the slot, and _save is read only when _data is
 * set. Until completed, the slot shows the locked icon and "???" as its description; after that,
 * the unlocked icon and the real description. The name shows in both cases.
 */
using UnityEngine;

public class MenuTabAchievementSlot : BaseMonoBehaviour {
	public Renderer icon;
	public UILabel label;
	public UILabel description;

	public void setup(AchievementData _data, AchievementSave _save) {
		gameObject.SetActive(_data != null);
		if (_data == null) return;
		
		if (!_save.completed) {
			icon.material.mainTexture = _data.iconLocked;
			label.text = _data.name;
			description.text = "???";
		}
		else {
			icon.material.mainTexture = _data.iconUnlocked;
			label.text = _data.name;
			description.text = _data.description;
		}
	}
}
