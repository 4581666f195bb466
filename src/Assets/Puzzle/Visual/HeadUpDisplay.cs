/*
 * In-level HUD singleton covering the turn counter, the back-to-map, hint and tutorial-repeat
 * buttons, and a left panel. Awake destroys duplicates, wires the button clicks and the Escape
 * key, and subscribes to level, chain, pulse wave and tutorial events that hide or re-request the
 * left panel. Requests to show the panel go through ActivateLeftPanel, which waits until the end
 * of the frame and rechecks every condition. The turn display appears one second after the object
 * is enabled and is hidden again on disable.
 */
using System.Collections;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility.UserInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual
{
    [DisallowMultipleComponent]
    public class HeadUpDisplay : MonoBehaviour
    {
        private static HeadUpDisplay _instance;
        private static bool _done;

        /// <summary>
        /// Returns null once the application is quitting; otherwise it searches the scene when no
        /// instance is cached.
        /// </summary>
        public static HeadUpDisplay Instance
        {
            get
            {
                if (_done)
                {
                    return null;
                }
                if (_instance != null)
                {
                    return _instance;
                }
                return _instance = FindObjectOfType<HeadUpDisplay>();
            }
        }
        #region editor
        [SerializeField] private TurnDisplay _turnDisplay;
        [SerializeField] private Button _levelSelectionButton;
        [SerializeField] private Button _hintButton;
        [SerializeField] private Button _tutorialRepeatButton;
        [SerializeField] private GameObject _leftPanel;
        #endregion

        private Coroutine _showTurnDisplayCoroutine;
        private bool _isPlaying;
        private System.Action<KeyCode, Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyState> _onKeyStateChange;
        private System.Action _onReadyToPlay;
        private System.Action _onDoneWithPlaying;

        /// <summary>
        /// The hint button is offered only before the first move and only when the current level
        /// has a PossibleStart. The turn display shows remaining moves, e.g. current 2 of max 5
        /// shows 3 of 5.
        /// </summary>
        public void UpdateMoves(int current, int max)
        {
            var atBeginning = current == 0;
            if (_hintButton.gameObject.activeInHierarchy != atBeginning)
            {
                _hintButton.gameObject.SetActive(atBeginning && LevelManager.Instance.CurrentLevel.PossibleStart != null);
            }
            _turnDisplay.Set(max - current, max);
        }

        public void Clear()
        {
            _turnDisplay.Clear();
        }

        void Awake()
        {
            // Destroys any extra copy, and any copy created after quit has begun.
            if (_done || _instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                _instance = this;
            }

            if (_levelSelectionButton.gameObject.GetComponent<EventTrigger>() == null)
            {
                _levelSelectionButton.gameObject.AddComponent<EventTrigger>();
            }

            _levelSelectionButton.onClick.AddListener(BackToTheMap);
            // The map button is available only when the debug mode is None.
            _levelSelectionButton.gameObject.SetActive(GameState.DebugMode == GameDebugMode.None);

            // Stored in a field so OnDestroy can unsubscribe it. Escape works only while the
            // button is active and enabled, matching when it could be clicked.
            Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyStateChange += _onKeyStateChange = (code, state) =>
            {
                if (_levelSelectionButton.gameObject.activeInHierarchy && _levelSelectionButton.enabled && code == KeyCode.Escape && state == Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyState.BeginPress)
                {
                    BackToTheMap();
                }
            };

            if (_hintButton.gameObject.GetComponent<EventTrigger>() == null)
            {
                _hintButton.gameObject.AddComponent<EventTrigger>();
            }

            _hintButton.onClick.AddListener(() =>
            {
                LevelManager.Instance.CurrentLevel.ShowHint();
            });

            if (_tutorialRepeatButton.gameObject.GetComponent<EventTrigger>() == null)
            {
                _tutorialRepeatButton.gameObject.AddComponent<EventTrigger>();
            }

            _tutorialRepeatButton.onClick.AddListener(() =>
            {
                Tutorials.Instance.PlayTutorialOfCurrentLevel();
            });

            // Building a chain hides the panel and cancelling it shows the panel again. A finished
            // pulse wave asks for the panel through the end-of-frame check.
            LinearChain.Instance.IncludedToLinearChain += (tile) =>
            {
                _leftPanel.SetActive(false);
            };

            LinearChain.Instance.Cancelled += () =>
            {
                _leftPanel.SetActive(true);
            };

            Assets.Puzzle.Scripts.Logic.PulseWaveManager.Instance.WaveFinishedBy += (i, tile) =>
            {
                StartCoroutine(ActivateLeftPanel());
            };

            // Marks play as started and sets which optional buttons exist for this level. The
            // panel is requested only when no tutorial is running.
            LevelManager.Instance.ReadyToPlay += _onReadyToPlay = () =>
            {
                _isPlaying = true;
                _hintButton.gameObject.SetActive(LevelManager.Instance.CurrentLevel.PossibleStart != null);
                _tutorialRepeatButton.gameObject.SetActive(Tutorials.Instance.ExistTutorialForCurrentLevel());
                if (!Tutorials.Instance.IsPlaying)
                {
                    StartCoroutine(ActivateLeftPanel());
                }
            };

            LevelManager.Instance.DoneWithPlaying += _onDoneWithPlaying = () =>
            {
                _isPlaying = false;
                _leftPanel.SetActive(false);
            };

            Tutorials.Instance.TutorialStarted += () =>
            {
                _leftPanel.SetActive(false);
            };

            Tutorials.Instance.TutorialEnded += () =>
            {
                // StartCoroutine cannot run on an inactive object, so the request is skipped while
                // the HUD is hidden.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(ActivateLeftPanel());
                }
            };

            Tutorials.Instance.TutorialCanceled += () =>
            {
                // A cancelled tutorial resumes play and shows the panel directly, bypassing the
                // checks in ActivateLeftPanel.
                _isPlaying = true;
                _leftPanel.SetActive(true);
            };


            // The panel starts hidden until one of the events above asks for it.
            _leftPanel.SetActive(false);
        }

        /// <summary>
        /// Goes to the map once every level of the first overview group is finished, otherwise to
        /// the start screen; the start hint is hidden in both cases.
        /// </summary>
        private void BackToTheMap()
        {
            var overview = Logic.Map.Map.Instance.GeneralOverview;
            if (overview.Groups[0].AllLevelsFinished())
            {
                GlobalControl.Instance.SwitchToMap(-1);
            }
            else
            {
                GlobalControl.Instance.SwitchToStartScreen();
            }


            StartHint.Instance.Hide();
        }

        void OnApplicationQuit()
        {
            _done = true;
        }

        void OnEnable()
        {
            // Handle kept so OnDisable can cancel the delayed show.
            _showTurnDisplayCoroutine = StartCoroutine(ShowTurnDisplay());
        }

        IEnumerator ShowTurnDisplay()
        {
            yield return new WaitForSeconds(1f);
            _turnDisplay.gameObject.SetActive(true);
            _showTurnDisplayCoroutine = null;
        }

        /// <summary>
        /// Clears the singleton and removes the three handlers stored in fields.
        /// </summary>
        void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
            Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyStateChange -= _onKeyStateChange;
            LevelManager.Instance.ReadyToPlay -= _onReadyToPlay;
            LevelManager.Instance.DoneWithPlaying -= _onDoneWithPlaying;
        }

        void OnDisable()
        {
            if (_showTurnDisplayCoroutine != null)
            {
                StopCoroutine(_showTurnDisplayCoroutine);
                _showTurnDisplayCoroutine = null;
            }

            _turnDisplay.gameObject.SetActive(false);
        }

        /// <summary>
        /// Conditions are checked after the rest of the frame has run, so state changed later in
        /// the same frame counts. The panel shows only while playing, when not already visible,
        /// with no tutorial running and no chain started.
        /// </summary>
        IEnumerator ActivateLeftPanel()
        {
            yield return new WaitForEndOfFrame();
            if (_isPlaying && !_leftPanel.activeInHierarchy && Tutorials.Instance.IsPlaying == false && LinearChain.Instance.First == null)
            {
                _leftPanel.SetActive(true);
            }
        }
    }
}
