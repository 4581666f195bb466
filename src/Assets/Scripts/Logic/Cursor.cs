/*
 * Drives the puzzle cursor from mouse or gamepad input and tracks the current mode in a static
 * state. In mouse mode Update hovers the nearest tile within a radius, while building a chain it
 * snaps the pointer to a reachable tile. With either input, Update then scores nearby and
 * connected tiles by how well they line up with the movement direction, runs a timer on the best
 * one, and starts a coroutine that glides the cursor there. The primary button toggles chain
 * building; tiles reached while building are appended to LinearChain, and releasing the mode
 * closes the chain and raises MoveCompleted. CursorState must read InGameMode for Update to do
 * anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Puzzle.Scripts.Utility.UserInput;
using UnityEngine;
using Puzzle.Scripts.Visual;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using System.Timers;

using Assets.Puzzle.Scripts.Logic;
using Assets.Puzzle.Scripts.Utility.Types;

namespace Puzzle.Scripts.Logic
{
    public class Cursor : MonoBehaviour
    {
        private static readonly Quaternion UpQuaternion = Quaternion.LookRotation(Vector3.up);
        public Transform Transform;
        private static Cursor _cursor;
        
        /// <summary>
        /// Tuning for one input type; Update swaps _activeSettings between the mouse and gamepad
        /// instances every frame according to the current input type.
        /// </summary>
        [Serializable]
        public class Settings
        {
            [SerializeField] 
            private AnimationCurve _proportion;
            public float SelectionDuration { get { return _selectionDuration; } }
            public AnimationCurve Proportion { get { return _proportion; } }
            public float MoveToSelectionDuartion { get { return _moveToSelectionDuartion; } }

            [Range(0.05f, 2f)]
            [SerializeField]
            private float _selectionDuration = 0.3f;

            [Range(0.01f, 2f)]
            [SerializeField]
            private float _moveToSelectionDuartion = 0.125f;
        }
        /// <summary>
        /// Candidate for the timed move; despite its name, Distance holds the cosine between the
        /// movement direction and the direction to the tile, so larger means better aligned.
        /// </summary>
        private struct TargetDistancePair
        {
            public readonly PuzzleTile PuzzleTile;
            public readonly float Distance;
            public TargetDistancePair(PuzzleTile puzzleTile, float distance) { PuzzleTile = puzzleTile; Distance = distance; }
        }
        /// <summary>
        /// Base radius: mouse hover uses a quarter of it (a half while building), snapping allows
        /// 1.25 times it, and mouse candidates must lie within it.
        /// </summary>
        [Range(1f, 10f)]
        [SerializeField]
        private float _range = 1f;
        public float Range { get { return _range; } }
        [SerializeField]
        private Settings _mouseSettings;
        [SerializeField]
        private Settings _gamepadSettings;
        private Settings _activeSettings;
        public float SelectionDuration { get { return _activeSettings.SelectionDuration; } }
        public float MoveToSelectionDuartion { get { return _activeSettings.MoveToSelectionDuartion; } }
        public Vector3 Direction { get { return _direction; } }
        public Vector3 PlayersPosition { get { return _playersPosition; } }

        private Vector3 _playersPosition;
        private Vector3 _direction;

        /// <summary>
        /// Reused every frame for candidates and cleared both before filling and after picking the
        /// best entry.
        /// </summary>
        private List<TargetDistancePair> _selectionTargets;
        
        /// <summary>
        /// Tile the selection timer is running for; the move coroutine reads it until the glide
        /// ends, so it must stay set while _movingToNewTile is true.
        /// </summary>
        private PuzzleTile _selectionTarget;
        /// <summary>
        /// Accumulates time toward SelectionDuration despite its name; it counts up from 0, not
        /// down.
        /// </summary>
        private float _remainingSelectionTime;
        /// <summary>
        /// True while MoveToSelectedPuzzleTile runs; Update and SelectedPuzzleTiles skip targeting
        /// during that time.
        /// </summary>
        private bool _movingToNewTile;

        private PuzzleTile _selectedPuzzleTile;
        public bool BuildingChain { get { return _buildingChain; } }
        public bool Snapped { get; private set; }

        private PuzzleTile SelectedPuzzleTile
        {
            get { return _selectedPuzzleTile; }
            // Raises SelectedPuzleTileChanged on every assignment, even when the value is
            // unchanged, so in mouse hover mode listeners are notified each frame.
            set { _selectedPuzzleTile = value; SelectedPuzleTileChanged.Invoke(_selectedPuzzleTile); }
        }
        private UserInput.ButtonState _primaryButton;
        private UserInput.ButtonState _secondaryButton;
        /// <summary>
        /// Unscaled seconds since the last primary-button toggle; it gates toggling to at most once
        /// per 0.5 s.
        /// </summary>
        private float _timeSienceLastSwitch;

        private bool _buildingChain;

        private PuzzleTile[] _puzzleTileBuffer;
        private PuzzleTile[] _connectedPuzzleTilesBuffer;

        /// <summary>
        /// Both events start with an empty handler so they can be invoked without a null check.
        /// </summary>
        public event Action MoveCompleted = () => { };
        public event Action<PuzzleTile> SelectedPuzleTileChanged = (puzzleTile) => { };

        public static Cursor Instance
        {
            get
            {
                // Returns the cached instance, otherwise the first Cursor found in the scene,
                // otherwise a new GameObject with a Cursor added; the result is cached for later
                // calls.
                return _cursor != null ? _cursor
                    : _cursor = FindObjectOfType<Cursor>()
                     ?? new GameObject(typeof(Cursor).Name + " (Singleton)").AddComponent<Cursor>();
            }
        }

        private void Awake()
        {
            // The first Cursor to wake claims the singleton slot; later ones keep running but do
            // not replace it.
            if (_cursor == null) _cursor = this;
            Transform = gameObject.transform;

            Level.LevelLoaded += (level) =>
            {
                enabled = true;
            };

            // On level teardown all selection state and buffers are cleared and the component is
            // disabled, so Update stops until LevelLoaded enables it again.
            Level.LevelDestroy += (level) =>
            {
                StopAllCoroutines();
                SelectedPuzzleTile = _selectionTarget = null;
                _remainingSelectionTime = 0;
                _movingToNewTile = false;
                for (int i = 0; i < _puzzleTileBuffer.Length; i++) _puzzleTileBuffer[i] = null;
                for (int i = 0; i < _connectedPuzzleTilesBuffer.Length; i++) _connectedPuzzleTilesBuffer[i] = null;
                _selectionTargets.Clear();
                enabled = false;
            };

            _activeSettings = _mouseSettings;
            _puzzleTileBuffer = new PuzzleTile[10];
            // Connected-tile buffer holds 80 entries, the neighbour buffer 10.
            _connectedPuzzleTilesBuffer = new PuzzleTile[100 - 20];
            _selectionTargets = new List<TargetDistancePair>(10);
        }

        /// <summary>
        /// Selects instantly without the timed glide: the event fires and the cursor jumps onto the
        /// tile.
        /// </summary>
        public void Select(PuzzleTile puzzleTile)
        {
            SelectedPuzzleTile = puzzleTile;
            Transform.position = puzzleTile.Transform.position;
        }

        public void SelectionProgress(out PuzzleTile puzzleTile, out float progress)
        {
            puzzleTile = _selectionTarget;
            if (_selectionTarget == null) { progress = 0; return; }
            // Fraction of the selection time elapsed, e.g. 0.15 s accumulated with a 0.3 s
            // duration gives 0.5; it is 0 when there is no target.
            progress = _remainingSelectionTime / _activeSettings.SelectionDuration;
        }

        /// <summary>
        /// Lists tiles the cursor could move to next, for callers such as indicators, and returns
        /// the chain's second-last tile as the step back. The list is not cleared first, except
        /// during a move; duplicates are skipped via Contains.
        /// </summary>
        public void SelectedPuzzleTiles(ref List<PuzzleTile> forward, out PuzzleTile back)
        {
            if (_movingToNewTile) { forward.Clear(); back = null; return; }

            int number;
            ConnectedPuzzleTiles(ref _connectedPuzzleTilesBuffer, out number);

            for (int i = 0; i < number; i++)
            {
                PuzzleTile puzzleTile = _connectedPuzzleTilesBuffer[i];
                if (puzzleTile == SelectedPuzzleTile) continue;
                if (LinearChain.Instance.Selected(puzzleTile)) continue;
                if (Assets.Puzzle.Scripts.Logic.PulseWaveManager.Instance.PartOfAWave(puzzleTile)) continue;
                if (!puzzleTile.gameObject.activeInHierarchy) continue;
                if (forward.Contains(puzzleTile)) continue;
                if (SelectedPuzzleTile != null && SelectedPuzzleTile.gameObject.activeInHierarchy && _buildingChain)
                {
                    if (puzzleTile.TileColor == PuzzleTileColor.None) continue;
                    // While building, a tile qualifies if it has the selected tile's color, is
                    // Universal, or the chain's Fraction has reached 1 or more, which allows any
                    // color; None tiles never qualify.
                    if (SelectedPuzzleTile.TileColor == puzzleTile.TileColor || puzzleTile.TileColor == PuzzleTileColor.Universal || (SelectedPuzzleTile.TileColor != puzzleTile.TileColor && LinearChain.Instance.Fraction.Float >= 1))
                    {
                        forward.Add(puzzleTile);
                    }
                }
                else
                {
                    // Outside chain building every candidate except the current timer target is
                    // offered.
                    if (puzzleTile != _selectionTarget)
                    {
                        forward.Add(puzzleTile);
                    }
                }
            }
            back = LinearChain.Instance.SecondLast;
        }

        /// <summary>
        /// Stops any glide in progress and forgets both button states, so a button still held
        /// counts as a fresh press on the next frame.
        /// </summary>
        public void Cancel()
        {
            StopAllCoroutines();

            _primaryButton = UserInput.ButtonState.Released;
            _secondaryButton = UserInput.ButtonState.Released;
            SelectedPuzzleTile = _selectionTarget = null;
            _remainingSelectionTime = 0;

            _movingToNewTile = false;
            _buildingChain = false;
        }

        private void Update()
        {
            if (!UserInput.Enabled) return;
            if (CursorState.State != CursorStateValue.InGameMode) return;
            // Unscaled time keeps the toggle debounce running while the game's time scale is
            // changed.
            _timeSienceLastSwitch += Time.unscaledDeltaTime;
            UserInput.IInputState state = UserInput.State;

            switch (state.InputType)
            {
                // With a gamepad the player's position is simply the cursor's own position.
                case UserInput.InputType.GamePad: _activeSettings = _gamepadSettings; _playersPosition = Transform.position; break;
                case UserInput.InputType.Touch: break;
                case UserInput.InputType.Mouse:
                    Snapped = false;
                    _activeSettings = _mouseSettings;
                    _playersPosition = state.PointingPosition;

                    int number;
                    Assets.Puzzle.Scripts.Logic.PuzzleTilesContainer.Instance.GetInRange(ref _puzzleTileBuffer, out number, 
                        state.PointingPosition, _range / (_buildingChain ? 2 : 4), true);
                    if (_puzzleTileBuffer != null)
                    {
                        // In hover mode the selection is cleared each frame and only restored if a
                        // usable tile is nearest, so the selection drops when the pointer leaves
                        // all tiles.
                        if (!_buildingChain) SelectedPuzzleTile = null;

                        if (number > 0)
                        {
                            PuzzleTile nearestPuzzleTile = _puzzleTileBuffer[0];
                            float distance = Vector3.Distance(state.PointingPosition, nearestPuzzleTile.Transform.position);

                            for (int i = 1; i < number; i++)
                            {
                                float dist = Vector3.Distance(state.PointingPosition, _puzzleTileBuffer[i].Transform.position);
                                if (dist < distance)
                                {
                                    distance = dist;
                                    nearestPuzzleTile = _puzzleTileBuffer[i];
                                }
                            }

                            // The break leaves the switch case: None tiles are never selectable,
                            // and Universal tiles cannot start a chain when the chain has no last
                            // tile.
                            if (nearestPuzzleTile.TileColor == PuzzleTileColor.None || (nearestPuzzleTile.TileColor == PuzzleTileColor.Universal && LinearChain.Instance.Last == null)) break;

                            if (!_buildingChain) SelectedPuzzleTile = nearestPuzzleTile;
                            else
                            {
                                PuzzleTile lastPuzzleTile = LinearChain.Instance.Last;
                                if (lastPuzzleTile != null)
                                {
                                    float dist = Vector3.Distance(lastPuzzleTile.Transform.position, nearestPuzzleTile.Transform.position);
                                    // Snap when the nearest tile differs from the chain's last and
                                    // lies within 1.25 times _range of it (2.5 units for _range
                                    // 2), or when a transition links the two regardless of
                                    // distance.
                                    if ((lastPuzzleTile != nearestPuzzleTile && dist < _range * 1.25f)
                                        || InfluenceCollection.Instance.ExistTransition(lastPuzzleTile.Id, nearestPuzzleTile.Id))
                                    {
                                        // Snapping replaces the pointer position with the tile's
                                        // position, which gives the mouse a nonzero direction for
                                        // the selection timer below.
                                        _playersPosition = nearestPuzzleTile.Transform.position;
                                        Snapped = true;
                                    }
                                }
                            }
                        }
                    }

                    break;
            }
            // While the glide runs, button handling and targeting are skipped entirely.
            if (_movingToNewTile) return;

            if (SelectedPuzzleTile != null) Transform.position = SelectedPuzzleTile.Transform.position;
            // Button handling needs an active selected tile; without one the primary button is not
            // read and cannot toggle building.
            if (SelectedPuzzleTile != null && SelectedPuzzleTile.gameObject.activeInHierarchy)
            {
                bool prevState = _buildingChain;

                if (state.Buttons.Primary == UserInput.ButtonState.Pressed)
                {
                    // Edge-triggered toggle: it fires only on a press after a release and at least
                    // 0.5 s after the previous toggle.
                    if (_primaryButton == UserInput.ButtonState.Released && _timeSienceLastSwitch > 0.5f)
                    {
                        _buildingChain = !_buildingChain;
                        _primaryButton = UserInput.ButtonState.Pressed;
                        _timeSienceLastSwitch = 0;
                    }
                }
                else _primaryButton = UserInput.ButtonState.Released;

                // Three transitions follow: just started building updates the HUD with the move
                // count plus one, still building tries to extend the chain, and just stopped
                // building closes the chain.
                if (!prevState)
                {
                    if (_buildingChain)
                    {
                        Level level = LevelManager.Instance.CurrentLevel;
                        HeadUpDisplay.Instance.UpdateMoves(level.MovesCounter + 1, level.MaxNumberOfMoves);
                    }
                }
                else if (prevState && _buildingChain)
                {
                    PuzzleTile lastPuzzleTile = LinearChain.Instance.Last;
                    if (SelectedPuzzleTile != null && SelectedPuzzleTile.gameObject.activeInHierarchy && lastPuzzleTile != SelectedPuzzleTile)
                    {
                        if (lastPuzzleTile == null)
                        {
                            // An empty chain accepts the selected tile with no distance or
                            // transition check.
                            if (LinearChain.Instance.Increase(SelectedPuzzleTile, false)) SelectedPuzzleTile.IncludedToLinearChain();
                        }
                        else
                        {
                            // A transition from the last tile allows the link regardless of
                            // distance; otherwise the distance check below applies.
                            bool influenceExists = InfluenceCollection.Instance.ExistTransition(lastPuzzleTile.Id, SelectedPuzzleTile.Id);
                            if (influenceExists)
                            {
                                if (LinearChain.Instance.Increase(SelectedPuzzleTile, false)) SelectedPuzzleTile.IncludedToLinearChain();
                            }
                            else
                            {
                                Vector3 distance = lastPuzzleTile.Transform.position - SelectedPuzzleTile.Transform.position;
                                float sqrDistance = distance.sqrMagnitude;
                                // Squared-distance bound: the link is accepted when the tiles are
                                // more than about 0.32 and less than 5.5 units apart.
                                float compareValue = 30.25f;
                                if (sqrDistance > 0.1f && sqrDistance < compareValue)
                                {
                                    if (LinearChain.Instance.Increase(SelectedPuzzleTile, false)) SelectedPuzzleTile.IncludedToLinearChain();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // MoveCompleted fires only when Close reports success.
                    if (LinearChain.Instance.Close())
                    {
                        MoveCompleted();
                    }
                }
            }

            // Edge-triggered: holding the secondary button resets the turn once, and another reset
            // needs a release first.
            if (state.Buttons.Secondary == UserInput.ButtonState.Pressed)
            {
                if (_secondaryButton == UserInput.ButtonState.Released)
                {
                    LevelManager.Instance.CurrentLevel.ResetActiveOrLastTurn();
                    UserInput.Enabled = true;
                    Instance.enabled = true;
                    _secondaryButton = UserInput.ButtonState.Pressed;
                }
            }
            else _secondaryButton = UserInput.ButtonState.Released;

            float length = 0;

            switch (state.InputType)
            {
                case UserInput.InputType.GamePad:
                    // Stick x and y map onto the world XZ plane.
                    _direction = new Vector3(state.Directions.Primary.x, 0, state.Directions.Primary.y);

                    print (_direction);

                    if (_selectionTargets.Count > 0) _selectionTargets.Clear();

                    length = Mathf.Clamp01(_direction.magnitude);
                    // Below a 0.3 stick deflection, or with inactive input, the timer target is
                    // dropped and the frame ends before targeting.
                    if (length < 0.3f || !state.Active)
                    {
                        if (_selectionTarget != null) { _selectionTarget = null; _remainingSelectionTime = 0; }
                        _direction = Vector3.zero;
                        return;
                    }
                    break;
                case UserInput.InputType.Mouse:
                    _direction = _playersPosition - Transform.position;
                    // For the mouse, direction length stays 0 unless the cursor has snapped away
                    // from the pointer; a zero length later clears the timer target instead of
                    // advancing it.
                    if (_playersPosition != Transform.position && _playersPosition != state.PointingPosition)
                    {
                        length = Mathf.Clamp01(_direction.magnitude);
                    }
                    break;
            }

            if (state.InputType == UserInput.InputType.GamePad
                || (state.InputType == UserInput.InputType.Mouse && _buildingChain))
            {
                // Cosine threshold: 0.4 accepts tiles within about 66 degrees of the direction for
                // the gamepad, 0.8 only within about 37 degrees for the mouse.
                float e = state.InputType == UserInput.InputType.GamePad ? 0.4f : 0.8f;
                int number;
                ConnectedPuzzleTiles(ref _connectedPuzzleTilesBuffer, out number);
                if (_selectionTargets.Count > 0) _selectionTargets.Clear();
                for (int i = 0; i < number; i++)
                {
                    PuzzleTile puzzleTile = _connectedPuzzleTilesBuffer[i];
                    bool condition = true;
                    if (state.InputType == UserInput.InputType.Mouse)
                    {
                        // Mouse candidates must also lie within _range of the snapped player
                        // position.
                        condition = Vector3.Distance(_playersPosition, puzzleTile.Transform.position) <= _range;
                    }
                    bool tileIsSecondLast = LinearChain.Instance.SecondLast == puzzleTile;

                    Vector3 towardsTarget = puzzleTile.Transform.position - Transform.position;
                    float cos = Vector3.Dot(_direction.normalized, towardsTarget.normalized);
                    if (cos > e && (condition))
                    {
                        // Tiles already in the chain are excluded except the second-last, which
                        // stays reachable so the cursor can step back.
                        if (!LinearChain.Instance.Selected(puzzleTile) || tileIsSecondLast)
                        {
                            if (puzzleTile.gameObject.activeInHierarchy)
                            {
                                // Universal tiles skip the color rules; otherwise None tiles are
                                // rejected, and a different color needs the chain's Fraction at 1
                                // or above unless the tile is the step back.
                                if (SelectedPuzzleTile != null
                                    && _buildingChain
                                    && puzzleTile.TileColor != PuzzleTileColor.Universal)
                                {
                                    if (puzzleTile.TileColor == PuzzleTileColor.None) continue;
                                    if (SelectedPuzzleTile.TileColor != puzzleTile.TileColor)
                                    {
                                        if (SelectedPuzzleTile.TileColor == puzzleTile.TileColor) continue;
                                        if (!(LinearChain.Instance.Fraction.Float >= 1) && !tileIsSecondLast) continue;
                                    }
                                }
                                _selectionTargets.Add(new TargetDistancePair(puzzleTile, cos));
                            }
                        }
                    }
                }

                if (_selectionTargets.Count > 0)
                {
                    // Descending sort by cosine, so the best-aligned tile comes first.
                    _selectionTargets.Sort((a, b) => -a.Distance.CompareTo(b.Distance));
                    // A new best candidate restarts the timer from zero; the same candidate keeps
                    // accumulating.
                    if (_selectionTarget != _selectionTargets[0].PuzzleTile)
                    {
                        _selectionTarget = _selectionTargets[0].PuzzleTile;
                        _remainingSelectionTime = 0;
                    }
                    else
                    {
                        if (length < 0.3f)
                        {
                            _selectionTarget = null;
                            _remainingSelectionTime = 0;
                        }
                        else
                        {
                            float valueForAnimationCurveWhichDefinesTheProportionBetweenDirectionAndProgressOfTheTimer
                                = 0.97f;
                            // The timer advances by frame time scaled by the Proportion curve
                            // sampled at the fixed 0.97 input; with a curve value of 1 and a 0.3 s
                            // duration, the move starts after about 0.3 s of holding.
                            _remainingSelectionTime += Time.unscaledDeltaTime
                                * _activeSettings.Proportion.Evaluate(Mathf.Clamp01(valueForAnimationCurveWhichDefinesTheProportionBetweenDirectionAndProgressOfTheTimer));
                            if (_remainingSelectionTime >= _activeSettings.SelectionDuration)
                            {
                                // The flag is set before the coroutine starts so the next Update
                                // returns early at the _movingToNewTile check.
                                _movingToNewTile = true;
                                StartCoroutine(MoveToSelectedPuzzleTile());
                                _remainingSelectionTime = 0;
                            }
                        }
                    }

                    _selectionTargets.Clear();
                }
                else if (_selectionTarget != null) { _selectionTarget = null; _remainingSelectionTime = 0; }
            }
        }

        /// <summary>
        /// Runs after every Update, so input origin receives the cursor's final position for this
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            ((UserInput.XzOrigin)UserInput.Origin).Position = Transform.position;
        }

        /// <summary>
        /// Glides toward _selectionTarget over MoveToSelectionDuartion, then commits the selection
        /// and clears the move state.
        /// </summary>
        private IEnumerator MoveToSelectedPuzzleTile()
        {
            SoundManager.Instance.Play(SoundManager.SoundEffectName.CursorMoved);
            float hPi = Mathf.PI / 2;
            float t = 0;
            while (t < _activeSettings.MoveToSelectionDuartion)
            {
                t += Time.unscaledDeltaTime;

                // Clamping t makes the last frame use a ratio of exactly 1, so the loop ends after
                // it.
                if (t > _activeSettings.MoveToSelectionDuartion) t = _activeSettings.MoveToSelectionDuartion;
                
                // Sine ease from the remapped ratio: a remapped value of 0.5 gives (sin(0) + 1) /
                // 2 = 0.5. Lerping from the current position each frame compounds the steps, and
                // the exact position is set after the loop.
                float f = (Mathf.Sin((t / _activeSettings.MoveToSelectionDuartion).Remap(0, 1, 0.1f, 0.9f) * Mathf.PI - hPi) + 1) / 2;

                Transform.position = Vector3.Lerp(Transform.position, _selectionTarget.Transform.position, f);
                yield return new WaitForEndOfFrame();
            }

            // Moving to the second-last tile is a step back: the last link is removed and the tile
            // being left is notified before the selection is reassigned.
            if (_selectionTarget == LinearChain.Instance.SecondLast)
            {
                LinearChain.Instance.RemoveLast();
                SelectedPuzzleTile.RemovedFromLinearChain(false);
            }
            SelectedPuzzleTile = _selectionTarget;
            Transform.position = _selectionTarget.Transform.position;
            _selectionTarget = null;
            _remainingSelectionTime = 0;
            _movingToNewTile = false;
        }

        /// <summary>
        /// Collects tiles in range of the cursor, then lets InfluenceCollection add the selected
        /// tile's transition targets, updating number by reference.
        /// </summary>
        private void ConnectedPuzzleTiles(ref PuzzleTile[] connectedPuzzleTiles, out int number)
        {
            PuzzleTilesContainer container = PuzzleTilesContainer.Instance;

            container.GetInRange(ref connectedPuzzleTiles, out number, this);

            if (SelectedPuzzleTile != null)
            {
                InfluenceCollection influences = InfluenceCollection.Instance;
                influences.Transitions(SelectedPuzzleTile, ref connectedPuzzleTiles, ref number);
            }
        }
    }
    /// <summary>
    /// Global cursor mode driven by level, dialogue and map events; Cursor.Update only acts in
    /// InGameMode.
    /// </summary>
    public static class CursorState
    {
        private static CursorStateValue _previousState = CursorStateValue.Hidden;
        private static CursorStateValue _state = CursorStateValue.Hidden;
        public static CursorStateValue State { get { return _state; } set
            {
                // Setting the same value is ignored, so Changed fires only on a real change and
                // _previousState always differs from _state.
                if (_state == value) return;

                _previousState = _state;
                _state = value;

                Changed.Invoke(_state, _previousState);
            } }

        /// <summary>
        /// Invoked with the new state first and the previous state second.
        /// </summary>
        public static Action<CursorStateValue, CursorStateValue> Changed = (newState, oldState) => { };

        /// <summary>
        /// Forces Hidden and subscribes the handlers to the level manager, dialogue system and map
        /// singletons, so those instances must be available when it is called.
        /// </summary>
        public static void Init()
        {
            State = CursorStateValue.Hidden;
            LevelManager.Instance.ReadyToPlay += OnReadyToPlay;
            LevelManager.Instance.DoneWithPlaying += OnDoneWithPlaying;
            Data.Text.DialogueSystem.Instance.PlayerOptionChoosen += (entity) => { }; // on player decesion
            Data.Text.DialogueSystem.Instance.DialogEnd += OnDialogEnd; // on dialog end
            Data.Text.DialogueSystem.Instance.DialogCanceled += OnDialogCanceled; // on dialog canceled
            Data.Text.DialogueSystem.Instance.DialogStart += OnDialogStart; // on dialog start
            Data.Text.DialogueSystem.Instance.NpcTextHide += (entity) => { }; // after text hidden
            Data.Text.DialogueSystem.Instance.NpcTextShow += (entity) => { }; // after text revealed
            Data.Text.DialogueSystem.Instance.PlayerOptionsHide += (entity) => { }; // after player options hidden
            Data.Text.DialogueSystem.Instance.PlayerOptionsShow += (entity) => { };// after player options revealed
            Map.Map.Instance.AfterMapShow += OnAfterMapShow; // after map revealed
            Map.Map.Instance.AfterMapHide += OnAfterMapHide; // after map hidden
        }

        private static void OnAfterMapShow()
        {
            State = CursorStateValue.MenueMode;
        }
        private static void OnAfterMapHide()
        {
            State = CursorStateValue.Hidden;
        }
        private static void OnReadyToPlay()
        {
            // Play does not enable the cursor while a tutorial is playing.
            if (!Tutorials.Instance.IsPlaying) State = CursorStateValue.InGameMode;
        }
        private static void OnDoneWithPlaying()
        {
            State = CursorStateValue.Hidden;
        }
        private static void OnDialogStart(Data.Text.DialogueSystem.IDialogueEntity entity)
        {
            if (entity.Id.Contains("MainMenue"))
            {
                State = CursorStateValue.MenueMode;
            }
        }
        private static void OnDialogEnd(Data.Text.DialogueSystem.IDialogueEntity entity)
        {
            // Hides only when a dialog whose id contains MainMenue ends and the state is no longer
            // MenueMode.
            if ((entity.Id.Contains("MainMenue") && State != CursorStateValue.MenueMode))
            {
                State = CursorStateValue.Hidden;
            }
        }
        private static void OnDialogCanceled(string dialogId)
        {
            // A cancelled dialog whose id contains Tutorial.8 switches to menu mode; any other
            // cancelled dialog hides the cursor.
            State = dialogId.Contains("Tutorial.8") ? CursorStateValue.MenueMode : CursorStateValue.Hidden;
        }
    }
}
