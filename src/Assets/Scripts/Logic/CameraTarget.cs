/*
 * Each frame, moves the object a fraction _proportion of the way toward the average position of
 * _targets.
 */
using UnityEngine;

namespace Assets.Puzzle.Scripts.Logic
{
    public class CameraTarget : MonoBehaviour
    {
        [ SerializeField ] [ Range (0.001f, 1) ] private float _proportion;
        [ SerializeField ] private Transform[ ] _targets;

        private Transform _transform;

        private void Awake()
        {
            _transform = gameObject.transform;
        }

        private void Update()
        {
            var sum = Vector3.zero;

            for (var i = 0; i < _targets.Length; i++)
            {
                sum += _targets[ i ].position;
            }
            
            // _targets must not be empty, because the average divides by its length. With
            // proportion 0.1, x moves from 0 toward an average of 10 as 1, then 1.9. The step is
            // per frame and is not scaled by time.
            _transform.position = Vector3.Lerp(_transform.position, sum / _targets.Length, _proportion);
        }
    }
}
