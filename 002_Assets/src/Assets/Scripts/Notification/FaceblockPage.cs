/*
 * Shows a faceblock page as locked or unlocked. The state overload fills each empty icon pivot
 * with a dummy actor of the page's block type and treats any state but Locked as unlocked. The
 * bool overload then shows either the locked objects or the unlocked objects and icons.
 */
using UnityEngine;

public class FaceblockPage : BaseMonoBehaviour
{
	public BtmBlockPalette.PaletteSlot blockType;
	public GameObject[] lockedObjects;
	public GameObject[] unlockedObjects;
	public Transform[] iconPivots;

	public void setup(FaceblockState _state)
	{
		bool unlocked = _state != FaceblockState.Locked;

		foreach (var p in iconPivots)
		{
			if (p.childCount == 0) BtmFactory.CreateDummyActor((int)blockType, p);
		}

		setup(unlocked);
	}

	public void setup(bool _unlocked)
	{
		foreach (var lockedObject in lockedObjects)
		{
			lockedObject.SetActive(!_unlocked);
		}

		foreach (var unlockedObject in unlockedObjects)
		{
			unlockedObject.SetActive(_unlocked);
		}

		foreach (var icon in iconPivots)
		{
			icon.gameObject.SetActive(_unlocked);
		}
	}
}
