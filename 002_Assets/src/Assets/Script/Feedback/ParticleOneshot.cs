/*
 * Asset wrapping the particle system prefab used for a oneshot effect.
 */
using UnityEngine;

public class ParticleOneshot : ScriptableObject
{
    public ParticleSystem particleSystem;
}
