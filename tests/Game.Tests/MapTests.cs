/*
 * Tests of the map screen. The first two drive a separate game process with a command script and
 * search its text output. The others load the game in this process and check group unlocking, link
 * repair and the old level list directly. UserManager is static, so the in-process tests reset it
 * at the end to keep their progress out of later tests. The link-repair test points
 * Engine.DataPath and the working directory at a temporary folder and restores both in finally, so
 * later tests read the real data again.
 */
using System.IO;
using System.Linq;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Menues;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
            // SaveProfile records one soul for each finished level, so three finished levels give
            // the "Souls: 3" checked below.
            StartTests.SaveProfile(host, ".40", "00-0", "00-1", "00-2");

            // Pressing Escape for 0.2 and then releasing it leaves the started level and returns
            // to the map, where the lines after the level are printed.
            var output = host.Run("wait 20; click Play; wait 6; click Group 20; wait 2; click Group 1A0; wait 4; click Level 1A0-0; wait 8; key Escape; wait 0.2; keyup Escape; wait 6");

            // A locked group prints its soul requirement. For example, "1A1: 4" stays locked while
            // only 3 souls are held.
            foreach (var locked in new[] { "1A1: 4", "1B1: 5", "20: 6", "21: 10" })
                Assert.Contains("Required Souls " + locked, output);
            // An unlocked group prints no requirement at all. The trailing colon ties each match
            // to the whole group id.
            foreach (var unlocked in new[] { "01", "1A0", "1B0" })
                Assert.DoesNotContain("Required Souls " + unlocked + ":", output);
            Assert.Contains("Souls: 3", output);
            Assert.Contains("Moves: 1 / 1", output);
            Assert.Contains("Required Score 0: 3", output);
            // This searches only after the level's "Required Score" line, so the soul count must
            // be printed again once the map is back. Leaving with Escape adds no soul, so it is
            // still 3.
            Assert.Contains("Souls: 3", output.Substring(output.IndexOf("Required Score 0: 3")));
        }

        [Fact]
        public void EscapeOnTheMapLeadsBackToTheStartScreen()
        {
            var host = new HostProcess();
            StartTests.SaveProfile(host, "", "00-0", "00-1", "00-2");

            var output = host.Run("wait 20; click Play; wait 6; key Escape; wait 0.2; keyup Escape; wait 6");

            // This searches after the map's soul count, so the speech has to come from returning
            // to the start screen, not from the start screen shown before Play.
            Assert.Contains("Speech: What now?", output.Substring(output.IndexOf("Souls: 3")));
        }

        [Fact]
        public void AGroupUnlocksOnceItsRequiredGroupsAreFinishedAndItsSoulsReached()
        {
            GameWorld.Load();
            UserManager.Reset();
            var user = UserManager.ActiveUser;
            var groups = Map.Instance.GeneralOverview.Groups;
            // Groups are picked by their position in GeneralOverview.Groups, and the names are
            // used as they stand.
            var (first, undefined, undefinedNext) = (groups[0], groups[4], groups[5]);

            Assert.True(first.IsUnlocked());
            Assert.False(undefined.IsUnlocked());
            foreach (var level in first.Levels)
                user.SetProgressForLevel(level, 10, false, true, true);
            Assert.True(undefined.IsUnlocked());
            Assert.False(undefinedNext.IsUnlocked());

            user.SetProgressForLevel(undefined.Levels[0], 10, false, true, true);
            // Four souls are not enough for groups[5]: it stays locked until a level of groups[1]
            // is finished as well.
            Assert.Equal(4, user.OverallSouls);
            Assert.False(undefinedNext.IsUnlocked());

            user.SetProgressForLevel(groups[1].Levels[0], 10, false, true, true);
            Assert.True(undefinedNext.IsUnlocked());
            UserManager.Reset();
        }
    

        [Fact]
        public void LoadingTheMapWithUpdateRepairsItsLinksAndSavesIt()
        {
            // A unique temporary folder keeps the map.json written below away from the real
            // resources and from other runs.
            var folder = Path.Combine(Path.GetTempPath(), "map-" + System.Guid.NewGuid().ToString("N"));
            var resources = Path.Combine(folder, "Assets/Puzzle/Resources/LevelData");
            Directory.CreateDirectory(resources);
            var original = Map.Load();
            // This drops every link from group 20 and adds one to a group "gone" that does not
            // exist. Loading with repair then has a missing set of links and a dangling link to
            // fix.
            original.Links.RemoveAll(link => link.GroupIdA == "20");
            original.Links.Add(new Map.GroupLink { GroupIdA = "01", GroupIdB = "gone", LevelA = "01-0", LevelB = "x" });
            File.WriteAllText(Path.Combine(resources, "map.json"), JsonUtility.ToJson(original));
            // Both values are saved so that the finally block can put them back even if loading
            // throws.
            var (dataPath, directory) = (Engine.DataPath, Directory.GetCurrentDirectory());
            try
            {
                Engine.DataPath = Path.Combine(folder, "Assets");
                Directory.SetCurrentDirectory(folder);
                // Loading with true reads map.json under the redirected paths, repairs its links
                // and writes the file back. The checks below read that file.
                Map.Load(true);
            }
            finally
            {
                Engine.DataPath = dataPath;
                Directory.SetCurrentDirectory(directory);
            }

            var repaired = JsonUtility.FromJson<Map.Overview>(File.ReadAllText(Path.Combine(resources, "map.json")));
            Assert.DoesNotContain(repaired.Links, link => link.GroupIdB == "gone");
            Assert.Contains(repaired.Links, link => link.GroupIdA == "20" && link.GroupIdB == "1A0" && link.LevelA == "20-0" && link.LevelB == "1A0-0");
            Assert.Contains(repaired.Links, link => link.GroupIdA == "20" && link.GroupIdB == "1B0");
            // Equal counts with the unmodified map show that exactly the removed links came back
            // and the extra one was dropped.
            Assert.Equal(Map.Load().Links.Count, repaired.Links.Count);
        }

        [Fact]
        public void TheOldLevelListShowsEachLevelsResultAndStartsTheChosenOne()
        {
            GameWorld.Idle();
            UserManager.Reset();
            // Both levels get progress, but with a different last flag. Only the first button's
            // label gains "EXCELLENT".
            UserManager.ActiveUser.SetProgressForLevel("00-0", 3, false, true, true);
            UserManager.ActiveUser.SetProgressForLevel("00-1", 1, false, true, false);
            var selection = Engine.AllGameObjects.Select(go => go.GetComponent<LevelSelection>()).First(s => s != null);

            selection.Show();

            var buttons = selection.GetComponentsInChildren<Button>().Where(b => b.name == "Level Button(Clone)").ToArray();
            // The list holds 13 level buttons. The fourth is not interactable, because only 00-0
            // and 00-1 have progress.
            Assert.Equal(13, buttons.Length);
            Assert.Equal(new[] { "1 EXCELLENT", "2", "3", "4" }, buttons.Take(4).Select(b => b.GetComponentInChildren<Text>().text));
            Assert.Equal(new[] { true, true, true, false }, buttons.Take(4).Select(b => b.interactable));
            // The third button is level 00-2, so clicking it starts that level.
            Engine.SendPointerEvent(buttons[2].gameObject, EventTriggerType.PointerClick);
            Engine.Run(4);
            Assert.Equal("00-2", LevelManager.Instance.CurrentLevelId);
            selection.Hide();
            UserManager.Reset();
        }
    }
}
