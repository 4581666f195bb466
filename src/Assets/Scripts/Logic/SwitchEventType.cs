namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// Role of the event processor that handles a switch event.
	/// </summary>
	public enum SwitchEventType
	{
		/// <summary>
		/// Begin is 0, so it is the default value.
		/// </summary>
		Begin,
		End
	}
}
