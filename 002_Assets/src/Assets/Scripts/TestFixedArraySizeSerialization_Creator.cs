/*
 * Spawns a Template copy at start, then one more each frame while the right mouse button is held.
 */
using UnityEngine;

public class TestFixedArraySizeSerialization_Creator : MonoBehaviour
{
    public GameObject Template;
    
	void Start()
	{
        Instantiate(Template);
	}
	
	void Update()
	{
        if (Input.GetMouseButton(1))
        {
            Instantiate(Template);
        }
	}
}
