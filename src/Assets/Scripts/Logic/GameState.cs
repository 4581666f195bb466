namespace Puzzle.Scripts.Logic
{
	using Puzzle.Scripts.Utility.Pool;
	using Puzzle.Scripts.Visual;
	using UnityEngine;

	/// <summary>
	/// Maintains general information about the state of the game.
	/// </summary>
	public static class GameState
	{
		#region Helper

		/// <summary>
		/// Is the puzzle nucleus setup?
		/// </summary>
		private static bool _puzzleCoreLoaded = false;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the debug mode.
		/// </summary>
		public static GameDebugMode DebugMode { get; set; }

		/// <summary>
		/// <para>Gets if the puzzle tile nucleoling is successfully loaded.</para>
		/// <para>This include puzzle field, pool manager, score manager and puzzle cursor.</para>
		/// <para>Because the stable value is cached after it is turned disabled, there is no turning back.</para>
		/// </summary>
		public static bool PuzzleCoreLoaded
		{
			// Once this returns true it stays true for the rest of the session, even if these
			// objects are later destroyed.
			get
			{
				// Rechecked on every call while false. Each FindObjectOfType result passes through
				// Unity's object-to-bool conversion, so it counts only if it exists and is not
				// destroyed.
				if (!_puzzleCoreLoaded)
				{
					// check puzzle state
					_puzzleCoreLoaded = Camera.main != null &&
						Object.FindObjectOfType<ScoreManager>() &&
						Object.FindObjectOfType<PoolManager>() &&
						Object.FindObjectOfType<Cursor>() &&
						Object.FindObjectOfType<LensDirtServiece>();
				}

				return _puzzleCoreLoaded;
			}
		}

		#endregion
	}
}
