using System;

namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    /// <summary>
    /// Records the gameplay of the analytics build; does nothing while not enabled.
    /// </summary>
    public static class GameAnalytics
    {
        public static bool Enabled { get; set; }

        public static void CheckForUploads()
        {
            if (!Enabled)
                return;
        }

        public static void RecordEvent(GameAnalyticsProgressType type, LevelRecodData data = null)
        {
            if (!Enabled)
                return;
        }

        public static void RecordEvent(GameAnalyticsActionType type, PuzzleTileRecodData data = null)
        {
            if (!Enabled)
                return;
        }

        public static void UploadUserRating(string levelId, float difficulty, float feel, float joy, DateTime time)
        {
            if (!Enabled)
                return;
        }
    }
}
