/*
 * Shows a speech balloon that types out a message and can call back when the typing ends. Show
 * cancels any typing still in progress and starts Print. Print reveals the string over at most 0.3
 * s and then runs the callback. A static field keeps a single balloon alive.
 */
using Puzzle.Scripts.Utility.HelperComponents;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual.Dialog
{
    public class SpeechBalloon : MonoBehaviour
    {
        #region Statics

        /// <summary>
        /// Single live balloon. Awake sets it, OnDestroy clears it, and Instance falls back to a
        /// scene search.
        /// </summary>
        private static SpeechBalloon _speechBalloon;

        public static SpeechBalloon Instance
        {
            get => _speechBalloon ?? (_speechBalloon = FindObjectOfType<SpeechBalloon>());
        }

        #endregion

        #region Variables

        private Animator _animator;
        private Text _message;
        private Coroutine _printCoroutine;

        #endregion
        #region MonoBehaviour

        private void Awake()
        {
            if (_speechBalloon != null && _speechBalloon != this)
            {
                Destroy(this.gameObject);
                return;
            }
            _speechBalloon = this;

            _animator = GetComponent<Animator>();
            _message = GetComponentInChildren<Text>();
            _message.text = string.Empty;
        }

        private void OnDestroy()
        {
            if (_speechBalloon == this)
            {
                _speechBalloon = null;
            }
        }

        #endregion

        #region SpeechBalloon

        public void Show(string text, Action onDone = null)
        {
            // A Print that is still running is stopped before restarting, and its onDone never
            // runs.
            if (_printCoroutine != null)
            {
                StopCoroutine(_printCoroutine);
            }
            _message.text = string.Empty;
            _printCoroutine = StartCoroutine(Print(text, onDone));
            _animator.SetBool("Visible", true);
        }

        private IEnumerator Print(string text, Action onDone)
        {
            // Typing lasts 0.0015 s per character, capped at 0.3 s. For example, 50 characters
            // take 0.075 s. An empty string skips the loop and calls onDone straight away.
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
                // Rounding up shows at least one character on the first frame. The clamp above
                // keeps the length within the string.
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

        public void Clear()
        {
            _animator.SetBool("Visible", false);
            _message.text = string.Empty;
        }

        #endregion
    }
}
