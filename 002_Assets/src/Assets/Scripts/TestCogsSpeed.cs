/*
 * Drives the four outer cogs from the central cog's rotation. Each frame, the central cog's change
 * in z angle, scaled by RotationFactor, is added to the outer cogs, and the up arrow resets every
 * cog to a fixed starting pose.
 */
using UnityEngine;

[RequireComponent(typeof(CogsPrefab))]
public class TestCogsSpeed : MonoBehaviour
{
    protected CogsPrefab m_cogsPrefab;
    public float CentralSpeed = 1f;
    public float RotationFactor = 1f;

    protected Vector3 m_centralAngles = Vector3.zero;
    protected Vector3 m_centralAnglesOffset = Vector3.zero;
    protected float m_offset = 22.5f;

    protected Vector3 m_lastEurlerAngle = Vector3.zero;
    	
	void Start ()
    {
        m_cogsPrefab = GetComponent<CogsPrefab>();
        m_centralAngles = m_cogsPrefab.CogCentral.transform.eulerAngles;
	}
	
	void Update ()
    {
        Vector3 eulerAngle = m_cogsPrefab.CogCentral.transform.eulerAngles;
        // DeltaAngle returns the last angle minus the current one, wrapped into -180..180, so the
        // outer cogs turn opposite to the central one; e.g. z going from 10 to 15 gives -5.
        float deltaAngle = Mathf.DeltaAngle(eulerAngle.z, m_lastEurlerAngle.z);

        m_lastEurlerAngle = eulerAngle;

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            m_cogsPrefab.CogCentral.transform.eulerAngles = Vector3.zero;

            m_centralAnglesOffset = new Vector3(0f, 0f, m_offset);
            m_cogsPrefab.CogE.transform.eulerAngles = m_centralAnglesOffset;
            m_cogsPrefab.CogW.transform.eulerAngles = m_centralAnglesOffset;
            m_cogsPrefab.CogN.transform.eulerAngles = m_centralAnglesOffset;
            m_cogsPrefab.CogS.transform.eulerAngles = m_centralAnglesOffset;
        }

        // CogE serves as the reference, and copying its angle to all four cogs keeps them in step.
        Vector3 eulerAngleCogsOffset = m_cogsPrefab.CogE.transform.eulerAngles;
        eulerAngleCogsOffset.z += RotationFactor * deltaAngle;

        m_cogsPrefab.CogE.transform.eulerAngles = eulerAngleCogsOffset;
        m_cogsPrefab.CogW.transform.eulerAngles = eulerAngleCogsOffset;
        m_cogsPrefab.CogN.transform.eulerAngles = eulerAngleCogsOffset;
        m_cogsPrefab.CogS.transform.eulerAngles = eulerAngleCogsOffset;
    }
}
