/*
 * Drives levels as additively loaded scenes: loading, reloading after failure, advancing to the
 * next level or the map, and aborting. It is a plain class created lazily through Instance and
 * runs its coroutines on a hidden, persistent proxy GameObject. It learns about the loading and
 * current level, and about finishes and failures, from Level's static events. Each transition
 * raises an event carrying a stack of Func<bool> polls: listeners push them, and the coroutine
 * pops every poll that returns true, rechecking every 0.1 s until the stack is empty. The level
 * order comes from a comma-separated text resource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Scripts.Logic.Map;
using UnityEngine;
using UnityEngine.SceneManagement;
using Puzzle.Scripts.Utility;

namespace Puzzle.Scripts.Logic
{
    [DisallowMultipleComponent]
    public class LevelManager
    {
        /// <summary>
        /// Assigned on the first access to Instance.
        /// </summary>
        private static LevelManager _levelManager;


        public static event Action LastLevelCompleted = () => {};

        private readonly LevelCollection _levelCollection;

        /// <summary>
        /// Listeners push polls onto the stack; the transition waits until each one has returned
        /// true.
        /// </summary>
        public event Action<Stack<Func<bool> > /*callbackStack*/> Loaded = (Stack<Func<bool> > callbackStack) => {};
        public event Action<Stack<Func<bool> > /*callbackStack*/> Abboarding = (Stack<Func<bool> > callbackStack) => {};
        public event Action<Stack<Func<bool> > /*callbackStack*/> Reloading = (Stack<Func<bool> > callbackStack) => {};
        public event Action<bool /*bestResult*/, Stack<Func<bool> > /*callbackStack*/> LoadingNext = (bool bestResult, Stack<Func<bool> > callbackStack) => {};

        /// <summary>
        /// The bool is true when the unload also clears the current level id and level.
        /// </summary>
        public event Action<Stack<Func<bool> > /*callbackStack*/, bool /*last*/> Leaving = (Stack<Func<bool> > callbackStack, bool last) => {};
        public event Action ReadyToPlay = () => {};
        public event Action DoneWithPlaying = () => {};
        /// <summary>
        /// Each outer function returns null while not ready; otherwise it returns a function that
        /// yields the map group index.
        /// </summary>
        public event Action<Stack<Func<Func<int>> > /*resultStack*/> FinishedGroupSwitchingToMap = (Stack<Func<Func<int> > > callbackStack) => {};

        /// <summary>
        /// Hosts the coroutines, since LevelManager itself is not a MonoBehaviour.
        /// </summary>
        private readonly MonoBehaviour _monoBehaviour;

        /// <summary>
        /// Scene name of the level; UnloadCurrentLevel empties it only when it is told to delete
        /// the id.
        /// </summary>
        private string _currentLevelId;
        private Level _loadingLevel;
        private Level _currentLevel;

        /// <summary>
        /// Subscribes to Level's static events once for the life of this instance.
        /// </summary>
        private LevelManager()
        {
            _levelCollection = new LevelCollection();

            _monoBehaviour = (new GameObject("LevelManager")).AddComponent<MonoBehaviourProxy>();
            // Hidden and kept across loads, so coroutines survive the additive loading and
            // unloading of level scenes.
            _monoBehaviour.gameObject.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(_monoBehaviour.gameObject);

            Level.LevelLoading += OnLevelLoading;
            Level.LevelLoaded += OnLevelLoaded;
            Level.LevelFinishedWith += OnLevelFinishedWith;
            Level.LevelFailedWith += OnLevelFailedWith;
            Level.LevelDestroy += OnLevelDestroy;
        }

        public static LevelManager Instance
        {
            get { return _levelManager ?? (_levelManager = new LevelManager()); }
        }

        public Level LoadingLevel
        {
            get { return _loadingLevel; }
        }

        public Level CurrentLevel
        {
            get { return _currentLevel; }
        }

        public string CurrentLevelId
        {
            get { return _currentLevelId; }
        }


        /// <summary>
        /// Only acts when there is both an id and a live level; DoneWithPlaying is raised at once,
        /// before the abort coroutine finishes. If it returns false, onDone is never called.
        /// </summary>
        public bool AboardCurrentLevel(Action onDone = null)
        {
            if (!string.IsNullOrEmpty(_currentLevelId) && _currentLevel != null)
            {
                _currentLevel.Aborted();
                _monoBehaviour.StartCoroutine(AbboardCurrentLevel(onDone));
                DoneWithPlaying();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when a level scene was opened without the core. The level is deactivated, and the
        /// scene at build index 1 is loaded additively. The level is reactivated by
        /// WaitUntilPuzzleCoreIsReady once the core reports it has loaded.
        /// </summary>
        public void Debug(Level level)
        {
            UnityEngine.Debug.LogWarning("Debug Level: " + level.name);

            GameState.DebugMode = GameDebugMode.Level;
            if (!GameState.PuzzleCoreLoaded)
            {
                level.gameObject.SetActive(false);
                _currentLevelId = SceneManager.GetActiveScene().name;
                _currentLevel = level;
                _monoBehaviour.StartCoroutine(WaitUntilPuzzleCoreIsReady());
                SceneManager.LoadScene(1, LoadSceneMode.Additive);
            }
        }

        public void Load(string levelId)
        {
            // The id is stored before the load starts so later unloads and lookups use it.
            SceneManager.LoadScene(_currentLevelId = levelId, LoadSceneMode.Additive);
        }

        private void OnLevelLoading(Level level)
        {
            _loadingLevel = level;
        }

        private void OnLevelLoaded(Level level)
        {
            _loadingLevel = null;
            _currentLevel = level;

            // Raises ReadyToPlay once all Loaded polls are done.
            _monoBehaviour.StartCoroutine(WaitUntilLoadingCompleted());
        }

        private void OnLevelFinishedWith(PuzzleTile puzzleTile, bool bestResult)
        {
            UnityEngine.Debug.Log(_currentLevelId + " finished " + ScoreManager.Instance.Score + (bestResult ? " SUPERB!" : String.Empty));

            // In level debug mode a finished level is reloaded instead of advancing.
            if (GameState.DebugMode == GameDebugMode.Level)
            {
                _monoBehaviour.StartCoroutine(ReloadCurrentLevel());
                DoneWithPlaying();
            }
            else
            {
                _monoBehaviour.StartCoroutine(LoadNextLevel(bestResult));
                DoneWithPlaying();
            }
        }

        private void OnLevelFailedWith(PuzzleTile puzzleTile)
        {
            UnityEngine.Debug.Log(_currentLevelId + " failed");
            _monoBehaviour.StartCoroutine(ReloadCurrentLevel());
            DoneWithPlaying();
        }

        private void OnLevelDestroy(Level level)
        {
            // Only clears the reference when the destroyed level is the current one.
            if (_currentLevel == level)
                _currentLevel = null;
        }

        private IEnumerator WaitUntilPuzzleCoreIsReady()
        {
            yield return new WaitUntil(() => GameState.PuzzleCoreLoaded);
            _currentLevel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unloads with deleteCurentId false, so the id and level reference stay set; onDone runs
        /// 0.25 s after the unload.
        /// </summary>
        private IEnumerator AbboardCurrentLevel(Action onDone = null)
        {
            var callbackStack = new Stack<Func<bool> >();

            Abboarding(callbackStack);

            while (callbackStack.Count > 0)
            {
                // Pops consecutive ready polls from the top; a poll that is not ready blocks those
                // beneath it until a later 0.1 s retry. Example: the top is ready and the second
                // is not, so only the top is popped this round.
                while (callbackStack.Count > 0 && callbackStack.Peek().Invoke())
                    callbackStack.Pop();
                yield return new WaitForSeconds(0.1f);
            }

            yield return UnloadCurrentLevel(false);
            yield return new WaitForSeconds(0.25f);
            if (onDone != null)
                onDone();
        }

        /// <summary>
        /// After a 0.5 s delay it checks the level list. On the last level it unloads, shows the
        /// finale and raises LastLevelCompleted. If the next level is in the same unlocked group,
        /// it loads that level. Otherwise it switches to the map at the group index the listeners
        /// provide.
        /// </summary>
        private IEnumerator LoadNextLevel(bool bestResult)
        {
            yield return new WaitForSeconds(0.5f);

            yield return new WaitForEndOfFrame();

            if (string.IsNullOrEmpty(_currentLevelId))
            {
                UnityEngine.Debug.LogWarning("next level (" + _currentLevelId + ") is not availible!");
                yield break;
            }

            int idx = _levelCollection.Levels.IndexOf(_currentLevelId);
            if (idx < 0)
            {
                UnityEngine.Debug.LogWarning("current (" + _currentLevelId + ") level is not listed!");
                yield break;
            }

            // Example: with 5 levels, index 4 is the last one.
            if (idx + 1 >= _levelCollection.Levels.Count)
            {
                yield return UnloadCurrentLevel();
                Navigation.Instance.ShowFinaleSequence();

                LastLevelCompleted();
                UnityEngine.Debug.LogWarning("no more levels availible");
                yield break;
            }

            var callbackStack = new Stack<Func<bool> >();

            var groups = Map.Map.Instance.GeneralOverview.Groups;

            string levelId = _levelCollection.Levels[idx];
            string nextLevelId = _levelCollection.Levels[idx + 1];

            Map.Map.LevelGroup levelGroupA = groups.Find(group => group.Levels.Contains(levelId));
            Map.Map.LevelGroup levelGroupB = groups.Find(group => group.Levels.Contains(nextLevelId));

            // only unlocked levels wich are inside same group
            if (levelGroupA != null && levelGroupB != null && levelGroupB.IsUnlocked() && levelGroupA.Id == levelGroupB.Id)
            {
                LoadingNext(bestResult, callbackStack);

                while (callbackStack.Count > 0)
                {
                    while (callbackStack.Count > 0 && callbackStack.Peek().Invoke())
                        callbackStack.Pop();
                    yield return new WaitForSeconds(0.1f);
                }

                yield return UnloadCurrentLevel();

                SceneManager.LoadScene(_currentLevelId = nextLevelId, LoadSceneMode.Additive);
            }
            else
            {
                yield return UnloadCurrentLevel();
                // Stays -1 if no listener supplies an index.
                int groupIdx = -1;
                var results = new Stack<Func<Func<int>>>();
                FinishedGroupSwitchingToMap(results);

                while (results.Count > 0)
                {
                    // The outer function is called once for the null test and again after popping;
                    // the last popped value, the lowest on the stack, is the one passed to the
                    // map.
                    while (results.Count > 0 && results.Peek().Invoke() != null)
                        groupIdx = results.Pop().Invoke()();
                    yield return new WaitForSeconds(0.1f);
                }

                GlobalControl.Instance.SwitchToMap(groupIdx);
            }
        }

        /// <summary>
        /// Unloads without clearing the id, so the same scene is loaded again.
        /// </summary>
        private IEnumerator ReloadCurrentLevel()
        {
            yield return new WaitForSeconds(0.5f);

            yield return new WaitForEndOfFrame();

            var callbackStack = new Stack<Func<bool> >();

            Reloading(callbackStack);

            while (callbackStack.Count > 0)
            {
                while (callbackStack.Count > 0 && callbackStack.Peek().Invoke())
                    callbackStack.Pop();
                yield return new WaitForSeconds(0.1f);
            }

            yield return UnloadCurrentLevel(false);

            SceneManager.LoadScene(_currentLevelId, LoadSceneMode.Additive);
        }

        private IEnumerator WaitUntilLoadingCompleted()
        {
            var callbackStack = new Stack<Func<bool> >();

            Loaded(callbackStack);

            while (callbackStack.Count > 0)
            {
                while (callbackStack.Count > 0 && callbackStack.Peek().Invoke())
                    callbackStack.Pop();
                yield return new WaitForSeconds(0.1f);
            }

            ReadyToPlay();
        }

        /// <summary>
        /// The flag is passed to Leaving as its last argument. The tile container is cleared before
        /// the scene unloads, and the id and level reference are cleared only after the unload has
        /// finished.
        /// </summary>
        private IEnumerator UnloadCurrentLevel(bool deleteCurentId = true)
        {
            UnityEngine.Debug.ClearDeveloperConsole();

            var callbackStack = new Stack<Func<bool> >();

            Leaving(callbackStack, deleteCurentId);

            while (callbackStack.Count > 0)
            {
                while (callbackStack.Count > 0 && callbackStack.Peek().Invoke())
                    callbackStack.Pop();
                yield return new WaitForSeconds(0.1f);
            }

            Assets.Puzzle.Scripts.Logic.PuzzleTilesContainer.Instance.Clear();

            yield return SceneManager.UnloadSceneAsync(_currentLevelId);

            if (deleteCurentId)
            {
                _currentLevelId = string.Empty;
                _currentLevel = null;
            }

        }

        /// <summary>
        /// Reads the level order from the Resources text asset LevelData/levels, split on commas
        /// with empty entries dropped and entries not trimmed. A missing asset leaves an empty
        /// list, so LoadNextLevel finds no index and stops.
        /// </summary>
        public class LevelCollection
        {
            public readonly List<string> Levels;

            public LevelCollection()
            {
                var levelFileBuffer = Resources.Load<TextAsset>("LevelData/levels");

                if (levelFileBuffer != null)
                {
                    Levels = levelFileBuffer.text.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    return;
                }

                UnityEngine.Debug.LogError("Levels descrition file not found!");

                Levels = new List<string>();
            }
        }

        private class MonoBehaviourProxy : MonoBehaviour
        {
        }
    }
}
