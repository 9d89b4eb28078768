/*
 * Lets the live debug view set the camera's transparency sort mode. The setter touches the camera
 * only when the value changes, so the object needs a Camera component.
 */
using UnityEngine;

public class TransparencySortMode : MonoBehaviour {
    UnityEngine.TransparencySortMode sortMode;

    [BtmEditorLiveDebugViewData("SortMode")]
    public UnityEngine.TransparencySortMode SortMode
    {
        get { return sortMode; }
        set
        {
            if (sortMode != value)
            {
                sortMode = value;

                camera.transparencySortMode = sortMode;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
