using UnityEngine;

/// <summary>
/// This is to test the tweak on tk2dSprite for the editor. This require a spriteCollection in the tk2dSprite.
/// </summary>
[RequireComponent(typeof(tk2dSprite))]
public class tk2dSpriteTweakTest : MonoBehaviour
{
    private tk2dSprite m_sprite;
    
	void Start ()
    {
        m_sprite = GetComponent<tk2dSprite>();
	}
	
	void Update ()
    {
	    if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Switches between ids 0 and 1, so the collection needs at least two sprites.
            m_sprite.spriteId = 0;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            m_sprite.spriteId = 1;
        }
	}
}
