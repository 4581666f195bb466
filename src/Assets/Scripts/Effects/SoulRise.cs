/*
 * Three steps with no caller in this class. StartSoulRise plays the rise sound. ShowSoul activates
 * the soul object and starts breathing and appearance sounds. Done deactivates this object.
 */
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
	public class SoulRise : MonoBehaviour
	{
		[ SerializeField ] private GameObject _soul;

		private void StartSoulRise()
		{
			SoundManager.Instance.Play(SoundManager.SoundEffectName.SoulAppear);
		}
		private void ShowSoul()
		{
			_soul.SetActive(true);
            
			SoundManager.Instance.StartSoulBreating();
			
			SoundManager.Instance.Play(SoundManager.SoundEffectName.SoulAppeared);
		}

		private void Done()
		{
			// Only this object is disabled. The soul object activated earlier remains active.
			gameObject.SetActive(false);
		}
	}
}
