/*
 * Represents one loaded puzzle level and judges its outcome. Awake and Start subscribe to chain
 * closing, tile colour switches and finished pulse waves, select the start tile and raise
 * LevelLoading and LevelLoaded. Init waits for a Cursor, recentres the field and hands the score
 * bounds to ScoreManager. Each closing chain is pushed as a Move onto an undo stack, and the tiles
 * that switch colour afterwards are added to that Move so ResetActiveOrLastTurn can revert them.
 * After each finished wave, EvaluateSituation raises LevelFinishedWith or LevelFailedWith on the
 * static events that LevelManager listens to.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Visual.Models;
using Assets.Puzzle.Scripts.Utility.GameAnalytics;
using Puzzle.Scripts.Utility;
using Puzzle.Scripts.Visual;
using UnityEngine;
using Cursor = Puzzle.Scripts.Logic.Cursor;

namespace Puzzle.Scripts.Logic
{
    public class Level : MonoBehaviour
    {
        public static event System.Action<Level> LevelLoading = (Level level) => {};
        public static event System.Action<Level> LevelLoaded = (Level level) => {};

        /// <summary>
        /// Raised by UpdateCenter with the position the level was moved to.
        /// </summary>
        public static event System.Action<Vector3> FieldDisplaced = (Vector3 center) => {};

        /// <summary>
        /// The bool is true when the score reached _maxScore and false for a completion between
        /// _minScore and _maxScore.
        /// </summary>
        public static event System.Action<PuzzleTile, bool/*bestResult*/> LevelFinishedWith = (PuzzleTile puzzleTile, bool bestResult) => {};
        public static event System.Action<PuzzleTile> LevelFailedWith = (PuzzleTile puzzleTile) => {};

        public static event System.Action<Level> LevelDestroy = (Level level) => {};

        private static readonly Quaternion UpQuaternion = Quaternion.LookRotation(Vector3.up);

        [SerializeField]
        private int _tutorialId = -1;

        /// <summary>
        /// Move limit for the outcome checks; undo records are only kept when it is above 1.
        /// </summary>
        [SerializeField]
        private int _maxNumberOfMoves;
        /// <summary>
        /// A value of 0 is replaced by _maxScore in Awake, so reaching the maximum becomes the only
        /// way to complete.
        /// </summary>
        [SerializeField]
        private int _minScore;
        [SerializeField]
        private int _maxScore;
        
        /// <summary>
        /// Selected by the cursor in Start; a null value logs an error and pauses the editor.
        /// </summary>
        [SerializeField]
        private PuzzleTile _startWith;
        [SerializeField]
        private bool _disableStartPuzzleTile;
        /// <summary>
        /// Where ShowHint places the hint marker; a null value makes ShowHint do nothing.
        /// </summary>
        [SerializeField]
        private PuzzleTile _possibleStart;


        /// <summary>
        /// Set on application quit so OnDestroy skips teardown while singletons may already be
        /// gone.
        /// </summary>
        private bool _applicationIsQuitting;
        /// <summary>
        /// Incremented by OnMoveCompleted and decremented by each undo of a recorded move.
        /// </summary>
        private int _movesCounter;

        /// <summary>
        /// Undo record: the tiles of the closed chain, the tiles switched afterwards, and the score
        /// before the chain closed. The lists are reference types, so adding to the
        /// ColorSwitchChain of a struct copy returned by Stack.Peek still changes the stored
        /// record.
        /// </summary>
        private struct Move
        {
            public readonly List<PuzzleTile> Chain;
            public readonly List<PuzzleTile> ColorSwitchChain;
            public readonly int Score;

            public Move(List<PuzzleTile> chain, int score)
            {
                Chain = chain;
                ColorSwitchChain = new List<PuzzleTile>();
                Score = score;
            }
        }

        
        /// <summary>
        /// Newest move on top; filled by OnBeginClosing and emptied by ResetActiveOrLastTurn.
        /// </summary>
        private Stack<Move> _lastMoves;

        private Vector3 _center;

        /// <summary>
        /// Last seen sum of running waves and active outcome events, so the pulse tone is only
        /// started or stopped when that sum changes.
        /// </summary>
        private int _activeEvents;

        public int MovesCounter { get { return _movesCounter; } }
        public PuzzleTile StartWith { get { return _startWith; } }
        public bool DisableStartPuzzleTile { get { return _disableStartPuzzleTile; } }


        public int MaxNumberOfMoves
        {
            get { return _maxNumberOfMoves; }
            set { _maxNumberOfMoves = value; }
        }

        public int MinScore 
        {
            get { return _minScore; }
            set { _minScore = value; }
        }

        public int MaxScore
        {
            get { return _maxScore; }
            set { _maxScore = value; }
        }

        public PuzzleTile PossibleStart
        {
            get { return _possibleStart; }
            set { _possibleStart = value; }
        }

        public Vector3 Center { get { return _center; } }
        public int TutorialId { get { return _tutorialId; } }

        public void Aborted()
        {
            GameAnalytics.RecordEvent(GameAnalyticsProgressType.Abort, new LevelRecodData(LevelManager.Instance.CurrentLevelId, _movesCounter, ScoreManager.Instance.Score, 0));
        }

        /// <summary>
        /// Records the hint in analytics only when it was actually shown.
        /// </summary>
        public void ShowHint()
        {
            if(_possibleStart != null)
            {
                StartHint.Instance.ShowAt(_possibleStart.Transform.position);
                GameAnalytics.RecordEvent(GameAnalyticsActionType.HintShowed);
            }
        }

        /// <summary>
        /// With no chain under construction, this pops the newest Move: it revives its chain tiles,
        /// silently restores tiles whose previous colour was Universal, reverts every tile switched
        /// after that move, restores the score and decrements the move counter. With a chain in
        /// progress, it only cancels that chain. An empty stack returns before the cursor cancel,
        /// the HUD update and the analytics call.
        /// </summary>
        public void ResetActiveOrLastTurn()
        {
            if (LinearChain.Instance.First == null)
            {
                if (_lastMoves.Count == 0)
                    return;
                var lastMove = _lastMoves.Pop();

                foreach (PuzzleTile puzzleTile in lastMove.Chain)
                {
                    puzzleTile.Revive();
                    if (puzzleTile.PreviousPuzzleTileColor == PuzzleTileColor.Universal)
                        puzzleTile.SilentSwitchBackToPreviousColor();
                }
                foreach (PuzzleTile puzzleTile in lastMove.ColorSwitchChain)
                {
                    puzzleTile.BackToPreviousColor();

                }

                // Restores the score captured in OnBeginClosing, which undoes every score change
                // of that move at once.
                ScoreManager.Instance.Score = lastMove.Score;

                _movesCounter--;
                SoundManager.Instance.Play(SoundManager.SoundEffectName.Cancel);
            }
            else
            {
                LinearChain.Instance.CancelCurrentCain();
                SoundManager.Instance.Play(SoundManager.SoundEffectName.Cancel);
            }

            Cursor.Instance.Cancel();

            HeadUpDisplay.Instance.UpdateMoves(_movesCounter, _maxNumberOfMoves);
            // BuildingChain is read after Cursor.Cancel has run, so the event type reflects the
            // cursor state after the cancel.
            GameAnalytics.RecordEvent(Cursor.Instance.BuildingChain ? GameAnalyticsProgressType.ChainReset : GameAnalyticsProgressType.ResetLastMove);
        }

        private void Awake()
        {
            // in case the level has been loaded directly we should ensure the puzzle core will also be loaded
            if (!GameState.PuzzleCoreLoaded)
                LevelManager.Instance.Debug(this);

            // Example: a level set up with _maxScore 20 and _minScore 0 ends with _minScore 20.
            if (_minScore == 0)
                _minScore = _maxScore;

            // The stack must exist before the two handlers below can fire.
            _lastMoves = new Stack<Move>();

            LinearChain.Instance.BeginClosing += OnBeginClosing;
            PuzzleTile.Switched += OnSwitched;

        }

        private void Start()
        {
            // WARNING: those generic events are fired before the level has been initialized!
            LevelLoading(this);
            // Init continues over later frames until a Cursor exists; the rest of Start runs
            // immediately in this frame.
            StartCoroutine(Init());

            PuzzleTilesContainer.Instance.Refresh();
            InfluenceCollection.Instance.Refresh();
            ColorizeChain.Instance.Refresh();

            ScoreManager.Instance.Clear();
            // The start tile can be hidden and still selected as the cursor's first tile.
            if (_startWith != null)
            {
                if (_disableStartPuzzleTile)
                    _startWith.gameObject.SetActive(false);
                Cursor.Instance.Select(_startWith);
            }
            else
            {
                Debug.LogError("NO START PUZZLE TILE SELCTED!");
                Debug.Break();
            }


            PulseWaveManager.Instance.WaveFinishedBy += OnWaveFinishedBy;

            print("TODO, load level settings and switch environment");

            LevelLoaded(this);

            // Added only after LevelLoaded has been raised.
            gameObject.AddComponent<ConnectionsModel>();

        }

        /// <summary>
        /// Example: the sum goes 0 to 2 and starts the tone, 2 to 1 changes nothing, 1 to 0 stops
        /// it.
        /// </summary>
        private void Update()
        {
            int activeEvents = PulseWaveManager.Instance.NumberOfRunningWaves + OutcomeChanchingEvents.Active.Count;
            if (activeEvents != _activeEvents)
            {
                if (activeEvents > 0)
                    SoundManager.Instance.StartPulseTone();
                else
                    SoundManager.Instance.StopPulseTone();

                _activeEvents = activeEvents;
            }
            
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            GameAnalytics.RecordEvent(pauseStatus ? GameAnalyticsProgressType.Paused : GameAnalyticsProgressType.Continue);
        }

        private void OnApplicationQuit()
        {
            _applicationIsQuitting = true;
        }

        /// <summary>
        /// Removes each handler added in Awake, Start and Init.
        /// </summary>
        private void OnDestroy()
        {
            if (_applicationIsQuitting)
                return;

            SoundManager.Instance.StopPulseTone();

            PulseWaveManager.Instance.Clear();
            PulseWaveManager.Instance.WaveFinishedBy -= OnWaveFinishedBy;
            Cursor.Instance.MoveCompleted -= OnMoveCompleted;
            LinearChain.Instance.BeginClosing -= OnBeginClosing;
            PuzzleTile.Switched -= OnSwitched;

            // WARNING: those generic events are fired after the level has been destroyed!
            LevelDestroy(this);
        }

        private void OnDrawGizmos()
        {
        }


        private IEnumerator Init()
        {
            // wait until the puzzle core is loaded completely
            yield return new WaitUntil(() => FindObjectOfType<Cursor>() != null);

            // Recentres before move completion is subscribed and before the score bounds are set.
            UpdateCenter();

            Cursor.Instance.MoveCompleted += OnMoveCompleted;

            GameAnalytics.RecordEvent(GameAnalyticsProgressType.Start, new LevelRecodData(LevelManager.Instance.CurrentLevelId, _maxNumberOfMoves, _maxScore, _minScore));

            // after the level has been initialized
            ScoreManager.Instance.MinScore = _minScore > 0 ? _minScore : _maxScore;
            ScoreManager.Instance.MaxScore = _maxScore;
            HeadUpDisplay.Instance.UpdateMoves(_movesCounter, _maxNumberOfMoves);
        }

        /// <summary>
        /// Finds the x and z range of all child tiles and moves the level so the middle of that
        /// range lands on the Area position. Example: Area at the origin, level y 0, tiles x 2..6
        /// and z 0..4 give a centre of (-4, 0, -2). With no tiles it returns early, so _center
        /// keeps its previous value and FieldDisplaced is not raised.
        /// </summary>
        private void UpdateCenter()
        {
            PuzzleTile[] tiles = GetComponentsInChildren<PuzzleTile>();
            if (tiles.Length == 0)
                return;
            float[] minMax = { tiles[0].Transform.position.x, tiles[0].Transform.position.x };
            float[] minMaxZ = { tiles[0].Transform.position.z, tiles[0].Transform.position.z };
            for (int i = 1; i< tiles.Length; i++)
            {
                var tile = tiles[i];
                // The else-if is enough because both bounds start at the first tile, so a value
                // below the minimum can never also be above the maximum.
                if (tile.Transform.position.x < minMax[0])
                    minMax[0] = tile.Transform.position.x;
                else if (tile.Transform.position.x > minMax[1])
                    minMax[1] = tile.Transform.position.x;

                if (tile.Transform.position.z < minMaxZ[0])
                    minMaxZ[0] = tile.Transform.position.z;
                else if (tile.Transform.position.z > minMaxZ[1])
                    minMaxZ[1] = tile.Transform.position.z;
            }

            // The y component becomes the Area height minus the level's own height.
            _center = Area.Instance.transform.position - new Vector3((minMax[0] + minMax[1]) / 2, transform.position.y, (minMaxZ[0] + minMaxZ[1]) / 2);
            transform.position = _center;

            FieldDisplaced(_center);
        }

        private void OnMoveCompleted()
        {
            _movesCounter++;

            GameAnalytics.RecordEvent(GameAnalyticsActionType.LinearChainComplete);
        }

        /// <summary>
        /// Each finished wave starts its own evaluation; earlier ones quit while other waves are
        /// still running.
        /// </summary>
        private void OnWaveFinishedBy(int chainId, PuzzleTile puzzleTile)
        {
            StartCoroutine(EvaluateSituation(chainId, puzzleTile));
        }

        /// <summary>
        /// ToList copies the chain entries, so later changes to the chain do not alter the record;
        /// the score is taken before the closing chain adds to it.
        /// </summary>
        private void OnBeginClosing()
        {
            if (_maxNumberOfMoves > 1)
                _lastMoves.Push(new Move(LinearChain.Instance.Entries.ToList(), ScoreManager.Instance.Score));
        }

        /// <summary>
        /// Switches are credited to the newest recorded move; those before any move is recorded are
        /// ignored.
        /// </summary>
        private void OnSwitched(PuzzleTile puzzleTile/*switched*/, PuzzleTileColor fromColor, PuzzleTileColor toColor)
        {
            if (_lastMoves.Count > 0)
                _lastMoves.Peek().ColorSwitchChain.Add(puzzleTile);
        }


        /// <summary>
        /// Waits to the end of the frame and gives up while any wave or outcome event is still
        /// active, so only the last one to finish decides. At or above _maxScore the level
        /// completes as best. At or above _minScore it completes once moves run out or no active
        /// tile has a real colour. Below _minScore it fails once moves run out or no tile is
        /// active. Example: min 10, max 20, score 15, 3 of 5 moves and coloured tiles left means
        /// play continues.
        /// </summary>
        private IEnumerator EvaluateSituation(int chainId, PuzzleTile puzzleTile)
        {
            yield return new WaitForEndOfFrame();

            if (PulseWaveManager.Instance.NumberOfRunningWaves > 0 || OutcomeChanchingEvents.Active.Count > 0)
                yield break;

            int score = ScoreManager.Instance.Score;
            if (score >= _maxScore)
                Complete(puzzleTile, true);
            else if (score >= _minScore)
            {
                if (_movesCounter >= _maxNumberOfMoves || !AnyPuzzleTile(tile => tile.TileColor != PuzzleTileColor.Undefined && tile.TileColor != PuzzleTileColor.Universal && tile.gameObject.activeInHierarchy))
                    Complete(puzzleTile, false);
            }
            else
            {
                if (_movesCounter >= _maxNumberOfMoves || !AnyPuzzleTile(tile => tile.gameObject.activeInHierarchy))
                    Fail(puzzleTile);
            }
        }

        /// <summary>
        /// Linear scan that stops at the first match; an empty tile array gives false.
        /// </summary>
        private bool AnyPuzzleTile(System.Func<PuzzleTile, bool> predicate)
        {
            PuzzleTile[] allPuzzleTiles = PuzzleTilesContainer.Instance.PuzzleTiles;
            for (int i = 0, length = allPuzzleTiles.Length; i < length; i++)
            {
                if (predicate(allPuzzleTiles[i]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The level event is raised before the analytics record, whose last field is 1 for a best
        /// result and 0 otherwise.
        /// </summary>
        private void Complete(PuzzleTile puzzleTile, bool maxScore)
        {
            LevelFinishedWith(puzzleTile, maxScore);

            GameAnalytics.RecordEvent(GameAnalyticsProgressType.Complete, new LevelRecodData(LevelManager.Instance.CurrentLevelId, _movesCounter, ScoreManager.Instance.Score, maxScore ? 1 : 0));
        }

        private void Fail(PuzzleTile puzzleTile)
        {
            LevelFailedWith(puzzleTile);

            GameAnalytics.RecordEvent(GameAnalyticsProgressType.Fail, new LevelRecodData(LevelManager.Instance.CurrentLevelId, _movesCounter, ScoreManager.Instance.Score, 0));
        }
    }
}
