using Puzzle.Scripts.Data;
using Puzzle.Scripts.Logic.Map;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The map: level groups locked and unlocked, level spots, back to the start screen.
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void AfterTheFirstGroupTheMapShowsWhichGroupsAreLockedAndStartsALevelFromItsSpot()
        {
            var host = new HostProcess();
            StartTests.SaveProfile(host, ".40", "00-0", "00-1", "00-2");

            var output = host.Run("wait 20; click Play; wait 6; click Group 20; wait 2; click Group 1A0; wait 4; click Level 1A0-0; wait 8");

            foreach (var locked in new[] { "1A1: 4", "1B1: 5", "20: 6", "21: 10" })
                Assert.Contains("Required Souls " + locked, output);
            foreach (var unlocked in new[] { "01", "1A0", "1B0" })
                Assert.DoesNotContain("Required Souls " + unlocked + ":", output);
            Assert.Contains("Souls: 3", output);
            Assert.Contains("Moves: 1 / 1", output);
            Assert.Contains("Required Score 0: 3", output);
        }

        [Fact]
        public void EscapeOnTheMapLeadsBackToTheStartScreen()
        {
            var host = new HostProcess();
            StartTests.SaveProfile(host, "", "00-0", "00-1", "00-2");

            var output = host.Run("wait 20; click Play; wait 6; key Escape; wait 0.2; keyup Escape; wait 6");

            Assert.Contains("Speech: What now?", output.Substring(output.IndexOf("Souls: 3")));
        }

        [Fact]
        public void AGroupUnlocksOnceItsRequiredGroupsAreFinishedAndItsSoulsReached()
        {
            GameWorld.Load();
            UserManager.Reset();
            var user = UserManager.ActiveUser;
            var groups = Map.Instance.GeneralOverview.Groups;
            var (first, undefined, undefinedNext) = (groups[0], groups[4], groups[5]);

            Assert.True(first.IsUnlocked());
            Assert.False(undefined.IsUnlocked());
            foreach (var level in first.Levels)
                user.SetProgressForLevel(level, 10, false, true, true);
            Assert.True(undefined.IsUnlocked());
            Assert.False(undefinedNext.IsUnlocked());

            user.SetProgressForLevel(undefined.Levels[0], 10, false, true, true);
            Assert.Equal(4, user.OverallSouls);
            Assert.False(undefinedNext.IsUnlocked());

            user.SetProgressForLevel(groups[1].Levels[0], 10, false, true, true);
            Assert.True(undefinedNext.IsUnlocked());
            UserManager.Reset();
        }
    }
}
