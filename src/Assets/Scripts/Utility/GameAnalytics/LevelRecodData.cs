using System;

namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    /// <summary>
    /// The state of a level recorded with a progress event.
    /// </summary>
    [Serializable]
    public class LevelRecodData
    {
        public string LevelId;
        public int Moves;
        public int Score;
        public int Value;

        public LevelRecodData(string levelId, int moves, int score, int value)
        {
            LevelId = levelId;
            Moves = moves;
            Score = score;
            Value = value;
        }
    }
}
