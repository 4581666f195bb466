/*
 * Keeps the single chain of tiles the player is building and keeps a running fraction and the
 * ScoreManager preview sum and multiplier in step as tiles are added or removed. Increase and
 * RemoveLast undo each other tile by tile, including the colour-change penalty. CancelCurrentCain
 * throws the chain away and resets the score preview. Close hands a copy of the tiles and
 * ColorizeChain's chains to PulseWaveManager. Every change is announced through the events and
 * mirrored into ColorizeChain.
 */
using System;
using System.Collections.Generic;
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Effects;
using UnityEngine;

namespace Puzzle.Scripts.Logic
{
   public class LinearChain : MonoBehaviour
   {
      private static LinearChain _linearChain;
      private static readonly Quaternion UpQuaternion = Quaternion.LookRotation(Vector3.up);
      /// <summary>
      /// Set when the application quits, so that Instance returns null during teardown instead of
      /// building a fresh object.
      /// </summary>
      private static bool _done;

      /// <summary>
      /// The events start with empty handlers, so they can be raised without a null check even when
      /// nobody subscribes.
      /// </summary>
      public event Action<PuzzleTile> IncludedToLinearChain = puzzleTile => { };
      public event Action<PuzzleTile> RemovedFromLinearChain = puzzleTile => { };
      public event Action BeginClosing = () => { };
      public event Action Closed = () => { };
      public event Action BeginCanceling = () => { };
      public event Action Cancelled = () => { };

      /// <summary>
      /// Returns the cached instance, or else one found in the scene, or else a new GameObject
      /// carrying this component.
      /// </summary>
      public static LinearChain Instance
      {
         get
         {
            if (_done)
            {
               return null;
            }

            if (_linearChain != null)
            {
               return _linearChain;
            }

            var instance = FindObjectOfType<LinearChain>()
                           ?? new GameObject($"{nameof(LinearChain)} (Singleton)").AddComponent<LinearChain>();

            // AddComponent runs Awake at once, and Awake sets _linearChain, so the ?? keeps
            // whichever instance registered itself first.
            return _linearChain ?? (_linearChain = instance);
         }
      }

      private List<PuzzleTile> _chain;
      private Fraction _fraction;

      /// <summary>
      /// Hands out the list itself rather than a copy, so callers see later additions and removals.
      /// </summary>
      public IEnumerable<PuzzleTile> Entries { get { return _chain; } }
      public PuzzleTile First { get { return _chain.Count == 0 ? null : _chain[0]; } }
      public PuzzleTile Last { get { return _chain.Count == 0 ? null : _chain[_chain.Count - 1]; } }
      public PuzzleTile SecondLast { get { return _chain.Count < 2 ? null : _chain[_chain.Count - 2]; } }
      public Fraction Fraction { get { return _fraction; } }

      public bool Selected(PuzzleTile puzzleTile)
      {
         return _chain.Contains(puzzleTile);
      }

      /// <summary>
      /// Returns false and changes nothing when the tile is already in the chain, unless the caller
      /// skips that check.
      /// </summary>
      public bool Increase(PuzzleTile puzzleTile, bool ignoreContainsCheck = false)
      {
         if (!ignoreContainsCheck && _chain.Contains(puzzleTile))
         {
            return false;
         }

         // A universal tile silently takes the colour of the current last tile, so it never counts
         // as a colour change.
         if (puzzleTile.TileColor == PuzzleTileColor.Universal)
         {
            puzzleTile.SilentSwitch(_chain[_chain.Count - 1].TileColor);
         }

         _fraction.Numerator += puzzleTile.Number;
         // A colour change costs one Denominator and raises the multiplier. With a numerator of 3,
         // adding a tile of number 4 in a different colour gives 3 + 4 - Denominator.
         if (_chain.Count > 0 && puzzleTile.TileColor != _chain[_chain.Count - 1].TileColor)
         {
            _fraction.Numerator -= _fraction.Denominator;
            ScoreManager.Instance.Multiplier++;
         }

         ScoreManager.Instance.PreviewNumberSum += puzzleTile.Number;
         _chain.Add(puzzleTile);
         IncludedToLinearChain(puzzleTile);

         EffectsCollection.Instance.SoulAppear.Emit(puzzleTile.Transform.position, Color.white, 1);

         SoundManager.Instance.Play(SoundManager.SoundEffectName.PuzzleTileSelected);

         ColorizeChain.Instance.IncludedToLinearChain(puzzleTile);

         return true;
      }

