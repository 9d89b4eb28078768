/*
 * Registers the close button with the base screen-button behavior when the object awakes.
 */
using UnityEngine;

public class FaceblockFullPageButtons : BaseScreenButtonBehavior
{
	public ScreenButton buttonClose;

	protected void Awake()
	{
		initButton(buttonClose);
	}
}
