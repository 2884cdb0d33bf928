/*
 * Adds a build particle effect 0.55 units above this object.
 */
using UnityEngine;

public class BuildPlacementParticle : MonoBehaviour
{
    void Start()
    {
        ParticleSystem particle = Instantiate(Resources.Load<ParticleSystem>("Effects/Build Particle"));
        particle.transform.SetParent(transform);
        particle.transform.localPosition = new Vector3(0, 0.55f, 0);
        particle.playOnAwake = false;
        // Fast-forwards by Time.time modulo the lifetime, so effects created at different times
        // stay in step.
        particle.Simulate(Time.time % particle.startLifetime);
        particle.Play();
    }
}
