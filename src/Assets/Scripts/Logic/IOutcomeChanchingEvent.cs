namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// Marks an event that can still change the outcome of a level.
	/// </summary>
	public interface IOutcomeChanchingEvent
	{
	}
}
