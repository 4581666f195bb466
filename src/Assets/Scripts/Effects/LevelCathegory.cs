namespace Puzzle.Scripts.Effects
{
    /// <summary>
    /// Cathegory of a level group, shown by the background phase.
    /// </summary>
    public enum LevelCathegory
    {
        None,
        Basic,
        Universal,
        Undefined,
        Mixed
    }
}
