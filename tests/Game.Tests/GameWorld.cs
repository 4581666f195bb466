using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Data.Text;
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// The host's Game scene loaded in-process once (its menu dialogue canceled), for tests that need the puzzle core.
    /// </summary>
    internal static class GameWorld
    {
        /// <summary>
        /// Shared by every test in the process, so the scene is loaded once.
        /// </summary>
        private static bool _loaded;

        public static void Load()
        {
            if (_loaded)
                return;
            // Set before loading, so a load that throws is not tried again by later tests.
            _loaded = true;
            Host.Program.RegisterScenes();
            SceneManager.LoadScene("Game");
            Engine.Run(20);
            // The Game scene opens its menu dialogue; tests start without it.
            DialogueSystem.Instance.Cancel();
        }

        /// <summary>Leaves the level being played, if any, and stops every dialogue.</summary>
        public static void Idle()
        {
            Load();
            if (LevelManager.Instance.CurrentLevel != null)
            {
                LevelManager.Instance.AboardCurrentLevel();
                Engine.Run(3);
            }
            DialogueSystem.Instance.Cancel();
        }

        /// <summary>Loads a level as the game does and waits until it is ready to play.</summary>
        public static Level Level(string name)
        {
            Idle();
            GlobalControl.Instance.SwitchToLevel(name);
            Engine.Run(4);
            return LevelManager.Instance.CurrentLevel;
        }

        public static PuzzleTile Tile(int id) => PuzzleTilesContainer.Instance.FindById(id);
    }
}
