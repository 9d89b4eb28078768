/*
 * Looping feedback asset pairing an audio node with a particle loop.
 */
using UnityEngine;

public class FeedbackLoop : Feedback
{
    public AudioNodesBase audio;
    public ParticleLoop particle;
}
