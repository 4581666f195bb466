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
        private const string ToLevel011 = "wait 20; click Play; wait 6; click Group 01; wait 4; click Level 01-1; wait 10";

        /// <summary>The profile the host saved, loaded back through the game's own UserManager.</summary>
        private static ILevelProgress SavedProgress(HostProcess host, string level)
        {
            var id = Path.GetFileName(host.DataPath);
            File.Copy(Path.Combine(host.DataPath, "user.data"), Path.Combine(Path.GetDirectoryName(StaticData.UserDataFilePath), id + ".data"), true);
            UserManager.UseUser(id);
            return UserManager.ActiveUser.GetProgressForLevel(level);
        }

        [Fact]
        public void ABestResultScoresSavesTwoSoulsAndLoadsTheNextLevel()
        {
            var host = new HostProcess();
            StartTests.SaveProfile(host, ".32", "00-0", "00-1", "00-2", "01-0");

            var output = host.Run(ToLevel011 + "; point -1.9 -0.9; wait 1; down 0; wait 0.2; up 0; wait 1; point -0.2 -0.9; wait 1.5; point 1.8 -0.9; wait 1.5; point 1.9 0.8; wait 1.5; down 0; wait 0.2; up 0; wait 15");

            Assert.Contains("Required Score 1: 18", output);
            Assert.Contains("Raw Score: 9 x 2 =", output);
            Assert.Contains("Score: 18", output);
            Assert.Contains("Speech: Perfect.", output);
            Assert.Contains("Required Score 0: 2", output.Substring(output.IndexOf("Speech: Perfect.")));
            var progress = SavedProgress(host, "01-1");
            Assert.True(progress.BestResult);
            Assert.Equal(2, progress.Souls);
        }
    }
}
