/*
 * Holds one puzzle tile's color, number, id and selection state, and drives its visual model, its
 * color-change hint and the events other systems listen to. A stack records earlier colors: Awake
 * seeds it with the starting color, SwitchTo and SilentSwitch push onto it, and
 * BackToPreviousColor and SilentSwitchBackToPreviousColor pop from it. SwitchTo raises a begin/end
 * event pair whose handlers can stop the switch or change its target color, plays the collected
 * sound, raises the static Switched event and may start a pulse wave. Collect scores the tile and
 * deactivates its GameObject, which removes it from PuzzleTilesContainer's active count and range
 * queries, and Revive reactivates it.
 */
using System;
using System.Collections.Generic;
using Assets.Puzzle.Scripts.Logic;
using Assets.Puzzle.Scripts.Utility.GameAnalytics;
using Assets.Puzzle.Scripts.Visual;
using Puzzle.Scripts.Visual.Models;
using UnityEngine;

namespace Puzzle.Scripts.Logic
{
    [ExecuteInEditMode]
    public class PuzzleTile : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake. PuzzleTilesContainer reads its position for range queries, so it must
        /// be set before any query runs.
        /// </summary>
        public Transform Transform;
        [SerializeField]
        private PuzzleTileColor _puzzleTileColor;
        [SerializeField]
        private int _number;
        [SerializeField]
        [Range(0, 1)]
        private float _appearanceWeight;
        /// <summary>
        /// Used as the key in PuzzleTilesContainer's id map, so it must be unique among the tiles
        /// in a scene. InvalidateId restores the default -1.
        /// </summary>
        [SerializeField]
        private int _id = -1;

        private PuzzleTileModel _model;
        private ColorChangeHint _colorChangeHint;
        /// <summary>
        /// Color history. Its bottom entry is the color the tile had in Awake, and
        /// BackToPreviousColor never pops that entry.
        /// </summary>
        private Stack<PuzzleTileColor> _previousPuzzleTileColors;
        private bool _isReadyToUse;

        /// <summary>
        /// Every event starts with an empty handler, so it can be invoked without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<PuzzleTile, bool> ReadyToUse = (puzzleTile, state) => { };

        public event Action<PuzzleTileSwitchParameter> BeginSwitch = parameter => { };
        public event Action<PuzzleTileSwitchParameter> EndSwitch = parameter => { };
        public event Action<PuzzleTile> Collected = puzzleTile => { };
        public event Action<PuzzleTile> Revived = puzzleTile => { };
        public event Action<PuzzleTile> ChangedBackToPreviousColor = puzzleTile => { };
        /// <summary>
        /// Static, so one subscription hears switches of every tile, with the colors before and
        /// after the switch.
        /// </summary>
        public static event Action<PuzzleTile, PuzzleTileColor, PuzzleTileColor> Switched = (puzzleTile, from, to) => { };

        #region Properties
        public PuzzleTileColor TileColor
        {
            get { return _puzzleTileColor; }
            set { _puzzleTileColor = value; }
        }
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public int Id
        {
            get { return _id; }
        }
        public float AppearanceWeight
        {
            get { return _appearanceWeight; }
            set { _appearanceWeight = value; }
        }
        /// <summary>
        /// Reads the top of the history without removing it. Right after Awake that is the starting
        /// color.
        /// </summary>
        public PuzzleTileColor PreviousPuzzleTileColor
        {
            get { return _previousPuzzleTileColors.Peek(); }
        }

        public bool Selected { get; private set; }
        public bool IsReadyToUse
        {
            get { return _isReadyToUse; }
            // Sets the model's visibility and raises ReadyToUse. For the current level's start
            // tile, when the level disables it, the setter returns before changing anything or
            // raising the event.
            set
            {
                // Dirty check for start tile
                if (LevelManager.Instance.CurrentLevel.StartWith == this && LevelManager.Instance.CurrentLevel.DisableStartPuzzleTile)
                    return;
                _model = _model ?? GetComponentInChildren<PuzzleTileModel>();
                _model.Visible = value;
                _isReadyToUse = value;
                ReadyToUse(this, value);
            }
        }
        #endregion

        public void UpdateModel()
        {
            _model = _model ?? GetComponentInChildren<PuzzleTileModel>();
            _model.Color = _puzzleTileColor;
            _model.Number = _number;
        }

        #region Interactions
        /// <summary>
        /// Returns true when the switch completes. If a begin or end handler terminates, it returns
        /// true only for TerminateWithTrue.
        /// </summary>
        public bool SwitchTo(PuzzleTileColor tileColor, PuzzleTile by = null, int belogToChainId = -1)
        {
            PuzzleTileColor currentColor = _puzzleTileColor;
            PuzzleTileSwitchParameter beginParameter = new PuzzleTileSwitchParameter(SwitchEventType.Begin, currentColor, tileColor);
            BeginSwitch(beginParameter);

            if (beginParameter.Terminate)
                return beginParameter.ReturnValue == SwitchEventReturnValue.TerminateWithTrue;
                
            // The new color and the pushed history entry are both read back from the parameter
            // after the handlers ran, so a handler can redirect the switch.
            _puzzleTileColor = beginParameter.ToColor;
            _previousPuzzleTileColors.Push(beginParameter.PreviousColor);
            UpdateModel();

            // A tile that was White before the switch no longer shows its change hint.
            if (currentColor == PuzzleTileColor.White)
                _colorChangeHint.Hide();

            SoundManager.Instance.Play(SoundManager.SoundEffectName.Collected);

            // After this event a pulse wave starts for a direct user switch. A chained switch
            // starts one only when a begin handler returned ContinueAndStartNewWave; otherwise no
            // wave starts.
            Switched(this, currentColor, _puzzleTileColor);

            // Tile was selected by an other tile, so interational chain have to start
            // Note: by == null => tile is selected by user directly, not by an other tile; so start new pulse wave only
            if (by == null)
                PulseWaveManager.Instance.StartNewWaveBy(this, false);
            else if(beginParameter.ReturnValue == SwitchEventReturnValue.ContinueAndStartNewWave)
                PulseWaveManager.Instance.StartNewWaveBy(this, true);

            PuzzleTileSwitchParameter endParameter = new PuzzleTileSwitchParameter(SwitchEventType.End, currentColor,
                _puzzleTileColor);
            // End handlers see the color before and after the switch and can still change the
            // return value by terminating.
            EndSwitch(endParameter);

            if (endParameter.Terminate)
                return endParameter.ReturnValue == SwitchEventReturnValue.TerminateWithTrue;

            return true;
        }

