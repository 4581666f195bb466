/*
 * Fills the required UI Text with the StringTable entry for the serialized key on Awake. It
 * refreshes the text whenever StringTable.LanguageChanged fires and unsubscribes when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using Puzzle.Scripts.Data.Text;

namespace Assets.Puzzle.Scripts.Data.Text
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(UnityEngine.UI.Text))]
	public class LocalisedText : MonoBehaviour
	{
		[SerializeField] private string _key;
		private UnityEngine.UI.Text _text;

		void Awake()
		{
			_text = GetComponent<UnityEngine.UI.Text>();
			_text.text = StringTable.Get(_key);

			StringTable.LanguageChanged += OnLanguageChanged;
        }

		private void OnDestroy()
		{
			StringTable.LanguageChanged -= OnLanguageChanged;
		}

		private void OnLanguageChanged()
		{
			if(_text == null) { return; }

			_text.text = StringTable.Get(_key);
		}
	}
}
