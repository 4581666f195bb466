/*
 * Keeps one static, shared set of outcome-changing events named Active.
 */
namespace Puzzle.Scripts.Logic
{
	using System.Collections.Generic;

	public static class OutcomeChanchingEvents
	{
		/// <summary>
		/// Readonly fixes only the reference; callers can still add and remove entries, and
		/// duplicates are ignored.
		/// </summary>
		public static readonly HashSet<IOutcomeChanchingEvent> Active = new HashSet<IOutcomeChanchingEvent>();
	}
}
