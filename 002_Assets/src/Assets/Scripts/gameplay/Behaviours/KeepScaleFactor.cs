/*
 * Keeps the sign of the object's world x scale fixed. Awake records the world scale and forces x
 * positive or negative for those modes. Each LateUpdate flips local x if the world x sign now
 * differs, which cancels a mirroring parent.
 */
using UnityEngine;


public class KeepScaleFactor : BaseMonoBehaviour
{
    public enum eKeepMode
    {
        AsItWasOnAwake,
        Positive,
        Negative
    }

    protected Transform m_transform;

    public eKeepMode    KeepMode;

    public Transform transform { get { return m_transform; } }

    void Awake()
    {
        m_transform = base.transform;

        startScale = m_transform.lossyScale;
        switch (KeepMode)
        {
            case eKeepMode.Negative:
                if (startScale.x > 0)
                    startScale.x *= -1;
                break;

            case eKeepMode.Positive:
                if (startScale.x < 0)
                    startScale.x *= -1;
                break;
        }
    }

    Vector3 startScale;
    void LateUpdate()
    {
        // A product below zero means the signs are opposite; a zero x on either side never
        // triggers a flip.
        if (m_transform.lossyScale.x * startScale.x < 0)
        {
            _reverse();
        }
    }

    void _reverse()
    {
        Vector3 s = m_transform.localScale;
        s.x *= -1;
        m_transform.localScale = s;
    }
}
