/*
 * Moves a CharacterController with the arrow keys and crouches it while right control is held.
 * Update only records input, and FixedUpdate applies any pending crouch and then the move.
 */
using UnityEngine;

public class TestCrouchCharCtrl : MonoBehaviour
{
    Vector3 m_move = Vector3.zero;
    CharacterController m_controller;
    
    bool m_bCrouch = false;

    float m_height;
    float m_heightCrouch;
    float m_offset;
    float m_offsetCrouch;

    public float CrouchHeightFactor = .5f;

    bool m_bNeedCrouch = false;
    bool m_bNeedCrouchValue = false;

	void Start()
	{
        m_controller = GetComponent<CharacterController>();

        m_height = m_controller.height;
        m_offset = m_controller.center.y;

        m_heightCrouch = CrouchHeightFactor * m_height;
        // With height 2, center y 1 and factor .5, this gives a crouch height of 1 and a crouch
        // center y of .5.
        m_offsetCrouch = m_offset - CrouchHeightFactor;
	}
	
	void Update()
	{
        m_move = Vector3.zero;

        // Adds a constant downward pull of one unit to every move.
        m_move += Vector3.down;

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            m_move += Vector3.left * .5f;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            m_move -= Vector3.left * .5f;
        }

        // Key down and key up are reported only in their own frame, so they are stored as a
        // pending request; if both happen before a physics step, only the last value is applied.
        if (Input.GetKeyDown(KeyCode.RightControl))
        {
            m_bNeedCrouch = true;
            m_bNeedCrouchValue = true;
        }
        else if (Input.GetKeyUp(KeyCode.RightControl))
        {
            m_bNeedCrouch = true;
            m_bNeedCrouchValue = false;
        }
	}

    void FixedUpdate()
    {
        if (m_bNeedCrouch)
        {
            m_bNeedCrouch = false;
            _crouch(m_bNeedCrouchValue);
        }

        m_controller.Move(m_move);
    }

    void _crouch(bool _bCrouch)
    {
        // Skips the change when the controller is already in the requested state.
        if (m_bCrouch != _bCrouch)
        {
            Vector3 pos = m_controller.center;
            
            m_bCrouch = _bCrouch;

            if (m_bCrouch)
            {
                pos.y = m_offsetCrouch;

                m_controller.height = m_heightCrouch;
            }
            else
            {
                pos.y = m_offset;

                m_controller.height = m_height;
            }

            m_controller.center = pos;
        }
    }
}
