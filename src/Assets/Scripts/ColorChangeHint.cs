/*
 * Shows or hides a hint object tinted with a given color, and sets both the sprite color and the
 * particle start color.
 */
using UnityEngine;
using ParticleSystem = UnityEngine.ParticleSystem;

namespace Assets.Puzzle.Scripts.Visual
{
	public class ColorChangeHint : MonoBehaviour
	{
		private SpriteRenderer _spriteRenderer;
		
		public void Hide()
		{
			if (gameObject.activeInHierarchy == false)
			{
				return;
			}
			
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Returns false and changes nothing when the hint is already visible in the same color.
		/// Otherwise the object is switched off, recolored, and switched back on.
		/// </summary>
		public bool Show(Color color)
		{
			if (gameObject.activeInHierarchy && _spriteRenderer.color == color)
			{
				return false;
			}

			gameObject.SetActive(false);
			_spriteRenderer.color = color;
			
			var particlesEmitter = GetComponent<ParticleSystem>();
			var main = particlesEmitter.main;
			main.startColor = color;

			gameObject.SetActive(true);

			return true;
		}
		
		private void Awake()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
			// The renderer is forced on here, so visibility depends only on the GameObject's
			// active state.
			_spriteRenderer.enabled = true;
		}
	}
}
