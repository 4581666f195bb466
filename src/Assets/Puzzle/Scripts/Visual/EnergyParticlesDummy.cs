/*
 * Emits 30 particles every time the object is enabled. Update then draws them toward Target:
 * velocity steering in the first half of each particle's life, and positional interpolation onto
 * Target in the second half.
 */
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class EnergyParticlesDummy : MonoBehaviour
    {
        public Transform Target;

        private ParticleSystem _ps;

        private void OnEnable()
        {
            _ps = _ps ?? GetComponent<ParticleSystem>();
            _ps.Emit(30);
        }

        private void Update()
        {
            if (_ps == null || _ps.particleCount == 0)
            {
                return;
            }

            var particles = new ParticleSystem.Particle[_ps.main.maxParticles];
            var numParticlesAlive = _ps.GetParticles(particles);

            for (int i = 0; i < numParticlesAlive; i++)
            {
                var p = particles[i];
                // f is remaining life over total life, falling from 1 to 0. Above 0.5 the velocity
                // is nudged. At or below 0.5 the position is interpolated.
                float f = p.remainingLifetime / p.startLifetime;
                if (f > 0.5f)
                {
                    particles[i].velocity += (Target.position - p.position) * 0.025f;
                }
                else
                {
                    // For example, at f = 0.2 the particle is placed 20% of the way from Target to
                    // its current position, so it ends exactly at Target.
                    particles[i].position = Vector3.Lerp(Target.position, p.position, f);
                }
            }

            _ps.SetParticles(particles, numParticlesAlive);
        }
    }
}
