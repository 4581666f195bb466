/*
 * Checks two other ways the game can start. The in-process log handler must write warnings, errors
 * and low-memory notices to the log file. A level scene started on its own by the host must load
 * the puzzle and reload itself once finished.
 */
using System.IO;
using System.Linq;
using Assets.Puzzle.Scripts.Utility;
using Puzzle.Scripts.Logic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's other starts: the log file and a level scene started on its own.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void WarningsErrorsAndLowMemoryGoToTheLogFile()
        {
            // Reading Instance makes sure the handler exists before anything is logged.
            Assert.NotNull(LogHandler.Instance);
            Debug.unityLogger.logEnabled = true;
            // With every type let through by the logger, the missing plain message shows the
            // handler's own filtering.
            Debug.unityLogger.filterLogType = LogType.Log;

            Debug.Log("a plain message");
            Debug.LogWarning("a warning");
            Debug.LogError("an error");
            Engine.LowMemory();

            // FileShare.ReadWrite lets the file be read while the handler keeps it open.
            using (var reader = new StreamReader(new FileStream(StaticData.LogsFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var log = reader.ReadToEnd();
                Assert.Contains("a warning", log);
                Assert.Contains("an error", log);
                Assert.Contains("Low memory!", log);
                Assert.Contains(nameof(WarningsErrorsAndLowMemoryGoToTheLogFile), log);
                Assert.DoesNotContain("a plain message", log);
            }
        }

        [Fact]
        public void ALevelSceneStartedOnItsOwnLoadsThePuzzleCoreAndReloadsWhenFinished()
        {
            var host = new HostProcess();
            // The host starts scene 01-2 directly, and one chain is drawn and closed.
            var output = host.Run("wait 5; point -0.9 0.1; wait 1; down 0; wait 0.2; up 0; wait 1; point 0.8 0.1; wait 1.5; down 0; wait 0.2; up 0; wait 10", "01-2");

            var finished = output.IndexOf("Score: 2");
            Assert.True(finished > 0, output);
            // After "Score: 2" the level resets to "Score: 0" and "Moves: 1 / 1" instead of
            // leading to the map.
            Assert.Contains("Score: 0", output.Substring(finished));
            Assert.Contains("Moves: 1 / 1", output.Substring(finished));
            Assert.DoesNotContain("Map Button Text", output);
        }
    }
}
