namespace Puzzle.Scripts.Logic
{
	/// <summary>
	/// Answer of the activation service to a key.
	/// </summary>
	public enum ValidationResponse
	{
		/// <summary>
		/// Members take implicit values from 0 in this order, so inserting one renumbers those
		/// after it.
		/// </summary>
		Active,
		CanNotReachWebServies,
		CanNotWriteToFile,
		InvalidKey,
		AlreadyInUse,
		DirectMessage,
		SomethingWentWrong
	}
}
