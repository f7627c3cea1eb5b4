/*
 * Steers every live particle of this object's particle system straight toward the anode target
 * each frame, drawing them larger as they close in.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ElectronBeamFocuser : MonoBehaviour
{
    public float speed = 10f;         // how fast the electrons move toward anode
    public Transform anodeTarget;     // where to collapse/focus the beam
    public float startSizeMin = 0.02f;
    public float startSizeMax = 0.04f;

    private ParticleSystem ps;
    private ParticleSystem.Particle[] particles;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        // Sized to the system's maximum so that one GetParticles call can return every live
        // particle.
        particles = new ParticleSystem.Particle[ps.main.maxParticles];
    }

    void LateUpdate()
    {
        int num = ps.GetParticles(particles);
        if (anodeTarget == null)
            return;

        Vector3 focusPoint = anodeTarget.position;

        for (int i = 0; i < num; i++)
        {
            Vector3 dir = (focusPoint - particles[i].position).normalized;
            particles[i].velocity = dir * speed;

            float distance = Vector3.Distance(particles[i].position, focusPoint);
            float t = Mathf.Clamp01(distance / 2f);
            // Particles 2 or more units away get startSizeMin and closer ones grow toward
            // startSizeMax; at distance 1, t is 0.5 and the size is 0.03.
            particles[i].startSize = Mathf.Lerp(startSizeMax, startSizeMin, t);
        }

        ps.SetParticles(particles, num);
    }
}
