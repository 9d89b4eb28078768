/*
 * Exposes element 3 of a serialized four-element bool array as an editor property, and logs in
 * every frame where it is true.
 */
using UnityEngine;

public class TestFixedArraySizeSerialization : MonoBehaviour
{
    [SerializeField]
    protected bool[] m_connec = new bool[4];

    [BtmEditorData("Connector4", "Connector 3")]
    public bool ConnectorN
    {
        get { return m_connec[3]; }
        set { m_connec[3] = value; }
    }
	
    void Awake()
    {
        
    }


	void Start()
	{
	
	}
	
	void Update()
	{
        if (ConnectorN)
        {
            Debug.Log("Ok");
        }
	}
}
