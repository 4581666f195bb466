/*
 * Emits sparkles on the game field from one particle system, moving it to each position before
 * emitting. Each fixed step, ready coloured tiles randomly give off single sparkles, more often
 * when selected. When the linear chain begins closing or cancelling, every chain entry gets a
 * white burst. The tile count from Level events switches the ambient sparkles on and off.
 */
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class GameFieldSparcles : MonoBehaviour
    {
        #region Variables

        private ParticleSystem _particleSystem;
        private Transform _particleSystemTransform;

        /// <summary>
        /// Non-zero only between LevelLoaded and LevelDestroy, and used solely as an on/off switch
        /// for FixedUpdate.
        /// </summary>
        private int _puzzleTilesNumber;

        #endregion
        #region MonoBehaviour

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            _particleSystemTransform = _particleSystem.transform;

            Level.LevelLoaded += (level) =>
            {
                _puzzleTilesNumber = PuzzleTilesContainer.Instance.NumberOfPuzzleTiles;
            };
            Level.LevelDestroy += (level) =>
            {
                _puzzleTilesNumber = 0;
            };

            // Cancel and close share one handler, so both give the same burst.
            LinearChain.Instance.BeginCanceling += OnFinishingLinearChain;
            LinearChain.Instance.BeginClosing += OnFinishingLinearChain;
        }

        #endregion

        private void OnFinishingLinearChain()
        {
            foreach(var puzzleTile in LinearChain.Instance.Entries)
            {
                _particleSystemTransform.position = puzzleTile.Transform.position;
                // The integer Random.Range excludes its upper bound, so each tile gets 10 to 19
                // white particles.
                _particleSystem.Emit(new ParticleSystem.EmitParams { startColor = Color.white }, Random.Range(10, 20));
            }
        }

        private void FixedUpdate()
        {
            if (_puzzleTilesNumber > 0)
            {
                foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
                {
                    // Skips tiles that are not ready, inactive or colourless. PuzzleTileColor.None
                    // would have no palette colour to use.
                    if (puzzleTile.IsReadyToUse && puzzleTile.gameObject.activeInHierarchy && puzzleTile.TileColor != PuzzleTileColor.None)
                    {
                        // Each fixed step, a selected tile has a 1 in 14 chance to sparkle and an
                        // unselected one a 1 in 28 chance. Selected tiles therefore sparkle twice
                        // as often.
                        if (Random.Range(0, puzzleTile.Selected ? 14 : 28) == 0)
                        {
                            _particleSystemTransform.position = puzzleTile.Transform.position;
                            // Selected tiles give white sparkles. Others take their palette
                            // colour, indexed by the tile colour's enum value.
                            _particleSystem.Emit(new ParticleSystem.EmitParams { startColor = puzzleTile.Selected ? Color.white : PuzzleTileColors.Colors[(int)puzzleTile.TileColor] }, 1);
                        }
                    }
                }
            }
        }
    }
}
