namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// How a switch of a puzzle tile goes on after an event processor handled it.
	/// </summary>
	public enum SwitchEventReturnValue
	{
		/// <summary>
		/// Implicit values 0 to 3 follow declaration order; reordering changes them.
		/// </summary>
		Continue,
		ContinueAndStartNewWave,
		TerminateWithFalse,
		TerminateWithTrue
	}
}
