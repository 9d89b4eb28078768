/*
 * Shows one coloured debug cube per tracked mouse button while that button is held, placed at the
 * cursor's world position.
 */
using UnityEngine;

public class TestTouches : MonoBehaviour
{
    public GameObject DebugCube;
    private GameObject[] m_debugCubeInstances;

    private static Color[] ColorArray = { Color.red, Color.green, Color.blue, Color.white, Color.yellow, Color.magenta, Color.grey, Color.black };
    
	void Start ()
    {
        m_debugCubeInstances = new GameObject[2];

        // Index i maps to colour i and to mouse button i, so the two cubes cover the left button
        // (red) and the right button (green).
        for (int i = 0; i < m_debugCubeInstances.Length; ++i)
        {
            m_debugCubeInstances[i] = Instantiate(DebugCube) as GameObject;
            m_debugCubeInstances[i].renderer.material.color = ColorArray[i];
        }
	}
	
	void Update ()
    {
        for (int index=0; index<m_debugCubeInstances.Length; ++index)
        {
            if (Input.GetMouseButton(index))
            {
                Vector3 screenPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Input.mousePosition has a z of 0, so the converted point sits at the camera
                // plane; adding 2 shifts it along world z.
                screenPos.z += 2f;

                m_debugCubeInstances[index].transform.position = screenPos;
                m_debugCubeInstances[index].SetActive(true);
            }
            else
            {
                m_debugCubeInstances[index].SetActive(false);
            }
        }
	}
}
