// Stand-in for the Curvy splines asset (FluffyUnderware.Curvy 2.x): a spline through its child control points,
// interpolated linearly by the relative position along it.
using System.Linq;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        public Vector3 Interpolate(float tf)
        {
            var points = Enumerable.Range(0, transform.childCount).Select(i => transform.GetChild(i).position).ToArray();
            if (points.Length == 0)
                return transform.position;
            if (points.Length == 1)
                return points[0];
            var f = Mathf.Clamp01(tf) * (points.Length - 1);
            var i0 = System.Math.Min(Mathf.FloorToInt(f), points.Length - 2);
            return Vector3.Lerp(points[i0], points[i0 + 1], f - i0);
        }
    }

    public class CurvyUISpline : CurvySpline
    {
    }
}

namespace FluffyUnderware.DevTools
{
    using System;

    /// <summary>Stand-in for Curvy's DevTools inspector attribute: a minimum value shown in the editor.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float minValue, string label = "", string tooltip = "") { }
    }
}