      /// <summary>
      /// Reverses Increase for the last tile. It does nothing when the chain has fewer than two
      /// tiles, so the first tile is never removed here.
      /// </summary>
      public void RemoveLast()
      {
         var secondLastPuzzleTile = SecondLast;
         if (secondLastPuzzleTile != null)
         {
            var lastPuzzleTile = _chain[_chain.Count - 1];
            _fraction.Numerator -= lastPuzzleTile.Number;
            if (_chain.Count > 0 && lastPuzzleTile.TileColor != secondLastPuzzleTile.TileColor)
            {
               _fraction.Numerator += _fraction.Denominator;
               ScoreManager.Instance.Multiplier--;
            }

            ScoreManager.Instance.PreviewNumberSum -= lastPuzzleTile.Number;
            _chain.RemoveAt(_chain.Count - 1);

            RemovedFromLinearChain(lastPuzzleTile);

            // Undoes the silent recolouring done in Increase for a tile that started as universal.
            if (lastPuzzleTile.PreviousPuzzleTileColor == PuzzleTileColor.Universal)
            {
               lastPuzzleTile.SilentSwitchBackToPreviousColor();
            }

            ColorizeChain.Instance.RemovedFromLinearChain(lastPuzzleTile);
         }
      }

      /// <summary>
      /// Raises BeginCanceling first and Cancelled last, so listeners see the tiles before and
      /// after the reset.
      /// </summary>
      public void CancelCurrentCain()
      {
         BeginCanceling();

         foreach (var puzzleTile in _chain)
         {
            puzzleTile.RemovedFromLinearChain(true);
            if (puzzleTile.PreviousPuzzleTileColor == PuzzleTileColor.Universal)
            {
               puzzleTile.SilentSwitchBackToPreviousColor();
            }
         }

         _fraction.Numerator = 0;
         _chain.Clear();

         ColorizeChain.Instance.Clear();

         ScoreManager.Instance.PreviewNumberSum = 0;
         ScoreManager.Instance.Multiplier = 1;

         Cancelled();
      }

      /// <summary>
      /// Returns false when the chain is empty. In that case no wave is started and Closed is not
      /// raised, although BeginClosing already was.
      /// </summary>
      public bool Close()
      {
         BeginClosing();

         PuzzleTile[] cappedChain = null;
         if (_chain.Count > 0)
         {
            // The tiles are copied before the list is cleared, so the pulse wave still receives
            // them.
            cappedChain = _chain.ToArray();
         }

         _fraction.Numerator = 0;
         _chain.Clear();

         if (cappedChain != null)
         {
            PulseWaveManager.Instance.StartNewWaveBy(cappedChain, ColorizeChain.Instance.Chains());
            ColorizeChain.Instance.Clear();
            Closed();
            return true;
         }

         return false;
      }

      /// <summary>
      /// A second instance destroys itself, so the static reference always points at the first one
      /// to wake.
      /// </summary>
      private void Awake()
      {
         if (_linearChain != null && _linearChain != this)
         {
            Destroy(gameObject);
            return;
         }

         _linearChain = this;
         _chain = new List<PuzzleTile>();
         _fraction = new Fraction(6);
         DontDestroyOnLoad(gameObject);
      }

      private void OnApplicationQuit()
      {
         _done = true;
      }

      private void OnDestroy()
      {
         _chain = null;
      }
   }
}
