namespace Puzzle.Scripts.Logic
{
	using System;
	using System.Globalization;
	using UnityEngine;

	/// <summary>
	/// Maintains general information about the project.
	/// </summary>
	public static class StaticData
	{
		#region [Fields]
		
		/// <summary>
		/// The project version.
		/// </summary>
		/// <remarks>Cached property as singleton.</remarks>
		private static Version _version;

		#endregion

		#region [Properties]

		/// <summary>
		/// Gets the project version.
		/// </summary>
		/// <remarks>Cached property as singleton.</remarks>
		public static Version Version
		{
			get
			{
				// While playing, the version resource is parsed once and cached. Outside play mode
				// it is re-read on every access, so nothing is cached there.
				if (Application.isPlaying)
				{
					// Throws if the "version" text asset is missing or its text is not a valid
					// version string, such as "1.2" or "1.2.3".
					return _version ?? (_version = new Version(Resources.Load<TextAsset>("version").text));
				}

				return new Version(Resources.Load<TextAsset>("version").text);
			}
		}

		/// <summary>
		/// Gets the path of the user data file.
		/// </summary>
		public static readonly string UserDataFilePath = Application.persistentDataPath + "/user.data";

		/// <summary>
		/// Gets the path of the system data file.
		/// </summary>
		public static readonly string SystemDataFilePath = Application.persistentDataPath + "/system.analytics";

		/// <summary>
		/// Gets the log file path.
		/// </summary>
		public static readonly string LogsFilePath =
			Application.persistentDataPath + "/" +
			DateTime.Now.ToString("dd_MM_yyyy__HH_mm", new CultureInfo("de-DE")) +
			".log";

		#endregion
	}
}
