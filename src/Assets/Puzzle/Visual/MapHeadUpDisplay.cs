/*
 * Map-screen HUD singleton using the same pattern as the in-level HUD. The leave button and the
 * Escape key switch to the start screen. The button's parent container is hidden while a tutorial
 * runs and shown when it ends or is cancelled. Enabling refreshes the soul count of the active
 * user.
 */
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility.UserInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Puzzle.Scripts.Data;

namespace Puzzle.Scripts.Visual
{
    [DisallowMultipleComponent]
    public class MapHeadUpDisplay : MonoBehaviour
    {
        private static MapHeadUpDisplay _instance;
        private static bool _done;

        /// <summary>
        /// Returns null once the application is quitting; otherwise it searches the scene when no
        /// instance is cached.
        /// </summary>
        public static MapHeadUpDisplay Instance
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
                return _instance = FindObjectOfType<MapHeadUpDisplay>();
            }
        }
        #region editor
        [SerializeField] private Button _leaveTheMapButton;
        [SerializeField] private Text _numberOfSoulsText;
        #endregion

        private System.Action<KeyCode, Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyState> _onKeyStateChange;

        void Awake()
        {
            // Destroys any extra copy and any copy created after quit has begun, so only one HUD
            // wires the handlers below.
            if (_done || _instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                _instance = this;
            }

            if (_leaveTheMapButton.gameObject.GetComponent<EventTrigger>() == null)
            {
                _leaveTheMapButton.gameObject.AddComponent<EventTrigger>();
            }
            _leaveTheMapButton.onClick.AddListener(() => 
            {
                GlobalControl.Instance.SwitchToStartScreen();
            });

            // Stored so OnDestroy can unsubscribe. Escape acts only while the button is active and
            // enabled, matching when it could be clicked.
            Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyStateChange += _onKeyStateChange = (code, state) =>
            {
                if (_leaveTheMapButton.gameObject.activeInHierarchy && _leaveTheMapButton.enabled && code == KeyCode.Escape && state == Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyState.BeginPress)
                {
                    GlobalControl.Instance.SwitchToStartScreen();
                }
            };

            // The whole container holding the button is toggled, not just the button.
            Tutorials.Instance.TutorialStarted += () =>
            {
                _leaveTheMapButton.transform.parent.gameObject.SetActive(false);
            };

            Tutorials.Instance.TutorialEnded += () =>
            {
                _leaveTheMapButton.transform.parent.gameObject.SetActive(true);
            };

            Tutorials.Instance.TutorialCanceled += () =>
            {
                _leaveTheMapButton.transform.parent.gameObject.SetActive(true);
            };
        }

        void Update()
        {

        }

        void OnApplicationQuit()
        {
            _done = true;
        }

        void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
            Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyStateChange -= _onKeyStateChange;
        }

        /// <summary>
        /// The soul count is read only here, so it shows the value at the moment the map HUD is
        /// enabled. Visibility also reflects a tutorial that is already running.
        /// </summary>
        void OnEnable()
        {
            _numberOfSoulsText.text = UserManager.ActiveUser.OverallSouls.ToString();
            _leaveTheMapButton.transform.parent.gameObject.SetActive(!Tutorials.Instance.IsPlaying);
        }
    }
}
