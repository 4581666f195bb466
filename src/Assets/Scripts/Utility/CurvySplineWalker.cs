/*
 * Puts this object on the assigned spline at the normalized position each frame, in the editor and
 * in play mode.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Puzzle.Scripts.Utility
{
    /// <summary>
    /// Runs in edit mode, so moving the slider in the inspector moves the object at once.
    /// </summary>
    [ExecuteInEditMode]
    public class CurvySplineWalker : MonoBehaviour
    {
        [SerializeField]
        private CurvySpline _spline;

        [SerializeField, Range(0f, 1f)]
        private float _position;

        public void Update()
        {
            if (_spline == null) return;
            transform.localPosition = _spline.Interpolate(_position);
        }
    }
}
