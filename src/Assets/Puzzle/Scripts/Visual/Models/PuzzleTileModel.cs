namespace Puzzle.Scripts.Visual.Models
{
    using Puzzle.Scripts.Logic;
    using UnityEngine;

    /// <summary>
    /// Model for visualisation of a puzzle tile.
    /// </summary>
    [ExecuteInEditMode]
    public class PuzzleTileModel : MonoBehaviour 
    {
        #region Fields

        /// <summary>
        /// The sprite.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _sprite;

        /// <summary>
        /// The color.
        /// </summary>
        private PuzzleTileColor _color;

        /// <summary>
        /// The frame offset.
        /// </summary>
        private float _frameOffset;

        /// <summary>
        /// The color index.
        /// </summary>
        private float _colorIdx;

        /// <summary>
        /// The color line index.
        /// </summary>
        private float _colorLineIdx;

        /// <summary>
        /// The nuber line index.
        /// </summary>
        private float _nuberLineIdx;

        /// <summary>
        /// The part of the chain.
        /// </summary>
        private bool _partOfAChain;

        /// <summary>
        /// The visible.
        /// </summary>
        private bool _visible;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>The number.</value>
        public int Number
        {
            set
            {
                // The sprite may be unassigned while running in edit mode; the value is then
                // dropped.
                if (_sprite == null)
                {
                    return;
                }

                // Clamped to 1..3, so 0 maps to 0, 2 to 0.25 and 5 to 0.5.
                value = value < 1 ? 1 : value > 3 ? 3 : value;
                _nuberLineIdx = 0.25f * (value - 1);
                // The sprite colour packs all four indices, so every setter rewrites all channels
                // from the stored fields.
                _sprite.color = new Color(_frameOffset, _colorIdx, _colorLineIdx, _nuberLineIdx);
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public PuzzleTileColor Color
        {
            set
            {
                if(_sprite == null)
                {
                    return;
                }

                var colorLineIndex = 0;

                if (_partOfAChain)
                {
                    _colorIdx = 1;
                    colorLineIndex = 3;
                }
                else
                {
                    // The enum value is placed 0.1/7 into its slot: value 2 gives 2.1 / 7 = 0.3.
                    // Values above 6 give more than 1.
                    _colorIdx = ((int)value + 0.1f) / 7f;
                    switch (value)
                    {
                        case PuzzleTileColor.Undefined:
                            colorLineIndex = 1;
                            break;
                        case PuzzleTileColor.Universal:
                            colorLineIndex = 2;
                            break;
                    }
                }

                _colorLineIdx = 0.25f * colorLineIndex;
                _sprite.color = new Color(_frameOffset, _colorIdx, _colorLineIdx, _nuberLineIdx);
                // The given colour is kept even when chained, so later refreshes can re-evaluate
                // it.
                _color = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PuzzleTileModel"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get
            {
                return _visible;
            }

            set
            {
                _sprite.enabled = value;
                _visible = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the included to linear chain event.
        /// </summary>
        public void IncludedToLinearChain()
        {
            // Reapplying the stored colour makes the setter take the chain branch.
            _partOfAChain = true;
            Color = _color;
        }

        /// <summary>
        /// Raises the removed from linear chain event.
        /// </summary>
        public void RemovedFromLinearChain(PuzzleTileColor tileColor)
        {
            // The flag has to be cleared first, because the Color setter reads it.
            _partOfAChain = false;
            Color = tileColor;
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            // Random per-tile offset in [0, 1], so tiles do not share the same frame offset.
            _frameOffset = UnityEngine.Random.Range(0f, 1f);
            // Tiles are shown in the editor but start hidden in play mode until Visible is set.
            _visible = !Application.isPlaying;
            _sprite.enabled = _visible;
        }

        /// <summary>
        /// Raises the application pause event.
        /// </summary>
        /// <param name="pauseStatus">If set to <c>true</c> pause status.</param>
        private void OnApplicationPause(bool pauseStatus)
        {
            // Rewrites the packed sprite colour from the stored fields on pausing and on resuming.
            Color = _color;
        }

        /// <summary>
        /// Raises the application focus event.
        /// </summary>
        /// <param name="hasFocus">If set to <c>true</c> has focus.</param>
        private void OnApplicationFocus(bool hasFocus)
        {
            Color = _color;
        }

        #endregion
    }
}
