namespace Puzzle.Scripts.Logic
{
	using Assets.Puzzle.Scripts.Utility.Data;
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;
	using UnityEngine;

	/// <summary>
	/// Serializable, together with the SerializeField attributes, lets JsonUtility write and read
	/// the two private fields. The MonoBehaviour property is not part of the stored data.
	/// </summary>
	[Serializable]
	public class UserInfo
	{
		#region [Singelton]

		/// <summary>
		/// The user info as singleton.
		/// </summary>
		private static UserInfo _userInfo;

		#endregion
		
		#region [Fields]

		/// <summary>
		/// The read-only storage of the system identifier value.
		/// </summary>
		[SerializeField]
		private string _storedSystemIdentifier;

		/// <summary>
		/// Read-only storage of the user key.
		/// </summary>
		[SerializeField]
		private string _storedKey;
		
		#endregion

		/// <summary>
		/// Creates an empty user info.
		/// </summary>
		private UserInfo()
		{
			_storedSystemIdentifier = null;
			_storedKey = null;
		}
		
		#region [Properties]

		/// <summary>
		/// Gets the user info as singleton.
		/// </summary>
		public static UserInfo Instance
		{
			get
			{
				// Reads from disk on first access only. Later changes to the file are not picked
				// up.
				return _userInfo ?? (_userInfo = Load());
			}
		}

		/// <summary>
		/// Gets if a system identifier is confirmed.
		/// </summary>
		public bool HasConfirmedIdentifier
		{
			get { return !string.IsNullOrEmpty(_storedSystemIdentifier); }
		}

		/// <summary>
		/// Gets if the current system identifier match the stored system identifier.
		/// </summary>
		/// <remarks>E.G. when the system is exchanged this value is false.</remarks>
		public bool IsIdentifierValid
		{
			// Case-insensitive. A null stored identifier never matches a non-null device
			// identifier.
			get { return string.Equals(SystemInfo.deviceUniqueIdentifier, _storedSystemIdentifier, StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// Gets if a key can be confirmed.
		/// </summary>
		public bool HasConfirmedKey
		{
			get { return !string.IsNullOrEmpty(_storedKey); }
		}

		/// <summary>
		/// Gets or sets the means to invoke a coroutine on the slobal control object.
		/// </summary>
		/// <remarks>Because this is a simple object, it can not invoke a coroutine itself.</remarks>
		public MonoBehaviour MonoBehaviour { get; set; }

		/// <summary>
		/// Stored user key
		/// </summary>
		public string StoredKey
		{
			get { return _storedKey; }
		}
		#endregion

		#region [Behaviour Functions]

		/// <summary>
		/// Sends an activation request to webserver. Responses via a callback action.
		/// </summary>
		/// <param name="version">The project version</param>
		/// <param name="key">The activation key</param>
		/// <param name="responseAction">The result form webserver.</param>
		public void Activate(string version, string key, Action<ValidationResponse, string> responseAction)
		{
			// Without network access the callback fires right away and no request is sent.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				responseAction.Invoke(ValidationResponse.CanNotReachWebServies, null);
				return;
			}

			// use already stored key?
			if (string.IsNullOrEmpty(key))
			{
				// Falls back to the stored key, which may itself be null.
				key = _storedKey;
			}

			var request = new WWW("http://activation.example/logging/game/activation.php?p=YOUR_PRODUCT_ID&v=" + version + "&k=" + key + "&i=" + SystemInfo.deviceUniqueIdentifier);
			// MonoBehaviour must be set before calling, because the request runs as a coroutine on
			// it.
			MonoBehaviour.StartCoroutine(WaitForLoggingRequest(request, responseAction));
		}

		/// <summary>
		/// Remove the stored system data.
		/// </summary>
		/// <remarks>Used when activation is fail.</remarks>
		public void FlushKey()
		{
			if (File.Exists(StaticData.SystemDataFilePath))
			{
				// Only the file is removed. The in-memory key and identifier of this instance stay
				// set.
				File.Delete(StaticData.SystemDataFilePath);
			}
		}

		/// <summary>
		/// Loads the user info on the disk.
		/// </summary>
		/// <returns>User info</returns>
		private static UserInfo Load()
		{
			try
			{
				if (File.Exists(StaticData.SystemDataFilePath))
				{
					var data = File.ReadAllBytes(StaticData.SystemDataFilePath);
					var json = Encoding.Default.GetString(Cryption.Decrypt(data));
					return FromJson(json);
				}
			}
			catch (Exception ex)
			{
				// Any read, decrypt or parse failure deletes the file, and an empty user info is
				// returned below.
				File.Delete(StaticData.SystemDataFilePath);
				Debug.LogException(ex);
			}

			return new UserInfo();
		}

		/// <summary>
		/// Sends an activaten request to the webserver.
		/// </summary>
		/// <param name="www">The request object.</param>
		/// <param name="responseAction">The action to invoke as callback.</param>
		/// <returns>Coroutine object.</returns>
		IEnumerator WaitForLoggingRequest(WWW www, Action<ValidationResponse, string> responseAction)
		{
			yield return www;

			// An empty or missing reply invokes no callback at all.
			if (www != null && !string.IsNullOrEmpty(www.text))
			{
				if (www.text.Contains("state=active"))
				{
					// Expects three ';'-separated parts. For example, "state=active;abc;123"
					// stores "abc" as the identifier and "123" as the key. Any other count invokes
					// no callback.
					var parts = www.text.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == 3)
					{
						// Set before serializing so the fields are included in the written file.
						this._storedSystemIdentifier = parts[1];
						this._storedKey = parts[2];
						try
						{
							var json = this.ToJson();
							var data = Cryption.Encrypt(Encoding.Default.GetBytes(json));
							File.WriteAllBytes(StaticData.SystemDataFilePath, data);
							responseAction.Invoke(ValidationResponse.Active, null);
						}
						catch (Exception ex)
						{
							// Cleared so this instance does not report a key that was never
							// persisted.
							this._storedSystemIdentifier = null;
							this._storedKey = null;
							responseAction.Invoke(ValidationResponse.CanNotWriteToFile, null);
							Debug.LogException(ex);
						}
					}
				}
				else if (www.text.Contains("state=invalid_key"))
				{
					responseAction.Invoke(ValidationResponse.InvalidKey, null);
				}
				else if (www.text.Contains("state=already_in_use"))
				{
					responseAction.Invoke(ValidationResponse.AlreadyInUse, null);
				}
				else
				{
					if (!string.IsNullOrEmpty(www.text))
					{
						// A reply such as "msg=Server busy" passes "Server busy" to the caller.
						// Any other count of '='-separated parts is reported as
						// SomethingWentWrong.
						var parts = www.text.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length == 2)
						{
							responseAction.Invoke(ValidationResponse.DirectMessage, parts[1]);
							// Stops here so SomethingWentWrong is not reported as well.
							yield break;
						}
					}

					responseAction.Invoke(ValidationResponse.SomethingWentWrong, null);
				}
			}
		}

		#endregion

		/// <summary>
		/// Create user info object by JSON.
		/// </summary>
		/// <param name="json">The JSON serviecd object value.</param>
		/// <returns>User info.</returns>
		private static UserInfo FromJson(string json)
		{
			return JsonUtility.FromJson<UserInfo>(json);
		}
		/// <summary>
		/// Serializes the user info to JSON.
		/// </summary>
		/// <returns>User info JSON string.</returns>
		private string ToJson()
		{
			return JsonUtility.ToJson(this);
		}
	}

}
