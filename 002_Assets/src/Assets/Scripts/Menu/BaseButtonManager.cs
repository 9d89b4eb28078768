using UnityEngine;

public abstract class BaseButtonManager : BaseMonoBehaviour
{
	public float cooldown = 0.5F;

	public float targetAlpha
	{
		get;
		protected set;
	}

	// Whether the gamepad Start button was held during the previous check.
	private bool startWasPressed;

	// Whether the gamepad Start button went down since the previous check: once a frame, so a held button counts once.
	protected bool isStartJustPressed()
	{
		bool startPressed = Manager.action.isPressed(XboxInput.ButtonStart);
		bool startJustPressed = startPressed && !startWasPressed;
		// Updating the stored state here means a second call in the same frame returns false.
		startWasPressed = startPressed;
		return startJustPressed;
	}
}
