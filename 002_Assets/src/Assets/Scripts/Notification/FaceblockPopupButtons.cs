/*
 * Registers the full-page and close-popup buttons with the base screen-button behavior on awake.
 */
using UnityEngine;

public class FaceblockPopupButtons : BaseScreenButtonBehavior
{
	public AnimatedScreenButton buttonShowFullPage;
	public AnimatedScreenButton buttonClosePopup;

	protected void Awake()
	{
		initButton(buttonShowFullPage);
		initButton(buttonClosePopup);
	}
}
