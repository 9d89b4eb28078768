/*
 * Each left mouse click loads the next scene in build order, wrapping from the last scene back to
 * the first.
 */
using UnityEngine;

public class TestLevelSwither : MonoBehaviour {
	static int LevelID = 0;

	void Start () {
	
	}
	
	void Update () {
		if(Input.GetMouseButtonDown(0))
		{
			LevelID = (LevelID + 1) % Application.levelCount;
			Application.LoadLevel(LevelID);
		}
	}
}
