/*
 * Asset wrapping the particle system prefab used for a looping effect.
 */
using UnityEngine;

public class ParticleLoop : ScriptableObject
{
    public ParticleSystem particleSystem;
}
