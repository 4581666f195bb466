/*
 * Follows the tutorials through host scripts. The tests check the order of description lines, that
 * a tutorial skipped with the right button is not replayed, that the tutorial button replays it,
 * and that the map tutorial waits for a group to be chosen.
 */
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tutorials, through the host.
    /// </summary>
    public class TutorialTests
    {
        private const string Click = "down 0; wait 0.2; up 0";

        [Fact]
        public void TheFirstLevelsTutorialIsFollowedByMouseToItsEnd()
        {
            // After the intro wait, the pointer moves onto the first tile, clicks, draws along to
            // the last tile and clicks to close.
            var output = new HostProcess().Run("wait 20; click Play; wait 30; point -1.9 0.1; wait 2; " + Click + "; wait 5; point -1 0.1; wait 0.5; point -0.2 0.1; wait 1; point 1 0.1; wait 0.5; point 1.8 0.1; wait 8; "
                + Click + "; wait 15");

            var tutorial = output.IndexOf("Description: Move onto the first tile.");
            Assert.True(tutorial > 0, output);
            var rest = output.Substring(tutorial);
            // Each step is searched for in the text left after the previous one, so the steps must
            // appear in this order.
            foreach (var step in new[] { "Description: Click it.", "Description: Draw to the last tile.", "Score: 3", "Description: Click to close the chain.", "Speech: Perfect.", "Description: Tutorial.1 line 1." })
            {
                Assert.Contains(step, rest);
                rest = rest.Substring(rest.IndexOf(step));
            }
        }

        [Fact]
        public void ASkippedTutorialIsNotPlayedAgainAndTheTutorialButtonRepeatsIt()
        {
            // A right-click during the tutorial skips it, and the level can still be played to
            // "Score: 3".
            var first = new HostProcess().Run("wait 20; click Play; wait 30; down 1; wait 0.2; up 1; wait 3; point -1.9 0.1; wait 1; " + Click
                + "; wait 1; point -0.1 0.1; wait 1.5; point 1.9 0.1; wait 1.5; " + Click + "; wait 8");
            Assert.Contains("Score: 3", first.Substring(first.IndexOf("Description: Move onto the first tile.")));

            var host = new HostProcess();
            StartTests.SaveProfile(host, ".0", "00-0");

            // After the first tutorial line a right-click skips it. The chain is then drawn and
            // scored.
            var skipped = host.Run("wait 20; click Play; wait 3; down 1; wait 0.2; up 1; wait 6; point -2.9 0.1; wait 1; " + Click
                + "; wait 1; point -1.1 0.1; wait 1.5; " + Click + "; wait 5");
            Assert.Contains("Description: Tutorial.1 line 1.", skipped);
            Assert.DoesNotContain("Description: Tutorial.1 line 2.", skipped);
            Assert.Contains("Score: 3", skipped.Substring(skipped.IndexOf("Description: Tutorial.1 line 1.")));

            var again = host.Run("wait 20; click Play; wait 20; click Tutorial Button; wait 4");
            var button = again.IndexOf("Tutorial Button Text: Tutorial");
            Assert.True(button > 0, again);
            // Before the button text is printed, no tutorial line appears, so the tutorial only
            // plays again from the button.
            Assert.DoesNotContain("Tutorial.1 line 1.", again.Substring(0, button));
            Assert.Contains("Description: Tutorial.1 line 1.", again.Substring(button));
        }

        [Fact]
        public void TheMapTutorialWaitsForTheChoiceOfAGroup()
        {
            var host = new HostProcess();
            // The false argument leaves next_tut_id unset, so the map tutorial has not been seen.
            StartTests.SaveProfile(host, ".0.10.20", false, "00-0", "00-1", "00-2");
            const string ToMap = "wait 20; click Play; wait 40";

            var waiting = host.Run(ToMap + "; wait 20");
            Assert.Contains("Description: This is the map. Pretty nice.", waiting);
            Assert.Contains("Description: You did it. like an expert", waiting);
            Assert.Contains("Description: Tutorial.8.1 line 7.", waiting);
            Assert.DoesNotContain("Description: Tutorial.8.1 line 8.", waiting);

            var chosen = new HostProcess();
            StartTests.SaveProfile(chosen, ".0.10.20", false, "00-0", "00-1", "00-2");
            // A second host with the same profile starts from the same state, and there choosing
            // group 01 moves the tutorial on.
            Assert.Contains("Description: Tutorial.8.1 line 9.", chosen.Run(ToMap + "; click Group 01; wait 20"));
        }
    }
}
