/*
 * Reveals a level's puzzle tiles one by one when LevelManager reports the level loaded, emitting a
 * soul particle and a sound for each. OnLoaded disables user input and pushes a function that
 * returns false until the reveal ends. Prosess waits until Level.FieldDisplaced sets _ready and
 * hides the tiles. It then shows each tile once the elapsed fraction of _duration reaches its
 * AppearanceWeight. In debug mode the reveal is replaced by showing every tile after one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility.UserInput;
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
    public class LevelAppear : MonoBehaviour
    {
        /// <summary>
        /// Length of the reveal phase in seconds; the minimum keeps it above zero for the division
        /// in Prosess.
        /// </summary>
        [SerializeField, UnityEngine.PostProcessing.Min(.01f)] private float _duration;

        /// <summary>
        /// Set by FieldDisplaced or DebugStart and cleared by LevelLoading; Prosess does not start
        /// revealing until it is true.
        /// </summary>
        private bool _ready;

        private void Awake()
        {
            if (GameState.DebugMode == GameDebugMode.None)
            {
                Level.FieldDisplaced += center => { _ready = true; };
                Level.LevelLoading += level => { _ready = false; };
                LevelManager.Instance.Loaded += OnLoaded;
            }
            else
            {
                UserInput.Enabled = false;
                StartCoroutine(DebugStart());
            }
        }

        private void OnLoaded(Stack<Func<bool>> funcs)
        {
            var result = false;
            
            funcs.Push(() => result);
            UserInput.Enabled = false;
            StartCoroutine(Prosess(() => { result = true; }));
        }

        private IEnumerator DebugStart()
        {
            yield return new WaitForSeconds(1);

            foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
            {
                puzzleTile.IsReadyToUse = true;
                puzzleTile.gameObject.SetActive(true);
            }

            _ready = true;
        }

        private IEnumerator Prosess(Action onDone)
        {
            yield return new WaitUntil(() => _ready);

            var startPuzzleTile = LevelManager.Instance.CurrentLevel.StartWith;
            var disabled = LevelManager.Instance.CurrentLevel.DisableStartPuzzleTile;

            // Turn off all target puzzle tiles 
            var puzzleTiles = new List<PuzzleTile>();
            foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
            {
                // When the level disables its start tile, that tile is left untouched and kept out
                // of the reveal; otherwise every tile is hidden and revealed.
                if (!disabled || puzzleTile != startPuzzleTile)
                {
                    puzzleTiles.Add(puzzleTile);
                    puzzleTile.gameObject.SetActive(false);
                }
            }

            // Sorting by weight lets the loop below stop at the first tile whose weight is not yet
            // reached.
            puzzleTiles.Sort((a, b) => a.AppearanceWeight.CompareTo(b.AppearanceWeight));

            yield return new WaitForSeconds(.25f);

            var idx = 0;
            var t = 0f;
            while (t < _duration)
            {
                t += Time.deltaTime;

                // Elapsed fraction, clamped to 1. Example: with _duration 2 and t = 1, time is 0.5
                // and every tile with weight up to 0.5 has been emitted; a weight above 1 is never
                // reached.
                var time = t / _duration;
                if (time > 1)
                {
                    time = 1;
                }

                // idx persists across frames, so each tile is emitted only once.
                for (; idx < puzzleTiles.Count; idx++)
                {
                    var puzzleTile = puzzleTiles[idx];
                    if (puzzleTile.AppearanceWeight <= time)
                    {
                        EffectsCollection.Instance.SoulAppear.Emit(puzzleTile.Transform.position,
                            PuzzleTileColors.Colors[(int) puzzleTile.TileColor],
                            1);

                        SoundManager.Instance.Play(SoundManager.SoundEffectName.Appear);
                        // The tile itself becomes visible and usable 0.1 seconds after its
                        // particle appears.
                        StartCoroutine(ActivateWithDelay(puzzleTile, .1f));
                    }
                    else
                    {
                        break;
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            
            yield return new WaitForSeconds(.25f);
            UserInput.Enabled = true;
            onDone();
        }

        private IEnumerator ActivateWithDelay(PuzzleTile puzzleTile, float delay)
        {
            yield return new WaitForSeconds(delay);

            puzzleTile.IsReadyToUse = true;
            puzzleTile.gameObject.SetActive(true);
        }
    }
}
