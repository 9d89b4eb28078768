/*
 * Shows either the locked or the unlocked set of objects: setup activates one array and
 * deactivates the other.
 */
using UnityEngine;

public class MenuPageGallery : BaseMonoBehaviour {
	//set in editor
	public GameObject[] lockedObjects;
	public GameObject[] unlockedObjects;

	public void setup(bool _unlocked) {
		foreach (var lockedObject in lockedObjects) {
			lockedObject.SetActive(!_unlocked);
		}

		foreach (var unlockedObject in unlockedObjects) {
			unlockedObject.SetActive(_unlocked);
		}
	}
}
