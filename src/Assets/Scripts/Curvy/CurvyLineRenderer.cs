/*
 * In the editor, while the object is selected and the game is not playing, samples a Curvy UI
 * spline between two normalized positions. The sampled points go into the attached LineRenderer
 * with a fixed width and shadows off. While playing, this component does not touch the line.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.DevTools;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;

namespace Puzzle.Scripts.Visual
{
    [RequireComponent(typeof(LineRenderer))]
    public class CurvyLineRenderer : MonoBehaviour
    {
        [SerializeField][CanBeNull] private CurvyUISpline _spline = null;
        [SerializeField] [FluffyUnderware.DevTools.Min(2)] private int _pointsNumber = 0;
        [SerializeField] [Range(0, 1)] private float _start = 0.0f;
        [SerializeField] [Range(0, 1)] private float _end = 1.0f;
        [SerializeField] [FluffyUnderware.DevTools.Min(0.01f)] private float _width = 0.0f;
        
        private void OnDrawGizmosSelected()
        {
            if (Application.isPlaying || _spline == null)
            {
                return;
            }

            // _start is pulled down to _end so the sampled range never runs backwards. This writes
            // the serialized field itself.
            if (_start > _end)
            {
                _start = _end;
            }
            
            var lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.shadowCastingMode = ShadowCastingMode.Off;
            lineRenderer.receiveShadows = false;
            lineRenderer.startWidth = lineRenderer.endWidth = _width;
            lineRenderer.widthMultiplier = 1.0f;
            lineRenderer.positionCount = _pointsNumber;
            
            var points = new Vector3[_pointsNumber];
            // Points 0 to n-2 are spread evenly over [_start, _end], and the last point is sampled
            // at _end directly so the line ends exactly there. For example, 5 points over 0.2 to
            // 0.6 sample at 0.2, 0.3, 0.4, 0.5 and 0.6.
            for (var i = 0; i < points.Length - 1; ++i)
            {
                var t = (float) i / (points.Length - 1);
                points[i] = _spline.Interpolate(Remap(t, 0, 1, _start, _end));
            }
            points[points.Length - 1] = _spline.Interpolate(_end);
            lineRenderer.SetPositions(points);
        }
        
        private static float Remap(float value, float from1, float to1, float from2, float to2)
        {
            // Maps linearly from [from1, to1] to [from2, to2]. For example, 0.5 from [0, 1] to
            // [0.2, 0.6] gives 0.4.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
