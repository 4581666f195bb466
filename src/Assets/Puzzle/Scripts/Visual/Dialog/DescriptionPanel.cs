/*
 * Shows a text panel that types its message out letter by letter at one of several preset screen
 * placements. Show stops any typing still running, picks a placement and starts the Print
 * coroutine. Print reveals the text and then calls an optional completion callback. The panel
 * keeps a single instance through a static field, the same way the other dialog panels do.
 */
using Puzzle.Scripts.Utility.HelperComponents;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual.Dialog
{
    public class DescriptionPanel : MonoBehaviour
    {
        /// <summary>
        /// Each member's numeric value (Top = 0 through Bottom = 4) is passed straight to
        /// RectTransformPresets.Apply as a preset index, so the order must match the preset list.
        /// </summary>
        public enum Position {
            Top,
            HalfTop,
            Middle,
            HalfBottom,
            Bottom
        }

        #region Statics

        /// <summary>
        /// Single live panel. Awake sets it, OnDestroy clears it, and Instance falls back to a
        /// scene search.
        /// </summary>
        private static DescriptionPanel _descriptionPanel;

        public static DescriptionPanel Instance
        {
            get => _descriptionPanel ?? (_descriptionPanel = FindObjectOfType<DescriptionPanel>());
        }

        #endregion

        #region Variables
        #region Serialized

        [SerializeField]
        private RectTransform _panel;

        #endregion

        #region Variables

        private Animator _animator;
        private Text _message;
        private RectTransformPresets _rectTransformPresets;
        private Coroutine _printCoroutine;

        #endregion
        #endregion
        #region MonoBehaviour

        private void Awake()
        {
            if (_descriptionPanel != null && _descriptionPanel != this)
            {
                Destroy(this.gameObject);
                return;
            }
            _descriptionPanel = this;

            _animator = GetComponent<Animator>();
            _message = GetComponentInChildren<Text>();
            _message.text = string.Empty;
            _rectTransformPresets = _panel.GetComponent<RectTransformPresets>();
        }

        private void OnDestroy()
        {
            if (_descriptionPanel == this)
            {
                _descriptionPanel = null;
            }
        }

        #endregion

        #region Description

        public void Show(string text, Position position = Position.Middle, Action onDone = null)
        {
            // A typewriter that is still running is stopped, and its onDone never runs, so two
            // Print loops never write the same Text.
            if (_printCoroutine != null)
            {
                StopCoroutine(_printCoroutine);
            }
            _message.text = string.Empty;
            _rectTransformPresets.Apply((int)position, _panel);
            // An empty string gives a zero duration, so Print finishes and calls onDone inside
            // StartCoroutine, before Visible is set on the next line.
            _printCoroutine = StartCoroutine(Print(text, onDone));
            _animator.SetBool("Visible", true);
        }

        private IEnumerator Print(string text, Action onDone)
        {
            // Typing lasts 0.0015 s per character, capped at 0.3 s. For example, 100 characters
            // take 0.15 s, and anything from 200 characters up takes 0.3 s.
            float duration = Mathf.Min(0.0015f * text.Length, 0.3f);
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float f = t / duration;
                if (f > 1f)
                {
                    f = 1f;
                }
                // Rounding up shows at least one character on the first frame and the full string
                // once f reaches 1.
                _message.text = text.Substring(0, Mathf.CeilToInt(f * text.Length));
                yield return new WaitForEndOfFrame();
            }
            _message.text = text;
            _printCoroutine = null;
            if (onDone != null)
            {
                onDone();
            }
        }

        /// <summary>
        /// Empties the text but leaves the panel's Visible animation state as it is, unlike Clear.
        /// </summary>
        public void ClearText()
        {
            _message.text = string.Empty;
        }

        public void Clear()
        {
            _animator.SetBool("Visible", false);
            _message.text = string.Empty;
        }

        #endregion
    }
}