        /// <summary>
        /// Switch the color to given color, without throwing any event, or additional operation. 
        /// use *only* to revert the switch.
        /// </summary>
        /// <param name="tileColor">color to switch to.</param>
        public void SilentSwitch(PuzzleTileColor tileColor)
        {
            // Pushes the current color before replacing it, so for a Red tile SilentSwitch(Blue)
            // leaves the history [Red, Red] and the tile Blue. SilentSwitchBackToPreviousColor
            // then pops Red and restores [Red].
            _previousPuzzleTileColors.Push(_puzzleTileColor);
            _puzzleTileColor = tileColor;
            UpdateModel();
        }

        public void SilentSwitchBackToPreviousColor()
        {
            // Stack.Pop throws when the stack is empty, so each call must be matched by an earlier
            // push.
            _puzzleTileColor = _previousPuzzleTileColors.Pop();
            UpdateModel();
        }

        #region Selection
        /// <summary>
        /// ScoreManager adds Number times its current multiplier to the score before the tile
        /// disappears.
        /// </summary>
        public bool Collect(PuzzleTile by)
        {
            ScoreManager.Instance.Switched(this);
            // Deactivation is what removes the tile from PuzzleTilesContainer's active count and
            // range queries.
            gameObject.SetActive(false);
            _model.RemovedFromLinearChain(_puzzleTileColor);
            SoundManager.Instance.Play(SoundManager.SoundEffectName.Collected);
            Collected(this);
            return true;
        }

        /// <summary>
        /// Activating the GameObject also triggers OnEnable, which re-applies color and number to
        /// the model.
        /// </summary>
        public void Revive()
        {
            _model.Color = _puzzleTileColor;
            Selected = false;
            gameObject.SetActive(true); 
            Revived(this);
        }

        public void IncludedToLinearChain()
        {
            _model.IncludedToLinearChain();
            Selected = true;
            // Each chain change is recorded for analytics with a snapshot of this tile.
            // RemovedFromLinearChain can skip this through ignoreAnalytics.
            GameAnalytics.RecordEvent(GameAnalyticsActionType.LinearChainIncreased, new PuzzleTileRecodData(this));
        }

        public void RemovedFromLinearChain(bool ignoreAnalytics = false)
        {
            _model.RemovedFromLinearChain(_puzzleTileColor);
            Selected = false;
            if(!ignoreAnalytics)
                GameAnalytics.RecordEvent(GameAnalyticsActionType.LinearChainDecreased, new PuzzleTileRecodData(this));
        }

        public void BackToPreviousColor()
        {
            // A count above 1 keeps the seed color from Awake on the stack, so repeated calls stop
            // at the original color instead of emptying the history.
            if (_previousPuzzleTileColors.Count > 1)
            {
                _puzzleTileColor = _previousPuzzleTileColors.Pop();
                _model.Color = _puzzleTileColor;
                Selected = false;
                ChangedBackToPreviousColor(this);
            }
        }

        public bool ShowColorChangeHint(PuzzleTile source)
        {
            // Looks up the display color by the source tile's enum value used as an array index,
            // and returns whatever the hint's Show reports.
            return _colorChangeHint.Show(PuzzleTileColors.Colors[(int) source._puzzleTileColor]);
        }

        public void HideColorChangeHint()
        {
            _colorChangeHint.Hide();
        }
        #endregion

        #endregion

        private bool IsTerminate(SwitchEventReturnValue value)
        {
            return value == SwitchEventReturnValue.TerminateWithFalse || value == SwitchEventReturnValue.TerminateWithTrue;
        }

        public void InvalidateId()
        {
            _id = -1;
        }

        #region Unity Methods
        /// <summary>
        /// Runs in edit mode too because of ExecuteInEditMode. The seeded history entry lets
        /// BackToPreviousColor and PreviousPuzzleTileColor work before any switch.
        /// </summary>
        private void Awake()
        {
            Transform = gameObject.transform;
            _model = GetComponentInChildren<PuzzleTileModel>();
            _previousPuzzleTileColors = new Stack<PuzzleTileColor>();
            _previousPuzzleTileColors.Push(_puzzleTileColor);
        }

        private void Start()
        {
            UpdateModel();

            // The hint is looked up only in play mode, so in edit mode _colorChangeHint stays
            // null.
            if (Application.isPlaying)
            {
                _colorChangeHint = GetComponentInChildren<ColorChangeHint>();
                _colorChangeHint.Hide();
            }
        }

        private void OnEnable()
        {
            // Keeps the model in step with the inspector color and number each time the tile is
            // enabled, both in the editor and after Revive.
            UpdateModel();
        }

        private void OnDestroy()
        {
        }

        private void OnDrawGizmos()
        {
        }
        #endregion
    }
}
