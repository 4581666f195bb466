/*
 * Drives the eye sprites, which fade in as puzzle tiles disappear from the field. Level events set
 * things up: LevelLoaded records the starting tile count and reveals the sprites fully
 * transparent, LevelFinishedWith shows the rays, and LevelDestroy hides everything and zeroes the
 * count. Each fixed step, FixedUpdate counts the active tiles and sets both sprites' alpha to the
 * fraction of tiles gone.
 */
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class Eye : MonoBehaviour
    {
        #region Variables

        private static Eye _eye;

        #region Serialized

        [SerializeField]
        private SpriteRenderer _eyeSprite;

        [SerializeField]
        private SpriteRenderer _eyeLightSprite;

        [SerializeField]
        private SpriteRenderer _raysSprite;

        #endregion
        #region Variables

        private int _puzzleTilesNumber;

        #endregion
        #endregion

        /// <summary>
        /// If no Eye exists in the scene, a new GameObject carrying one is created.
        /// </summary>
        public static Eye Instance
        {
            get {
                if (_eye != null)
                {
                    return _eye;
                } 

                var instance = FindObjectOfType<Eye>() ?? new GameObject("Eye").AddComponent<Eye>();
                return _eye ?? (_eye = instance);
            } 
        }

        private void Awake()
        {
            if (_eye != null && _eye != this)
            {
                Destroy(this.gameObject);
                return;
            }
            _eye = this;

            _eyeSprite.gameObject.SetActive(false);
            _eyeLightSprite.gameObject.SetActive(false);
            _raysSprite.gameObject.SetActive(false);

            Level.LevelLoaded += (level) =>
            {
                _puzzleTilesNumber = PuzzleTilesContainer.Instance.NumberOfPuzzleTiles;
                // When the level starts on a tile with its start tile disabled, that tile is left
                // out of the count.
                if (level.StartWith != null && level.DisableStartPuzzleTile)
                {
                    _puzzleTilesNumber--;
                }

                // Sprites are activated already transparent, so they appear only as FixedUpdate
                // raises the alpha.
                _eyeSprite.color = new Color(1f, 1f, 1f, 0f);
                _eyeLightSprite.color = new Color(0.18f, 0.18f, 0.18f, 0f);
                _eyeSprite.gameObject.SetActive(true);
                _eyeLightSprite.gameObject.SetActive(true);
            };
            Level.LevelFinishedWith += (puzzleTile, bestResult) =>
            {
                _raysSprite.gameObject.SetActive(true);
            };
            Level.LevelDestroy += (level) =>
            {
                _eyeSprite.gameObject.SetActive(false);
                _eyeLightSprite.gameObject.SetActive(false);
                _raysSprite.gameObject.SetActive(false);

                // A zero count stops FixedUpdate from reading tiles between levels.
                _puzzleTilesNumber = 0;
            };
        }

        private void FixedUpdate()
        {
            // Runs only while a level is loaded. This also prevents dividing by zero below.
            if (_puzzleTilesNumber > 0)
            {
                int selectedCounter = 0;
                foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
                {
                    if (puzzleTile.gameObject.activeInHierarchy)
                    {
                        selectedCounter++;
                    }
                }
                // For example, 20 counted tiles with 5 still active give alpha 1 − 5/20 = 0.75.
                float vision = 1f - (float)selectedCounter / _puzzleTilesNumber;
                _eyeSprite.color = new Color(1f, 1f, 1f, vision);
                _eyeLightSprite.color = new Color(0.18f, 0.18f, 0.18f, vision);
            }
        }
    }
}
