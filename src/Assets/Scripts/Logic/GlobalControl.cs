namespace Puzzle.Scripts.Logic
{
	using System.Collections;
	using Assets.Puzzle.Scripts.Logic.MetaGoal;
	using Assets.Puzzle.Scripts.Utility.GameAnalytics;
	using Puzzle.Scripts.Data;
	using Puzzle.Scripts.Data.Text;
	using Puzzle.Scripts.Logic.Map;
	using Puzzle.Scripts.Utility;
	using Puzzle.Scripts.Utility.UserInput;
	using UnityEngine;
	using UnityEngine.UI;
	using static Puzzle.Scripts.Logic.Map.Map;

	/// <summary>
	/// it has to be used for any game control operations over scenes
	/// </summary>
	[DisallowMultipleComponent]
	public class GlobalControl : MonoBehaviour
	{
		#region [Fields]

		/// <summary>
		/// The singleton as a property.
		/// </summary>
		private static GlobalControl _instance;

		#endregion

		#region [Properties]

		/// <summary>
		/// Gets the singelton reference.
		/// </summary>
		public static GlobalControl Instance
		{
			get { return _instance ?? FindObjectOfType<GlobalControl>(); }
		}

		#endregion

		#region [Editor]

		[Header("InGame"), SerializeField]
		private GameObject _inGameHud;
		[SerializeField]
		private GameObject _mapHud;
		[SerializeField]
		private Text _versionText;

		[Header("Main Camera"), SerializeField]
		private Camera _mainCamera;

		[Header("Debug"), SerializeField]
		private bool _startWithALevel;
		[SerializeField]
		private string _levelName;
		
		[SerializeField]
		private bool _enableLogging = false;
		[SerializeField]
		private LogType _logType;

		[Header("GamePlay Analytics"), SerializeField]
		private bool _enableGamePlayAnalytics = false;

		[Header("Meta Goal"), SerializeField]
		private bool _enableAchievements = true;

		#endregion

		/// <summary>
		/// Prepares and starts a new instance of level manager.
		/// </summary>
		public void SwitchToStartScreen()
		{
			UserInput.Enabled = false;

			Map.Map.Instance.Hide(() =>
			{
				if (LevelManager.Instance.CurrentLevel != null)
				{
					if (LevelManager.Instance.AboardCurrentLevel(() =>
						{
							Navigation.Instance.ShowStartMenue();
						}))
					{
						// switch to menue
					}
					else
					{
						UserInput.Enabled = true;
						return;
					}
				}
				else
				{
					// switch to menue
					Navigation.Instance.ShowStartMenue();
				}

				_inGameHud.gameObject.SetActive(false);
				_mapHud.gameObject.SetActive(false);
			});
		}

		/// <summary>
		/// Shows the map
		/// </summary>
		/// <param name="groupIdx">The level group to focus.</param>
		public void SwitchToMap(int groupIdx = -1)
		{
			UserInput.Enabled = false;

			if (LevelManager.Instance.CurrentLevel != null)
			{
				var ov = Map.Map.Instance.GeneralOverview;
				groupIdx = ov.Groups.FindIndex(group => group.Levels.Contains(LevelManager.Instance.CurrentLevelId));

				if (LevelManager.Instance.AboardCurrentLevel(() =>
				{
					Map.Map.Instance.Show(groupIdx, () => { _mapHud.gameObject.SetActive(true); });
				}))
				{
					// wait for callback
				}
				else
				{
					UserInput.Enabled = true;
					return;
				}
			}
			else
			{
				Map.Map.Instance.Show(groupIdx, () => { _mapHud.gameObject.SetActive(true); });
			}

			_inGameHud.gameObject.SetActive(false);
		}

		/// <summary>
		/// Loads a level a active it.
		/// </summary>
		/// <param name="levelName">The level name.</param>
		/// <param name="withActiveUserInput">Indicates if user input is available, after the level is loaded.</param>
		public void SwitchToLevel(string levelName, bool withActiveUserInput = true)
		{
			Map.Map.Instance.Hide(() =>
			{
				_inGameHud.gameObject.SetActive(true);
				_mapHud.gameObject.SetActive(false);

				LevelManager.Instance.Load(levelName);
				UserInput.Enabled = withActiveUserInput;
			});
		}

		/// <summary>
		/// Closes the game.
		/// </summary>
		/// <remarks>Connected to a UI button.</remarks>
		public void Quit()
		{
			Application.Quit();
		}

		#region [Behaviour Functions]

		private void Awake()
		{
			Debug.unityLogger.logEnabled = _enableLogging;
			Debug.unityLogger.filterLogType = _logType;

			if (_mainCamera != Camera.main)
			{
				var cam = Camera.main;
				cam.enabled = false;
				cam.gameObject.SetActive(false);
				_mainCamera.gameObject.SetActive(true);
				_mainCamera.enabled = true;
			}
			
			DialogueSystem.Instance.LoadFromResources("Text/dialogues");

			CursorState.Init();
			Application.targetFrameRate = 30;
			AchievementsManager.Instance.Enabled = _enableAchievements;

			if (_enableGamePlayAnalytics)
			{
				GameAnalytics.Enabled = true;
				GameAnalytics.CheckForUploads();
			}

			if (_instance == null)
			{
				_instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else
			{
				Destroy(gameObject);
				return;
			}

			if (_versionText != null)
			{
				_versionText.text = StaticData.Version.ToString();
			}
			
			if (GameState.DebugMode != GameDebugMode.None)
			{
				Map.Map.Instance.Hide(() =>
				{
					_inGameHud.gameObject.SetActive(true);
					_mapHud.gameObject.SetActive(false);
					this.StartCoroutine(ExecuteWithDelay(() =>
					{
						UserInput.Enabled = true;
						CursorState.State = CursorStateValue.InGameMode;
					},
					2f));
				});
			}
			else if (_startWithALevel)
			{
				StartCoroutine(LoadLevel(_levelName));
			}
			else
			{
				SwitchToStartScreen();
			}

		}

		private void Update()
		{
			UnityEngine.Cursor.visible = false;
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			if (hasFocus)
			{
				UserInput.ActivateProxy();
				Time.timeScale = 1;

				Debug.Log("Steam Overlay - inactive");
			}
			else
			{
				Time.timeScale = 0;
				UserInput.DeactivateProxy();

				Debug.Log("Steam Overlay - active");
			}
		}

		private void OnApplicationQuit()
		{
			UserManager.SaveData();
		}

		IEnumerator LoadLevel(string levelName)
		{
			yield return new WaitUntil(() => GameState.PuzzleCoreLoaded);
			SwitchToLevel(levelName);
		}

		/// <summary>
		/// Execute an action with or without delay.
		/// </summary>
		/// <param name="action">The action to invoke.</param>
		/// <param name="delay">Time in seconds to wait until the action is item over.</param>
		/// <returns>a coroutine object</returns>
		private IEnumerator ExecuteWithDelay(System.Action action, float delay = 0f)
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}

			action.Invoke();
		}

		#endregion
	}
}
