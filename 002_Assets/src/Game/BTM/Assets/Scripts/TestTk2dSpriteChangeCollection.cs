using UnityEngine;

/// <summary>
/// Test for change a block visual based on tk2dSprite when the tk2dSprite are linked to different Collections.
/// This allows to tweak all the properties of the blocks when using tk2dSprite.
/// </summary>
[RequireComponent(typeof(BtmBlockBase))]
public class TestTk2dSpriteChangeCollection : MonoBehaviour
{
    BtmBlockBase m_block;
    tk2dSprite m_visual;
    
    void Start()
    {
        m_block = GetComponent<BtmBlockBase>();

        // Looked up once; without a VisualBase or a tk2dSprite on it, m_visual stays null and
        // Update ignores the keys.
        if (m_block.VisualBase != null)
        {
            m_visual =  m_block.VisualBase.GetComponent<tk2dSprite>();
        }
    }
    
	void Update()
	{
        if (m_visual != null)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                m_visual.spriteId = 1;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                m_visual.spriteId = 0;
            }
        }
	}
}
