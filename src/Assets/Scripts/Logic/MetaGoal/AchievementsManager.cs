/*
 * Holds one shared instance, created on first access, whose Enabled flag records whether
 * achievements are given; the flag starts false.
 */
namespace Assets.Puzzle.Scripts.Logic.MetaGoal
{
    /// <summary>
    /// Keeps whether achievements are given.
    /// </summary>
    public class AchievementsManager
    {
        private static AchievementsManager _instance;

        public static AchievementsManager Instance
        {
            get { return _instance ?? (_instance = new AchievementsManager()); }
        }

        public bool Enabled { get; set; }
    }
}
