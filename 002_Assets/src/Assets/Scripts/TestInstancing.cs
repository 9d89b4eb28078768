using UnityEngine;

public class TestInstancing : MonoBehaviour {

    public Transform TestPrefab;
	// Use this for initialization
	void Start () {
        // Creates one copy at start; TestPrefab must be assigned.
        Instantiate(TestPrefab);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
