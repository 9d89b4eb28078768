/*
 * Creates a BtmSprite under this object and loads its graphics with 1, 1 and red. While left
 * control and the left mouse button are held, it passes the origin and the cursor's world x and y
 * to Orientate.
 */
using UnityEngine;

public class TestSpriteOrientate : MonoBehaviour
{
    BtmSprite m_testSprite;

	// Use this for initialization
	void Start ()
    {
        m_testSprite = BtmSprite.CreateBtmSprite("SpriteTest", gameObject, null);

        m_testSprite.LoadGraphics(1f, 1f, Color.red);
	}
	
	// Update is called once per frame
	void Update ()
    {
	    if (Input.GetKey(KeyCode.LeftControl) && Input.GetMouseButton(0))
        {
            Vector3 pos = Camera.allCameras[0].ScreenToWorldPoint(Input.mousePosition);
            m_testSprite.Orientate(0f, 0f, pos.x, pos.y, 0f);
        }
	}
}
