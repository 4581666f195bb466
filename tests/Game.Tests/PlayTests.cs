/*
 * Plays level 01-1 with scripted mouse input on a host whose profile is past level 01-0.
 * SavedProgress loads the profile the host wrote through UserManager, to check finished, best
 * result and souls. In the scripts, "point" moves the pointer to a position in the level. Button 0
 * draws and closes chains, and button 1 is the right button.
 */
using System.IO;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Logic;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A level played through the host with the mouse, as a player plays it.
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// This prefix waits for the menu, opens group 01 on the map and starts level 01-1.
        /// </summary>
        private const string ToLevel011 = "wait 20; click Play; wait 6; click Group 01; wait 4; click Level 01-1; wait 10";

        /// <summary>
        /// A left-button press held for 0.2 and then released.
        /// </summary>
        private const string Click = "down 0; wait 0.2; up 0";

        /// <summary>
        /// Each part is searched from the end of the previous match, so the parts must appear in
        /// the given order without overlapping. On failure it reports the search position together
        /// with the whole output.
        /// </summary>
        private static void AssertInOrder(string output, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                var found = output.IndexOf(part, at, System.StringComparison.Ordinal);
                Assert.True(found >= 0, "not found after position " + at + ": " + part + "\n" + output);
                at = found + part.Length;
            }
        }

        /// <summary>A host whose profile has group 00 and level 01-0 finished and the tutorial of 01-1 seen.</summary>
        private static HostProcess AfterTheFirstLevelOfGroup01()
        {
            var host = new HostProcess();
            StartTests.SaveProfile(host, ".32", "00-0", "00-1", "00-2", "01-0");
            return host;
        }

        /// <summary>The profile the host saved, loaded back through the game's own UserManager.</summary>
        private static ILevelProgress SavedProgress(HostProcess host, string level)
        {
            // The host's data folder name serves as the user id. The host's user.data is copied
            // next to the game's user file under that name, overwriting any earlier copy, so
            // UseUser loads it.
            var id = Path.GetFileName(host.DataPath);
            File.Copy(Path.Combine(host.DataPath, "user.data"), Path.Combine(Path.GetDirectoryName(StaticData.UserDataFilePath), id + ".data"), true);
            UserManager.UseUser(id);
            return UserManager.ActiveUser.GetProgressForLevel(level);
        }

        [Fact]
        public void ABestResultScoresSavesTwoSoulsAndLoadsTheNextLevel()
        {
            var host = AfterTheFirstLevelOfGroup01();

            // This clicks the first tile, draws through the tiles to the last one and clicks again
            // to close the chain in a single move.
            var output = host.Run(ToLevel011 + "; point -1.9 -0.9; wait 1; down 0; wait 0.2; up 0; wait 1; point -0.2 -0.9; wait 1.5; point 1.8 -0.9; wait 1.5; point 1.9 0.8; wait 1.5; down 0; wait 0.2; up 0; wait 15");

            Assert.Contains("Required Score 1: 18", output);
            // A raw sum of 9 with multiplier 2 makes 18, which meets "Required Score 1: 18". That
            // is the best result and gives 2 souls.
            Assert.Contains("Raw Score: 9 x 2 =", output);
            Assert.Contains("Score: 18", output);
            Assert.Contains("Speech: Perfect.", output);
            // The next level's requirement appears after "Perfect.", so the next level was loaded.
            Assert.Contains("Required Score 0: 2", output.Substring(output.IndexOf("Speech: Perfect.")));
            var progress = SavedProgress(host, "01-1");
            Assert.True(progress.BestResult);
            Assert.Equal(2, progress.Souls);
        }
    

        [Fact]
        public void RunningOutOfMovesFailsAndReloadsTheLevelTheMinimumScoreCompletesIt()
        {
            var host = AfterTheFirstLevelOfGroup01();

            // Each move here clicks a tile twice without drawing a chain. Two moves score only 4.
            var failed = host.Run(ToLevel011 + "; point -1.9 -0.9; wait 1; " + Click + "; wait 1; " + Click + "; wait 4; point -0.1 -0.9; wait 1; " + Click + "; wait 1; " + Click + "; wait 15");

            // Both moves are spent, 2 then 4, which is short of the requirement. The level reloads
            // with "Moves: 2 / 2" and "Score: 0".
            AssertInOrder(failed, "Moves: 1 / 2", "Score: 2", "Moves: 0 / 2", "Score: 4", "Speech: Not enough. Collect more souls.", "Moves: 2 / 2", "Score: 0");
            var progress = SavedProgress(host, "01-1");
            Assert.False(progress.Finished);
            Assert.Equal(0, progress.Souls);

            var completed = host.Run(ToLevel011 + "; point -1.9 -0.9; wait 1; " + Click + "; wait 1; point -0.2 -0.9; wait 1.5; point 1.8 -0.9; wait 1.5; " + Click
                + "; wait 4; point 1.9 0.9; wait 1; " + Click + "; wait 1; " + Click + "; wait 15");

            // The total reaches 9, which is enough to finish but short of 18. The level counts as
            // finished, not best, and gives 1 soul.
            AssertInOrder(completed, "Score: 6", "Score: 9", "Speech: Done.", "Required Score 0: 2");
            progress = SavedProgress(host, "01-1");
            Assert.True(progress.Finished);
            Assert.False(progress.BestResult);
            Assert.Equal(1, progress.Souls);
        }

        [Fact]
        public void TheRightButtonCancelsTheChainOrTakesBackTheLastMove()
        {
            var host = AfterTheFirstLevelOfGroup01();

            // First a drawn chain is cancelled with the right button before closing. Then a second
            // chain is closed, and the right button takes that move back.
            var output = host.Run(ToLevel011 + "; point -1.9 -0.9; wait 1; " + Click + "; wait 1; point -0.2 -0.9; wait 1.5; down 1; wait 0.2; up 1; wait 1"
                + "; point -1.9 -0.9; wait 1; " + Click + "; wait 1; point -0.2 -0.9; wait 1.5; " + Click + "; wait 4; down 1; wait 0.2; up 1; wait 2");

            // Cancelling sets the raw score to 0 but leaves the moves at 2/2. Taking back the
            // closed move restores 2/2 and a score of 0.
            AssertInOrder(output, "Raw Score: 4 x 1 =", "Moves: 2 / 2", "Raw Score: 0 x 1 =",
                "Moves: 1 / 2", "Raw Score: 4 x 1 =", "Raw Score: 4 + 0 x 1 =", "Moves: 2 / 2", "Score: 0");
        }

        [Fact]
        public void TheHintButtonShowsWhereToStart()
        {
            var host = AfterTheFirstLevelOfGroup01();

            var output = host.Run(ToLevel011 + "; wait 2; click Hint Button; wait 1");

            AssertInOrder(output, "Hint Button Text: Hint", "Start Hint Marker: Start here");
        }
    }
}
