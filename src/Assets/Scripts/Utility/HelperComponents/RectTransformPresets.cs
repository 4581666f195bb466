/*
 * Keeps a serialized list of anchor and pivot presets and copies a chosen preset onto a
 * RectTransform. Apply clamps the requested index into range. It returns false only when the list
 * is null or empty. The Presets property lazily creates the list so callers can add entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Puzzle.Scripts.Utility.HelperComponents
{
    [RequireComponent(typeof(RectTransform))]
    public class RectTransformPresets : MonoBehaviour
    {
        [SerializeField]
        private List<Preset> _presets;

        [Serializable]
        public struct Preset
        {
            public Vector2 AnchorMin;
            public Vector2 AnchorMax;
            public Vector2 Pivot;

            public Preset(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
            {
                AnchorMin = anchorMin;
                AnchorMax = anchorMax;
                Pivot = pivot;
            }

            /// <summary>
            /// Equality uses Vector2's own == on all three vectors, and Unity's Vector2 == treats
            /// nearly equal vectors as equal.
            /// </summary>
            public static bool operator ==(Preset a, Preset b)
            {
                return a.AnchorMax == b.AnchorMax
                       && a.AnchorMin == b.AnchorMin
                       && a.Pivot == b.Pivot;
            }

            public static bool operator !=(Preset a, Preset b)
            {
                return a.AnchorMax != b.AnchorMax
                       || a.AnchorMin != b.AnchorMin
                       || a.Pivot != b.Pivot;
            }
        }

        public List<Preset> Presets
        {
            get
            {
                // Apply does not go through this property, so an unset list stays null there and
                // Apply returns false.
                return _presets ?? (_presets = new List<Preset>());
            }
        }

        public bool Apply(int presetId, RectTransform rectTransform)
        {
            if (_presets == null || _presets.Count == 0)
                return false;
            // An out-of-range id picks an end preset: with 3 presets, id 5 uses index 2 and id -1
            // uses index 0.
            var preset = _presets[Mathf.Clamp(presetId, 0, _presets.Count - 1)];
            rectTransform.anchorMax = preset.AnchorMax;
            rectTransform.anchorMin = preset.AnchorMin;
            rectTransform.pivot = preset.Pivot;
            return true;
        }
    }
}
