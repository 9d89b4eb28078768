/*
 * Popup that remembers an unlocked picture index and, when clicked, opens the configured gallery
 * tab at that index.
 */
using UnityEngine;

public class PicturePopup : NotificationPopup
{
	public GalleryTab galleryTab;
	private int pictureIndex;

	public void onUnlockPicture (int _index)
	{
		this.pictureIndex = _index;

		showPopup();
	}

	protected override void onClicked()
	{
		BtmMain.Instance.loadIngameMenu(galleryTab, pictureIndex);
	}
}
