namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// All parameters needed to handle the event of changing the colors on a puzzle tile.
	/// </summary>
	public class PuzzleTileSwitchParameter
	{
		/// <summary>
		/// Creates a new set of parameters to manage the event of changing the colors on a puzzle tile.
		/// </summary>
		/// <param name="eventType">Role of the event processor.</param>
		/// <param name="fromColor">Color that the puzzle tile has currently.</param>
		/// <param name="toColor">Color that the puzzle tile will get after this event.</param>
		public PuzzleTileSwitchParameter(SwitchEventType eventType, PuzzleTileColor fromColor, PuzzleTileColor toColor)
		{
			EventType = eventType;

			FromColor = fromColor;
			ToColor = toColor;

			// PreviousColor starts equal to FromColor, so it holds the tile's original color even
			// if a handler later changes FromColor.
			PreviousColor = fromColor;

			// Starts as Continue, so processing goes on unless a handler sets one of the terminate
			// values.
			ReturnValue = SwitchEventReturnValue.Continue;
		}
		/// <summary>
		/// Role of the event processor that handles this switch event.
		/// </summary>
		public readonly SwitchEventType EventType;


		/// <summary>
		/// Color that the puzzle tile has currently.
		/// </summary>
		public PuzzleTileColor FromColor { get; set; }
		/// <summary>
		/// Color that the puzzle tile will get after this event.
		/// </summary>
		public PuzzleTileColor ToColor { get; set; }
		/// <summary>
		/// Color witch was set for this puzzle tile before this event. E.G. Is used to restore the previous color after painting. (walk trough)
		/// </summary>
		public PuzzleTileColor PreviousColor { get; set; }
		/// <summary>
		/// Inndicate if this event terminated.
		/// </summary>
		public SwitchEventReturnValue ReturnValue { get; set; }

		/// <summary>
		/// Gets if this event switch operation is terminated.
		/// </summary>
		public bool Terminate
		{
			// Either terminate value ends the switch. Continue, and any other value, lets it go
			// on.
			get { return ReturnValue == SwitchEventReturnValue.TerminateWithFalse || ReturnValue == SwitchEventReturnValue.TerminateWithTrue; }
		}
	}
}
