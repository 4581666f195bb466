namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    /// <summary>
    /// Progress events of a level.
    /// </summary>
    public enum GameAnalyticsProgressType
    {
        Start,
        Abort,
        Complete,
        Fail,
        ChainReset,
        ResetLastMove,
        Paused,
        Continue
    }
}
