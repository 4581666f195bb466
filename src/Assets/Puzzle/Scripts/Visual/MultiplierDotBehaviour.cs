namespace Puzzle.Scripts.Visual
{
    using UnityEngine;

    /// <summary>
    /// Lets a multiplier dot float around its initial position.
    /// </summary>
    public class MultiplierDotBehaviour : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// The rect transform.
        /// </summary>
        private RectTransform _rectTransform;

        /// <summary>
        /// The position offset.
        /// </summary>
        private Vector2 _positionOffset;

        /// <summary>
        /// The progress offset.
        /// </summary>
        private float _progressOffset;

        #endregion

        #region Methods

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The starting position is the centre of the float, so it is read here before Update
            // moves the dot.
            _positionOffset = _rectTransform.anchoredPosition;
            // A random phase per dot keeps dots from moving in step.
            _progressOffset = Random.Range(0, Mathf.PI * 2);
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        private void Update()
        {
            var now = _progressOffset + Mathf.PerlinNoise(Time.time, 0);
            // Opposite signs on the phase make x and y drift apart, so the path is not a fixed
            // circle.
            var x = Mathf.Cos(Time.time - now);
            var y = Mathf.Sin(Time.time + now);
            // Each axis stays within ±4 units of the starting position.
            _rectTransform.anchoredPosition = _positionOffset + new Vector2(x, y) * 4f;
        }

        #endregion
    }
}
