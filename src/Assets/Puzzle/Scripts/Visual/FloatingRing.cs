/*
 * Drifts a ring around its starting local position with Perlin noise every frame, and moves its
 * shadow by the same offset scaled by _shadowMultiplier.
 */
using UnityEngine;
using Range = UnityEngine.RangeAttribute;

namespace Puzzle.Scripts.Visual
{
    public class FloatingRing : MonoBehaviour
    {
        [SerializeField] private Transform _ringTransform;
        [SerializeField] private Transform _shadowTransform;
        [SerializeField] private float _speed;
        [SerializeField] private Vector2 _range;
        [SerializeField, @Range(1, 10)] private float _shadowMultiplier;
        private Vector3 _ringOffset;
        private Vector3 _shadowOffset;

        private void Awake()
        {
            _ringOffset = _ringTransform.localPosition;
            _shadowOffset = _shadowTransform.localPosition;
        }

        private void Update()
        {
            // PerlinNoise gives roughly 0..1, so x and y fall within about -1..1. y is further
            // scaled by a sine, and the offset's z stays 0, so the ring stays within ±_range.x
            // horizontally and ±_range.y vertically.
            var x = 1 - Mathf.PerlinNoise(Time.time * _speed, 0) * 2;
            var y = 1 - Mathf.PerlinNoise(0, Time.time * _speed) * 2;
            var z = Mathf.Sin(Time.time * _speed);

            var offset = new Vector3(_range.x * x, _range.y * y * z);

            _ringTransform.localPosition = _ringOffset + offset;
            _shadowTransform.localPosition = _shadowOffset + offset * _shadowMultiplier;
        }
    }
}
