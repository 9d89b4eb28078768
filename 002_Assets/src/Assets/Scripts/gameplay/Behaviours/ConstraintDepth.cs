/*
 * Pins the object's world z to Depth after each frame's updates while keeping x and y.
 */
using UnityEngine;

/// <summary>
/// Constraint depth.
/// </summary>
public class ConstraintDepth : BaseMonoBehaviour 
{
    protected Transform m_transform;

    public float Depth;

    public Transform transform { get { return m_transform; } }

    void Awake()
    {
        m_transform = base.transform;    
    }

    void LateUpdate()
    {
        Vector3 pos = m_transform.position;
        pos.z = Depth;
        m_transform.position = pos;
    }
}
