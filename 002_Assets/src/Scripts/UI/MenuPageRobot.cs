/*
 * Drives a chapter page from its save data: setup writes the memory-block count into the label,
 * then turns the chapter state into object visibility. Awake merges the three visibility arrays
 * into one list without duplicates, with a parallel array of flags. Each setup marks every entry
 * active, clears the entries listed for the current state, and applies all the flags in one pass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuPageRobot : BaseMonoBehaviour {
	public string memoryBlockCountFormat = "{0} / 15";

	public UILabel memoryBlockCountLabel;

	public GameObject[] inactiveWhenLocked;
	public GameObject[] inactiveWhenUnlocked;
	public GameObject[] inactiveWhenRepaired;

	private GameObject[] allObjects;
	private bool[] allObjectStates;

	protected void Awake() {
		initObjectList();
	}

	public void setup(ChapterSave _chapter) {
		memoryBlockCountLabel.text = memoryBlockCountFormat.format(_chapter.memoryBlockCount);
		// Uses allObjects, which Awake builds, so this has to run after Awake.
		setup(_chapter.state);
	}

	private void initObjectList() {
		// An object listed in several arrays appears only once, so a single flag decides its final
		// state.
		var list = new List<GameObject>(inactiveWhenLocked);
		addDistinct(list, inactiveWhenUnlocked);
		addDistinct(list, inactiveWhenRepaired);
		allObjects = list.ToArray();
		allObjectStates = new bool[allObjects.Length];
	}

	private void addDistinct(List<GameObject> _list, GameObject[] _array) {
		for (int i = 0; i < _array.Length; i++) {
			var go = _array[i];
			if (!_list.Contains(go)) {
				_list.Add(go);
			}
		}
	}

	public void setup(ChapterState _state) {

		//activate all
		//we don't just call SetActive everywhere here to avoid iterating twice in the arrays
		for (int i = 0; i < allObjects.Length; i++) {
			allObjectStates[i] = true;
		}

		//deactivate what we don't want
		switch (_state) {
			// Hidden is handled the same way as Locked. Any state not listed throws.
			case ChapterState.Hidden:
			case ChapterState.Locked:
				setActive(inactiveWhenLocked, false);
				break;
			case ChapterState.Unlocked:
				setActive(inactiveWhenUnlocked, false);
				break;
			case ChapterState.Repaired:
				setActive(inactiveWhenRepaired, false);
				break;
			default:
				throw new ArgumentOutOfRangeException("_state");
		}

		applyStates();
	}

	private void setActive(GameObject[] _objects, bool _active) {
		for (int i = 0; i < _objects.Length; i++) {
			var index = allObjects.IndexOf(_objects[i]);
			allObjectStates[index] = _active;
		}
	}

	private void applyStates() {
		for (int i = 0; i < allObjects.Length; i++) {
			allObjects[i].SetActive(allObjectStates[i]);
		}
	}
}
