namespace Assets.Puzzle.Scripts.Utility
{
    /// <summary>
    /// A pooled object that can be given back to its pool.
    /// </summary>
    public interface IStorable
    {
        void Store();
    }
}
