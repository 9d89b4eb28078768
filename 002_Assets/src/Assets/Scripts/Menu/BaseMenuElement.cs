/*
 * Abstract menu element that refreshes its color through updateColor on every frame.
 */
using UnityEngine;

public abstract class BaseMenuElement : BaseSlaveColor
{
	public bool disableGameObject = true;

	protected void Update()
	{
		updateColor();
	}
}
