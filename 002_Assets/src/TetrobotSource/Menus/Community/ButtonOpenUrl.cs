/*
 * Opens the configured URL in the default browser when its button is clicked; the button is
 * enabled only while its screen has focus.
 */
using UnityEngine;

public class ButtonOpenUrl : BaseMonoBehaviour
{
	public MenuScreen screen;
	public SimpleScreenButton button;
	public string Url = "www.studio.example";

	protected void Update()
	{
		button.enabled = screen.focused;

		if (!screen.focused) return;

		if (button.isClicked)
			Application.OpenURL(Url);
	}
}
