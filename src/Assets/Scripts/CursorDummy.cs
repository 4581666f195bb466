/*
 * Drives a cursor animation through Animator triggers and keeps two flags that report whether the
 * progress and charge briefings have finished. Show and the two briefing starters clear these
 * flags, and ProgressBriefingIsDone and ChargeBriefingIsDone set them.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual
{
	public class CursorDummy : MonoBehaviour
	{
		[SerializeField] private Text _numberOfChangesText;

		private Animator _animator;
		
		public void Show(bool withSmallProgress = false)
		{
			IsProgressBriefingDone = false;
			IsChargeBriefingDone = false;
			// Both flags are cleared before the trigger fires, so a done state from an earlier
			// showing does not carry over.
			_animator.SetTrigger(withSmallProgress ? "ShowWithSmallProgress" : "Show");
		}

		public void SetColor(Logic.PuzzleTileColor color)
		{
			// Any color other than Red fires the Yellow trigger.
			_animator.SetTrigger(color == Logic.PuzzleTileColor.Red ? "Red" : "Yellow");
		}
		
		public void Hide()
		{
			_animator.SetTrigger("Hide");
		}
		
		public void Cancel()
		{
			// Unlike Hide, this also resets the change counter text to 0.
			_animator.SetTrigger("ForceHide");
			_numberOfChangesText.text = "0";
		}

		public bool IsProgressBriefingDone { get; private set; }
		
		public void ProgressBriefing()
		{
			IsProgressBriefingDone = false;
			_animator.SetTrigger("ProgressBriefing");
		}

		public void ProgressBriefingIsDone()
		{
			IsProgressBriefingDone = true;
		}
		
		public bool IsChargeBriefingDone { get; private set; }
		
		public void StartChargeBriefing()
		{
			IsChargeBriefingDone = false;
			_animator.SetTrigger("ChargeBriefing");			
		}

		public void ChargeBriefingIsDone()
		{
			IsChargeBriefingDone = true;
		}
		
		private void Awake()
		{
			_animator = GetComponent<Animator>();
			IsProgressBriefingDone = false;
			IsChargeBriefingDone = false;
		}
		
		private void ResetNumberOfChanges()
		{
			// Sets the counter text to "0"; the companion method below sets it to "1", so the text
			// shows only those two values.
			_numberOfChangesText.text = "0";
		}

		private void IncreaseNumberOfChanges()
		{
			_numberOfChangesText.text = "1";
		}
	}
}
