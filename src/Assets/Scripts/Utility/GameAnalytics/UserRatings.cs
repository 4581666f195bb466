/*
 * Shows a rating panel when a level finishes, then sends the player's three slider ratings to the
 * analytics upload and brings the game back. Awake hides the panel's children and subscribes to
 * Level.LevelFinishedWith, and OnDestroy unsubscribes. The finish handler disables input, shows
 * the panel and hides the HUD. Next uploads the values with the current level id and local time,
 * then runs a coroutine that brings the HUD back, waits 0.25 s, re-enables input and hides the
 * panel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility.UserInput;

namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    public class UserRatings : MonoBehaviour
    {
        [SerializeField]
        private Canvas _hud;

        [SerializeField]
        private Scrollbar _difficultyScrollbar;

        [SerializeField]
        private Scrollbar _feelScrollbar;

        [SerializeField]
        private Scrollbar _joyScrollbar;

        public void Next()
        {
            Puzzle.Scripts.Utility.GameAnalytics.GameAnalytics.UploadUserRating(LevelManager.Instance.CurrentLevelId, _difficultyScrollbar.value, _feelScrollbar.value, _joyScrollbar.value, DateTime.Now);
            StartCoroutine(LoadNextLevel());
        }

        private void Awake()
        {
            // In any debug mode other than None, the object is destroyed before it subscribes, so
            // no rating panel ever appears.
            if (GameState.DebugMode != GameDebugMode.None)
            {
                Destroy(gameObject);
                return;
            }
            Show(false);
            Level.LevelFinishedWith += LevelOnLevelFinishedWith;
        }

        private void OnDestroy()
        {
            Level.LevelFinishedWith -= LevelOnLevelFinishedWith;
        }

        private IEnumerator LoadNextLevel()
        {
            _hud.gameObject.SetActive(true);
            Debug.LogError("DISABLED");
            yield return new WaitForSeconds(0.25f);
            UserInput.Enabled = true;
            Show(false);
        }

        private void Show(bool value)
        {
            // The sliders are reset to the middle on both show and hide, so every rating starts at
            // 0.5.
            _difficultyScrollbar.value = 0.5f;
            _feelScrollbar.value = 0.5f;
            _joyScrollbar.value = 0.5f;
            // Only the children are toggled, not this object, so this component stays active and
            // can still run its coroutine while the panel is hidden.
            for (var i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(value);
        }

        private void LevelOnLevelFinishedWith(PuzzleTile puzzleTile, bool bestResult)
        {
            // Input stays off until LoadNextLevel turns it back on after its 0.25 s wait.
            UserInput.Enabled = false;
            Show(true);
            _hud.gameObject.SetActive(false);
        }
    }
}
