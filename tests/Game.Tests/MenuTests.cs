/*
 * Drives the main menu and its options through HostProcess.Run scripts and checks the printed
 * lines. A second Run on the same host starts the game again on the data the first run saved,
 * which is how settings kept across a restart are tested.
 */
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The main menu's and the options' branches, through the host.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Every test here starts from this prefix, which waits for the main menu and opens
        /// Options.
        /// </summary>
        private const string ToOptions = "wait 20; click Options; wait 4";

        [Fact]
        public void MusicAndSoundEffectsSwitchedOffStayOffAfterARestart()
        {
            var host = new HostProcess();
            var output = host.Run(ToOptions + "; click Music off; wait 4; click Sound effects off; wait 4; click Back; wait 8");
            // Once a setting is switched off, its choice offers the opposite action, so the label
            // reads "on".
            Assert.Contains("Choice(Clone): Music on", output);
            Assert.Contains("Choice(Clone): Sound effects on", output);

            // A second run on the same host counts as a restart, so the settings must come from
            // what the first run saved.
            var restarted = host.Run(ToOptions);
            Assert.Contains("Choice(Clone): Music on", restarted);
            Assert.Contains("Choice(Clone): Sound effects on", restarted);
        }

        [Fact]
        public void CreditsFromTheMenuLeadBackToTheMenu()
        {
            var output = new HostProcess().Run(ToOptions + "; click More; wait 2; click Credits; wait 40");

            var credits = output.IndexOf("Credits: Thank you for playing");
            // IndexOf returns -1 when the line is missing. The output is passed as the message so
            // a failure shows what was printed.
            Assert.True(credits > 0, output);
            Assert.Contains("Choice(Clone): Play", output.Substring(credits));
        }

        [Fact]
        public void AChosenLanguageChangesTheTextsAndIsKeptForTheNextStart()
        {
            var host = new HostProcess();
            var output = host.Run(ToOptions + "; click More; wait 2; click Language; wait 2; click German; wait 4");
            Assert.Contains("Language Title: Sprache", output);
            Assert.Contains("Speech: Was willst du tun?", output);

            // A fresh run plays the intro, and it must already be in German.
            Assert.Contains("Speech: Ein Licht im Dunkeln. Du bist erwacht.", host.Run("wait 12"));
        }

        [Fact]
        public void ResetProgressPlaysTheIntroAgainWithAnEmptyProfile()
        {
            var host = new HostProcess();
            // With one finished level the returning player holds 1 soul. This is the welcome
            // checked first.
            StartTests.SaveProfile(host, ".0", "00-0");

            var output = host.Run("wait 20; click Options; wait 4; click More; wait 2; click Reset progress; wait 2; click Yes, reset; wait 10");

            Assert.Contains("Speech: Welcome back. You hold 1 souls.", output);
            // The intro must appear after the confirmation click, showing that the reset itself
            // replays it.
            Assert.Contains("Speech: A light in the dark. You woke up.", output.Substring(output.IndexOf("Yes, reset")));
            Assert.Contains("Speech: A light in the dark. You woke up.", host.Run("wait 12"));
        }

        [Fact]
        public void QuitByChoiceOrByEscapeEndsTheGame()
        {
            // After quitting, the later Options click must have no effect, so its speech never
            // appears.
            var byChoice = new HostProcess().Run("wait 20; click Quit; wait 10; click Options; wait 4");
            Assert.Contains("Speech: Farewell.", byChoice);
            Assert.DoesNotContain("Speech: Options.", byChoice);

            var byEscape = new HostProcess().Run("wait 20; key Escape; wait 0.2; keyup Escape; wait 10; click Options; wait 4");
            Assert.Contains("Speech: Leaving already?", byEscape);
            Assert.Contains("Speech: Farewell.", byEscape);
            Assert.DoesNotContain("Speech: Options.", byEscape);
        }
    }
}
