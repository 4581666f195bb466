namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// Debug mode of the game: a level scene started on its own plays in <see cref="Level"/> mode.
	/// </summary>
	public enum GameDebugMode
	{
		None,
		Level
	}
}
