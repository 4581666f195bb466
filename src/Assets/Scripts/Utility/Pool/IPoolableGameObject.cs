namespace Assets.Puzzle.Scripts.Utility
{
    /// <summary>
    /// A component of a pooled object that is told when it is taken from its pool and given back.
    /// </summary>
    public interface IPoolableGameObject
    {
        void Init(IStorable storable);

        void Deinit();
    }
}
