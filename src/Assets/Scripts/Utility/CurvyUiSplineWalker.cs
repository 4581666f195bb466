/*
 * Places this object on the assigned UI spline at the normalized position, but only in the editor,
 * while not playing.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Puzzle.Scripts.Utility
{
    public class CurvyUiSplineWalker : MonoBehaviour
    {
        [SerializeField]
        private CurvyUISpline _spline;

        [SerializeField, Range(0f, 1f)]
        private float _position;

        private void OnDrawGizmos()
        {
            // Gizmo drawing is used as the editor hook: positions are not updated in play mode or
            // when no spline is assigned.
            if (Application.isPlaying || _spline == null)
                return;
            transform.position = _spline.Interpolate(_position);
        }
    }
}
