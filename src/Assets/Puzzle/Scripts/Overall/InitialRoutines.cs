/*
 * Loads the Game scene additively behind a progress label and unloads the Loader scene once the
 * load has finished. The log handler is created first.
 */
using Assets.Puzzle.Scripts.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Puzzle.Scripts.Overall
{
    public class InitialRoutines : MonoBehaviour
    {
        public Text Text;
        private AsyncOperation _gameLoadingAsyncOperation;

        private void Awake()
        {
            // Reading Instance is enough to create the log handler before the game loads.
            var logHandler = LogHandler.Instance;
        }

        private void Update()
        {
            if (_gameLoadingAsyncOperation == null)
            {
                // Started on the first Update. The additive mode keeps this scene and its label
                // visible while the game loads.
                _gameLoadingAsyncOperation = SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive);
            }

            // The progress is shown as a rounded percentage, for example 0.456 shows "loading
            // 46%".
            Text.text = "loading " + Mathf.Round(_gameLoadingAsyncOperation.progress * 100f) + "%";

            if (_gameLoadingAsyncOperation.isDone)
            {
                SceneManager.UnloadSceneAsync("Loader");
            }
        }
    }
}
