namespace Puzzle.Scripts.Visual.Models
{
    using Puzzle.Scripts.Logic.Map;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Model for showing the map. Active lines are being drawn bright green,
    /// not active lines drawn dark green. 
    /// </summary>
    public class MapModel : MonoBehaviour 
    {
        #region Fields

        /// <summary>
        /// The line from 00 to 01.
        /// </summary>
        [SerializeField]
        private Image _00_to_01;

        /// <summary>
        /// The line from 00 to 1A0.
        /// </summary>
        [SerializeField]
        private Image _00_to_1A0;

        /// <summary>
        /// The line from 00 to 1B0.
        /// </summary>
        [SerializeField]
        private Image _00_to_1B0;

        /// <summary>
        /// The line from 1A0 to 1A1.
        /// </summary>
        [SerializeField]
        private Image _1A0_to_1A1;

        /// <summary>
        /// The line from 1B0 to 1B1.
        /// </summary>
        [SerializeField]
        private Image _1B0_to_1B1;

        /// <summary>
        /// The line from 1A0 to 20.
        /// </summary>
        [SerializeField]
        private Image _1A0_to_20;

        /// <summary>
        /// The line from 1B0 to 20.
        /// </summary>
        [SerializeField]
        private Image _1B0_to_20;

        /// <summary>
        /// The line from 01 to 21.
        /// </summary>
        [SerializeField]
        private Image _01_to_21;

        /// <summary>
        /// The line from 20 to 21.
        /// </summary>
        [SerializeField]
        private Image _20_to_21;

        /// <summary>
        /// The line from 1A1 to 21.
        /// </summary>
        [SerializeField]
        private Image _1A1_to_21;

        /// <summary>
        /// The line from 1B1 to 21.
        /// </summary>
        [SerializeField]
        private Image _1B1_to_21;

        /// <summary>
        /// The animator.
        /// </summary>
        private Animator _animator;

        /// <summary>
        /// The color of the locked.
        /// </summary>
        private Color _lockedColor;

        /// <summary>
        /// The color of the unlocked.
        /// </summary>
        private Color _unlockedColor;

        /// <summary>
        /// The map appeared.
        /// </summary>
        private bool _mapAppeared;

        /// <summary>
        /// The map disappeared.
        /// </summary>
        private bool _mapDisappeared;

        #endregion

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            // The Animator must sit on this same GameObject; without it every trigger call below
            // throws.
            _animator = GetComponent<Animator>();
    
            // Both colours have zero alpha, so locked and unlocked lines differ only in the green
            // channel.
            _lockedColor = new Color(0f, 0.086914063f, 0f, 0f);
            _unlockedColor = new Color(0f, 1f, 0, 0f);

            // Map.Instance must already exist when this Awake runs, since the handlers are
            // attached here and nowhere else.
            Map.Instance.MapShow += OnMapShow;
            Map.Instance.MapHide += OnMapHide;
            Map.Instance.AfterMapShow += OnAfterMapShow;
        }

        /// <summary>
        /// Appears the animation finished.
        /// </summary>
        private void AppearAnimationFinished()
        {
            // Clearing the trigger stops a leftover "Show" from replaying the clip once the
            // Animator is enabled again; the flag then lets the func pushed in OnMapShow report
            // completion.
            _animator.ResetTrigger("Show");
            _animator.enabled = false;
            _mapAppeared = true;
        }

        /// <summary>
        /// Hides the animation finished.
        /// </summary>
        private void HideAnimationFinished()
        {
            _animator.ResetTrigger("Hide");
            _animator.enabled = false;
            _mapDisappeared = true;
        }

        // --- Event Handling ---

        /// <summary>
        /// Raises the map show event.
        /// </summary>
        /// <param name="funcs">Funcs.</param>
        private void OnMapShow(Stack<Func<bool>> funcs)
        {
            // The flag is cleared before the func is pushed, otherwise a previous show would make
            // it report true at once. The lambda reads the field each time it is polled, not its
            // value now.
            _mapAppeared = false;
            funcs.Push(() => _mapAppeared);
            // The finish handlers disable the Animator, so it has to be enabled again before the
            // trigger can play.
            _animator.enabled = true;
            _animator.SetTrigger("Show");
        }

        /// <summary>
        /// Raises the map hide event.
        /// </summary>
        /// <param name="funcs">Funcs.</param>
        private void OnMapHide(Stack<Func<bool>> funcs)
        {
            // Same ordering as OnMapShow: clear the flag, then hand out a func that stays false
            // until HideAnimationFinished runs.
            _mapDisappeared = false;
            funcs.Push(() => _mapDisappeared);
            _animator.enabled = true;
            _animator.SetTrigger("Hide");
        }

        /// <summary>
        /// Raises the after MapShow event.
        /// </summary>
        private void OnAfterMapShow()
        {
            // A line is bright when the group at its start node has all levels finished. Groups 0,
            // 1, 2, 3, 4, 5 and 6 match nodes 00, 01, 1A0, 1A1, 1B0, 1B1 and 20, so Groups needs
            // at least seven entries.
            var generalOverview = Map.Instance.GeneralOverview.Groups;
            _00_to_1B0.color = _00_to_1A0.color = _00_to_01.color = generalOverview[0].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
            _1A0_to_20.color = _1A0_to_1A1.color = generalOverview[2].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
            _1B0_to_20.color = _1B0_to_1B1.color = generalOverview[4].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
            _01_to_21.color = generalOverview[1].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
            _1A1_to_21.color = generalOverview[3].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
            _1B1_to_21.color = generalOverview[5].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
            _20_to_21.color = generalOverview[6].AllLevelsFinished(false) ? _unlockedColor : _lockedColor;
        }
    }
}
