/*
 * Holds every language's key-to-text table from one JSON resource and serves lookups for the
 * selected language. The table is created lazily on first use, loaded, and given a language from
 * PlayerPrefs or from the Steam or system language. Setting Language normalizes the name, falls
 * back to the default when the name is absent, raises LanguageChanged and stores the choice in
 * PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Puzzle.Scripts.Data.Text
{
	public class StringTable
	{
		private static StringTable _stringTable;

		private Dictionary<string, Dictionary<string, string>> _data;
		private Dictionary<string, string> _languageBasedDataSet;
		private string _language;
		private static string _languagePrefsKey = "DofaS_Language";
		private static string _defaultLanguage = "English";

		public static event Action LanguageChanged = () => {  };

		private StringTable()
		{
		}

		public static string Language
		{
			get { return Instance._language; }
			// If neither the requested nor the default language exists, lookups return empty
			// strings and no event fires.
			set
			{
				var instance = Instance;
				
				if (instance._data == null)
				{
					Debug.LogWarning("Stringtable missing!");
					return;
				}

				value = ExtendOrConvertIfNecessary(value);

				if (!instance._data.ContainsKey(value))
				{
					if (!instance._data.ContainsKey(_defaultLanguage))
					{
						Debug.LogWarning("Using default Language (" + _defaultLanguage + ") missing!");
						instance._language = string.Empty;
						instance._languageBasedDataSet = null;
						return;
					}
					else
					{
						Debug.LogWarning(value + " Language not found! Using default Language (" + _defaultLanguage + ")");
						value = instance._language = _defaultLanguage;
                    }

				}

				instance._languageBasedDataSet = instance._data[instance._language = value];

				LanguageChanged();

				// Skips the PlayerPrefs write when the stored value already matches.
				if (PlayerPrefs.HasKey(_languagePrefsKey) && instance._language == PlayerPrefs.GetString(_languagePrefsKey)) {  return; }

				PlayerPrefs.SetString(_languagePrefsKey, instance._language);
				PlayerPrefs.Save();
            }
		}

		private static StringTable Instance
		{
			get
			{
				// The field is assigned before Load and the Language setter run, because the
				// setter reads Instance again and would otherwise create another table.
				if (_stringTable == null)
				{
					_stringTable = new StringTable();
					_stringTable.Load();
					Language = PlayerPrefs.HasKey(_languagePrefsKey)
						? PlayerPrefs.GetString(_languagePrefsKey)
						: GetSystemLanguage();
				}

				return _stringTable;
			}
		}

		/// <summary>
		/// Returns an empty string for a missing key or when no language is selected.
		/// </summary>
		public static string Get(string key)
		{
			var instance = Instance;
			return instance._languageBasedDataSet == null || !instance._languageBasedDataSet.ContainsKey(key) ?
				string.Empty : instance._languageBasedDataSet[key];
		}
		
		/// <summary>
		/// Expects a JSON object mapping each language name to an object of key-to-string pairs. A
		/// missing or empty resource leaves _data empty.
		/// </summary>
		private void Load()
		{
			_data = new Dictionary<string, Dictionary<string, string>>();

			var rawValue = Resources.Load<TextAsset>("Text/stringTable");
			if (rawValue == null || string.IsNullOrEmpty(rawValue.text)) { return; }

			var jsonData = MiniJSON.Json.Deserialize(rawValue.text);
			var data = (Dictionary<string, object>)jsonData;

			foreach (var ld in data)
			{
				Dictionary<string, string> languageBasedDataSet;
				var s = new Dictionary<string, string>();
				_data[ld.Key] = s;
				languageBasedDataSet = s;

				var rawLanguageBasedDataSet = (Dictionary<string, object>)ld.Value;
				foreach (var entry in rawLanguageBasedDataSet)
				{
					languageBasedDataSet[entry.Key] = (string)entry.Value;
                }
			}
		}

		/// <summary>
		/// Uses the Steam client language when Steam is initialized and the language is in the
		/// list. Otherwise it uses the name of Unity's SystemLanguage value, such as German.
		/// Exceptions from Steam are logged, and the method falls through to the system language.
		/// </summary>
		private static string GetSystemLanguage()
		{
			try
			{
				if (SteamManager.Initialized)
				{
					var steamLanguage = Steamworks.SteamUtils.GetSteamUILanguage();
					switch (steamLanguage)
					{
						case "schinese": return "ChineseSimplified";
						case "tchinese": return "ChineseTraditional";
						case "english": return "English";
						case "french": return "French";
						case "german": return "German";
						case "japanese": return "Japanese";
						case "portuguese": return "Portuguese";
						case "brazilian": return "Portuguese,Brazilian";
						case "russian": return "Russian";
						case "spanish": return "Spanish";
					}
				}
			}
			catch (Exception e) { Debug.LogError(e); }

			return Application.systemLanguage.ToString();
		}

		/// <summary>
		/// Plain "Portuguese" becomes "Portuguese,Brazilian"; any other value,
		/// "Portuguese,Brazilian" included, is returned unchanged.
		/// </summary>
		private static string ExtendOrConvertIfNecessary(string value)
		{
			var main = value;
			var sub = string.Empty;

			if(value.Contains(","))
			{
				var temp = value.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				main = temp[0];
				sub = temp[1];
			}

			return (main == "Portuguese" && string.IsNullOrEmpty(sub)) ? "Portuguese,Brazilian" : value;
		}
	}
}
