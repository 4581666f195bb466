/*
 * Builds one button per level in the level collection and controls which of them can be pressed.
 * Awake creates the buttons from a prefab and wires each one to switch to its level. Show relabels
 * the buttons from the active user's progress and unlocks them in order. Show indexes the buttons
 * in the same order as the levels, so it depends on Awake having run first.
 */
using System.Collections.Generic;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Logic;
using static Puzzle.Scripts.Logic.LevelManager;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Menues
{
    public class LevelSelection : MonoBehaviour
    {
        [SerializeField]
        private GameObject _levelButtonPrefab;
        [SerializeField]
        private GameObject _buttonsContainer;

        private LevelCollection _levelCollection;
        private List<GameObject> _buttons;

        public void Show()
        {
            gameObject.SetActive(true);

            // Holds the previous level's progress, so each button can see whether the level before
            // it was finished.
            ILevelProgress prevProgress = null;

            for (int i = 0; i < _levelCollection.Levels.Count; i++)
            {
                string levelName = _levelCollection.Levels[i];
                GameObject button = _buttons[i];
                // The label is the 1-based position; a level with its best result gets a suffix,
                // for example "3 EXCELLENT".
                button.GetComponentInChildren<Text>().text = (i + 1).ToString();

                ILevelProgress progress = UserManager.ActiveUser.GetProgressForLevel(levelName);

                if (progress != null)
                    button.GetComponentInChildren<Text>().text += progress.BestResult ? " EXCELLENT" : string.Empty;

                // The first level is always playable, and every other level only once the level
                // before it is finished. A level with no progress counts as not finished, so the
                // level after it stays locked.
                _buttons[i].GetComponent<Button>().interactable = i == 0 || (prevProgress != null && prevProgress.Finished);

                prevProgress = progress;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            _levelCollection = new LevelCollection();
            _buttons = new List<GameObject>();

            for (int i = 0; i < _levelCollection.Levels.Count; i++)
            {
                // Declared inside the loop, so each click handler captures its own level name and
                // not the last one.
                string levelName = _levelCollection.Levels[i];

                GameObject button = Instantiate(_levelButtonPrefab);

                button.transform.SetParent(_buttonsContainer.transform);

                var buttonComponent = button.GetComponent<Button>();
                buttonComponent.onClick.AddListener(() =>
                {
                    GlobalControl.Instance.SwitchToLevel(levelName);
                });

                _buttons.Add(button);
            }
        }
    }
}
