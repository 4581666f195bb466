/*
 * Wraps one ParticleSystem. Emit moves it, tints the start colour and emits a burst. Clear stops
 * it and removes its particles. Done turns true once no particle is alive.
 */
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
    public class SoulEffect : MonoBehaviour
    {
        private Transform _transform;
        private ParticleSystem _ps0;

        /// <summary>
        /// The main module is a struct handle, and writes to it go straight to the particle system.
        /// </summary>
        private ParticleSystem.MainModule _main0;

        public bool Done => !_ps0.IsAlive();

        public void Emit(Vector3 position, Color color, int amount = 1)
        {
            _transform.position = position;

            _main0.startColor = color;

            // Amounts below 1 are raised to 1, so 0 or -3 still emit one particle.
            _ps0.Emit(amount < 1 ? 1 : amount);
        }

        public void Clear()
        {
            _ps0.Stop(true);
            _ps0.Clear(true);
        }

        private void Awake()
        {
            _transform = gameObject.transform;
            
            _main0 = (_ps0 = GetComponent<ParticleSystem>()).main;
        }
    }
}
