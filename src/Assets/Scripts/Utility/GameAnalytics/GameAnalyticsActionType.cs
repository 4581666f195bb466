namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    /// <summary>
    /// Actions of the player in a level.
    /// </summary>
    public enum GameAnalyticsActionType
    {
        HintShowed,
        LinearChainComplete,
        LinearChainIncreased,
        LinearChainDecreased
    }
}
