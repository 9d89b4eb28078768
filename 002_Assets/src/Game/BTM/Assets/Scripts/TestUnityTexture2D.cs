/*
 * On the up arrow, logs the assigned texture's width and height between separator lines, or logs
 * an error when no texture is assigned.
 */
using UnityEngine;

public class TestUnityTexture2D : MonoBehaviour
{
    public Texture2D TestTexture;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	    if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            if (TestTexture != null)
            {
                Debug.Log("-------------");
                Debug.Log("Texture infos");
                Debug.Log("w: " + TestTexture.width + ", h: " + TestTexture.height);
                Debug.Log("-------------");
            }
            else
            {
                Debug.LogError("No texture provided");
            }
        }
	}
}
