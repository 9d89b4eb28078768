/*
 * Logs the instance IDs of this object and of two linked references, destroys the first link on a
 * left click, and logs the IDs again on a right click.
 */
using UnityEngine;

public class TestLinks : MonoBehaviour
{
    public GameObject m_links1;
    public Transform m_links2;

	void Start ()
    {
        Debug.Log(name + "ID " + gameObject.GetInstanceID());
        Debug.Log(m_links1.name + "ID " + m_links1.GetInstanceID());
        Debug.Log(m_links2.name + "ID " + m_links2.GetInstanceID());
	}
	
	void Update ()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Debug.Log("Destroy");
            // Unity's overloaded null check reports true once the object is destroyed, so later
            // left clicks skip the call.
            if (m_links1 != null)
                Destroy(m_links1);
        }
        else if (Input.GetMouseButtonDown(1))
        {
            Debug.Log(name + "ID " + gameObject.GetInstanceID());
            Debug.Log(m_links1.name + "ID " + m_links1.GetInstanceID());
            Debug.Log(m_links2.name + "ID " + m_links2.GetInstanceID());
            Debug.Log(m_links1.name);
        }
	}
}
