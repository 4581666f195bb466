namespace Puzzle.Scripts.Logic
{
	using UnityEngine;

	/// <summary>
	/// Color information the are needed to colorize a puzzle tile.
	/// </summary>
	public static class PuzzleTileColors
	{
		/// <summary>
		/// Array with fix stored colors corresponding to a <see cref="PuzzleTileColor"/> value.
		/// </summary>
		public static readonly Color[] Colors = new Color[]
		{
			new Color(.5f, .5f, .5f),
			new Color(1f, .15f, .1f),
			new Color(0f, 1f, .3f),
			new Color(.1f, .35f, 1),
			Color.yellow,
			Color.magenta
		};

		/// <summary>
		/// Array with fix stored colors corresponding to a <see cref="PuzzleTileColor"/> value.
		/// </summary>
		public static readonly Color[] LighterColors = new Color[]
		{
			new Color(.7f, .7f, .7f),
			new Color(1f, .3f, .2f),
			new Color(.35f, 1f, .45f),
			new Color(.2f, .45f, 1),
			new Color(1, 1f, .5f),
			new Color(1, .35f, 1)
		};
	}
}
