using System.IO;
using System.Text;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Logic;
using Xunit;

namespace Game.Tests
{
    public class DataTests
    {
        [Fact]
        public void BetterScoreReplacesProgressAndRecountsSoulsWorseIsIgnored()
        {
            var user = User.New(new byte[3]);

            // A first result for a level is accepted; with the last flag false it earns one soul.
            Assert.True(user.SetProgressForLevel("L1", 5, true, true, false));
            Assert.Equal(1, user.GetProgressForLevel("L1").Souls);
            // A lower score (4 after 5) is refused and does not set BestResult, although the last
            // flag is true.
            Assert.False(user.SetProgressForLevel("L1", 4, true, true, true));
            Assert.False(user.GetProgressForLevel("L1").BestResult);

            // A higher score replaces the progress; souls are recounted to 2, and OverallSouls
            // follows the per-level count instead of adding.
            Assert.True(user.SetProgressForLevel("L1", 8, true, true, true));
            Assert.Equal(2, user.GetProgressForLevel("L1").Souls);
            Assert.Equal(2, user.OverallSouls);

            Assert.True(user.SetProgressForLevel("L2", 3, false, true, true));
            Assert.Equal(1, user.GetProgressForLevel("L2").Souls);
            // 3 = 2 from L1 + 1 from L2, whose first flag false still gives one soul.
            Assert.Equal(3, user.OverallSouls);
        }

        [Fact]
        public void FinishedAndBestResultStayOnceSetAFailGivesNoSouls()
        {
            var user = User.New(new byte[3]);

            // Accepted although the fourth flag is false: stored with no souls and not finished.
            Assert.True(user.SetProgressForLevel("L1", 2, true, false, false));
            Assert.Equal(0, user.GetProgressForLevel("L1").Souls);
            Assert.False(user.GetProgressForLevel("L1").Finished);

            user.SetProgressForLevel("L1", 6, true, true, true);
            // A later higher score with false flags does not clear Finished or BestResult.
            user.SetProgressForLevel("L1", 7, true, false, false);

            var progress = user.GetProgressForLevel("L1");
            Assert.True(progress.Finished);
            Assert.True(progress.BestResult);
            Assert.Null(user.GetProgressForLevel("unknown"));
        }

        [Fact]
        public void SavedProfileIsEncryptedAndLoadsBackWithItsProgress()
        {
            UserManager.UseUser("saved", "Saved");
            UserManager.ActiveUser.SetProgressForLevel("SavedLevel", 9, true, true, true);
            UserManager.SaveData();

            // Each profile is saved as "<id>.data" beside the user data file.
            var file = Path.Combine(Path.GetDirectoryName(StaticData.UserDataFilePath), "saved.data");
            var raw = File.ReadAllBytes(file);
            // Only checks that the level id is not readable as plain text in the saved bytes.
            Assert.DoesNotContain("SavedLevel", Encoding.Default.GetString(raw));

            // Reset clears the progress in memory; UseUser by id then reads it back from the file.
            UserManager.Reset();
            Assert.Null(UserManager.ActiveUser.GetProgressForLevel("SavedLevel"));

            UserManager.UseUser("saved");
            var loaded = UserManager.ActiveUser.GetProgressForLevel("SavedLevel");
            Assert.NotNull(loaded);
            Assert.True(loaded.BestResult);
            Assert.Equal(2, loaded.Souls);
        }

        [Fact]
        public void SwitchingUserKeepsEachOwnSaveFileAndNewerExternalDataIsMerged()
        {
            var saved = 0;
            var switched = 0;
            System.Action<byte[]> onSaved = data => saved++;
            System.Action onSwitched = () => switched++;
            UserManager.DataSaved += onSaved;
            UserManager.UserSwitched += onSwitched;

            UserManager.UseUser("anna", "Anna");
            // Reset so the test starts from empty progress whatever an earlier run saved for anna.
            UserManager.Reset();
            UserManager.ActiveUser.SetProgressForLevel("L1", 5, false, true, false);
            UserManager.SaveData();
            var annasData = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(StaticData.UserDataFilePath), "anna.data"));

            UserManager.UseUser("ben", "Ben");
            // Switching to a new user keeps the progress already in memory until Reset.
            Assert.NotNull(UserManager.ActiveUser.GetProgressForLevel("L1"));
            UserManager.Reset();
            // Reset keeps the id and name of the active user.
            Assert.Equal("ben", UserManager.ActiveUser.Id);
            Assert.Equal("Ben", UserManager.ActiveUser.Name);
            Assert.Null(UserManager.ActiveUser.GetProgressForLevel("L1"));

            UserManager.Merge(annasData);
            Assert.NotNull(UserManager.ActiveUser.GetProgressForLevel("L1"));
            UserManager.ActiveUser.SetProgressForLevel("L2", 1, false, true, false);
            // A second merge keeps L2, which anna's data lacks: merging adds, it does not replace.
            UserManager.Merge(annasData);
            Assert.NotNull(UserManager.ActiveUser.GetProgressForLevel("L2"));

            UserManager.UseUser("anna");
            // Ben's progress never reached anna's file.
            Assert.Null(UserManager.ActiveUser.GetProgressForLevel("L2"));
            // Only the explicit SaveData raised DataSaved; each of the three UseUser calls raised
            // UserSwitched.
            Assert.Equal(1, saved);
            Assert.Equal(3, switched);
            UserManager.DataSaved -= onSaved;
            UserManager.UserSwitched -= onSwitched;
        }

        [Fact]
        public void FractionKeepsItsDenominatorPositiveAndSplitsIntoIntegerAndRemainder()
        {
            var fraction = new Fraction(7, 3);
            Assert.Equal(2, fraction.Integer);
            // 7 / 3 = 2 remainder 1.
            Assert.Equal(1, fraction.Mod);
            Assert.Equal(7 / 3f, fraction.Float, 5);

            Assert.Equal(1, new Fraction(0).Denominator);
            // The sign leaves the denominator and the fraction is reduced, so (4, -2) ends with
            // denominator 1.
            Assert.Equal(1, new Fraction(4, -2).Denominator);
        }
    }
}
