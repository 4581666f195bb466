/*
 * Plays a dissolve effect on unselected puzzle tiles whenever LevelManager signals abandoning,
 * reloading, leaving or loading the next level; in any debug mode it does nothing. Each handler
 * pushes a function onto the supplied stack that returns false until the coroutine ends, and user
 * input stays off meanwhile.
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
    public class FancyFinish : MonoBehaviour
    {
        private void Awake()
        {
            if (GameState.DebugMode != GameDebugMode.None)
            {
                return;
            }

            LevelManager.Instance.Abboarding += OnLeaving;
            LevelManager.Instance.Reloading += OnLeaving;
            // For Leaving, the effect runs only on the call marked last.
            LevelManager.Instance.Leaving += (funcs, last) =>
            {
                    if (last)
                    {
                        OnLeaving(funcs);
                    }
            };
           
            LevelManager.Instance.LoadingNext += (bestResult, funcs) => OnLeaving(funcs);
        }

        private void OnLeaving(Stack<Func<bool>> funcs)
        {
            var result = false;

            funcs.Push(() => result);
            UserInput.Enabled = false;

            StartCoroutine(ShinyBlending(() => { result = true; }));
        }

        private IEnumerator ShinyBlending(Action onDone)
        {
            var effect = EffectsCollection.Instance.SoulDissolve;

            // Waits for any earlier dissolve to finish before emitting, and again afterwards, so
            // input is re-enabled only after the particles are done.
            yield return new WaitUntil(() => effect.Done);

            foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
            {
                var go = puzzleTile.gameObject;
                // Selected and already hidden tiles are skipped; each other tile is hidden, marked
                // not ready and replaced by one particle in its color.
                if (!puzzleTile.Selected && go.activeInHierarchy)
                {
                    go.SetActive(false);
                    puzzleTile.IsReadyToUse = false;

                    effect.Emit(puzzleTile.Transform.position,
                        PuzzleTileColors.Colors[(int) puzzleTile.TileColor],
                        1);

                    SoundManager.Instance.Play(SoundManager.SoundEffectName.Dissolve);
                }
            }

            yield return new WaitUntil(() => effect.Done);

            UserInput.Enabled = true;

            onDone();
        }
    }
}
