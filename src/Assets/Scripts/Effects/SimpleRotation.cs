/*
 * Sets an absolute rotation each frame from an accumulated angle about _vector, which replaces any
 * other rotation on the transform.
 */
using UnityEngine;

namespace Assets.Puzzle.Scripts.Effects
{
    public class SimpleRotation : MonoBehaviour
    {
        [ SerializeField ] private float _speed;
        [ SerializeField ] private Vector3 _vector;

        private Transform _transform;
        private float _angle;

        private void Awake()
        {
            _transform = gameObject.transform;
        }

        private void Update()
        {
            // The angle grows without bound, and AngleAxis accepts any value, wrapping it
            // naturally.
            _angle += _speed * Time.deltaTime;
            _transform.rotation = Quaternion.AngleAxis(_angle, _vector);
        }
    }
}
