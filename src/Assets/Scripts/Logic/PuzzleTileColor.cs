namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// Color of a puzzle tile; the colored values index <see cref="PuzzleTileColors.Colors"/>.
	/// </summary>
	public enum PuzzleTileColor
	{
		/// <summary>
		/// Zero, so an unassigned PuzzleTileColor reads as Undefined.
		/// </summary>
		Undefined = 0,
		Red = 1,
		White = 2,
		Invisible = 3,
		Yellow = 4,
		Universal = 5,
		None = 6
	}
}
