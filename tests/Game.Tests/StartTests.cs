/*
 * Checks how the game starts for a new and for a returning player. SaveProfile, used by other test
 * classes, writes a host's profile before Run.
 */
using System.IO;
using System.Text;
using Assets.Puzzle.Scripts.Utility.Data;
using Puzzle.Scripts.Data;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        /// <summary>Saves a profile as the game does, into the host's data folder: one soul a level, the map tutorial seen.</summary>
        internal static void SaveProfile(HostProcess host, string playedTutorials, params string[] finishedLevels) =>
            SaveProfile(host, playedTutorials, true, finishedLevels);

        /// <summary>
        /// Each finished level gets progress with a score of 100. When mapTutorialSeen is set,
        /// next_tut_id is set to 9. The played-tutorials string is stored as given. The user is
        /// serialized to JSON, encrypted and written as the host's user.data.
        /// </summary>
        internal static void SaveProfile(HostProcess host, string playedTutorials, bool mapTutorialSeen, params string[] finishedLevels)
        {
            var user = User.New(new byte[3]);
            foreach (var level in finishedLevels)
                user.SetProgressForLevel(level, 100, false, true, true);
            if (mapTutorialSeen)
                user.SetFloat("next_tut_id", 9);
            user.SetString("played_tuts", playedTutorials);
            File.WriteAllBytes(Path.Combine(host.DataPath, "user.data"), Cryption.Encrypt(Encoding.Default.GetBytes(user.ToJson())));
        }

        [Fact]
        public void FirstStartPlaysTheIntroDialogue()
        {
            // A fresh host has no profile, so the intro plays.
            var output = new HostProcess().Run("wait 12");

            Assert.Contains("Speech: A light in the dark. You woke up.", output);
        }

        [Fact]
        public void AReturningPlayerIsWelcomedAndGetsTheMainMenu()
        {
            var host = new HostProcess();
            // One finished level gives the "1 souls" checked in the welcome.
            SaveProfile(host, "", "00-0");

            var output = host.Run("wait 20");

            Assert.DoesNotContain("You woke up", output);
            Assert.Contains("Speech: Welcome back. You hold 1 souls.", output);
            Assert.Contains("Choice(Clone): Play", output);
            Assert.Contains("Choice(Clone): Options", output);
            Assert.Contains("Choice(Clone): Quit", output);
        }
    }
}
