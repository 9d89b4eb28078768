/*
 * Base menu page that activates itself and pushes its own menu input listener on show. It
 * deactivates and removes that listener on hide, and removes it on destroy.
 */
using UnityEngine;

public abstract class CommunityMenuPage : BaseMonoBehaviour
{
	private readonly BtmInputListener inputListener = new BtmInputListener(InputListenerType.Menu);

	public virtual void show()
	{
		gameObject.SetActive(true);
		Manager.input.PushListener(inputListener);
	}

	public virtual void hide()
	{
		gameObject.SetActive(false);
		Manager.input.RemoveListener(inputListener);
	}

	private void OnDestroy()
	{
		Manager.input.RemoveListener(inputListener);
	}
}
