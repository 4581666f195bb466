namespace Puzzle.Scripts.Logic
{
    /// <summary>
    /// State of the cursor: hidden, in the menus or in the game.
    /// </summary>
    public enum CursorStateValue
    {
        Hidden,
        MenueMode,
        InGameMode
    }
}
