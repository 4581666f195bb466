namespace Puzzle.Scripts.Data
{
    /// <summary>
    /// The progress of a user on a level.
    /// </summary>
    public interface ILevelProgress
    {
        bool Finished { get; }

        bool BestResult { get; }

        int Souls { get; }
    }
}
