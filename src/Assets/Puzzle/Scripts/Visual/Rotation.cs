/*
 * Spins the object about its own position around the inspector axis at _speed degrees per second.
 */
using UnityEngine;

namespace Assets.Puzzle.Scripts.Visual
{
    public class Rotation : MonoBehaviour
    {
        [ SerializeField ] private float _speed;
        [ SerializeField ] private Vector3 _axis;

        private Transform _transform;

        private void Awake()
        {
            _transform = gameObject.transform;
        }

        private void Update()
        {
            // The rotation is incremental, so it adds to whatever rotation the transform already
            // has.
            _transform.RotateAround(_transform.position, _axis, _speed * Time.deltaTime);
        }
    }
}
