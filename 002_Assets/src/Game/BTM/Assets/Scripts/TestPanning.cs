/*
 * Enables and plays the attached AudioSource on OnSelectedBegin, and stops and disables it on
 * OnSelectedEnd. Start must run first, since it fetches the source and turns off playOnAwake.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TestPanning : MonoBehaviour
{
    AudioSource audioSource;

	// Use this for initialization
	void Start ()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
	}
	
	// Update is called once per frame
	void Update ()
    {
	    
	}

    public void OnSelectedBegin()
    {
        audioSource.enabled = true;
        audioSource.Play();
    }

    public void OnSelectedEnd()
    {
        audioSource.Stop();
        audioSource.enabled = false;
    }
}
