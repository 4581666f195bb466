/*
 * Expanding pulse shown at a position. Execute places the object, enables its renderer and starts
 * a coroutine. Over 0.25 seconds the coroutine grows the scale and raises the shader _Falloff
 * value, then hides the renderer and invokes the callback. Awake caches the transform and renderer
 * and creates the property block, so Execute needs Awake to have run.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Visual
{
	public class Pulse : MonoBehaviour
	{
		private const float PulseDuration = 0.25f;
		private const float PulseRange = 5.5f;
		
		private Transform _transform;
		private MeshRenderer _pulseRenderer;
		private MaterialPropertyBlock _pulseProperties;
		private System.Action _done;

		public void Execute(Vector3 position, System.Action done)
		{
			_done = done;
			_transform.position = position;
			StartCoroutine(Execute());
		}
		
		IEnumerator Execute()
		{
			// This reset reaches the renderer only with the first SetPropertyBlock inside the
			// loop.
			_pulseProperties.SetFloat("_Falloff", 0);

			_pulseRenderer.enabled = true;

			float t = 0;

			while (t < PulseDuration)
			{
				yield return new WaitForEndOfFrame();
				
				t += Time.deltaTime;

				// Clamping makes the last frame land exactly on f = 1, the full size.
				if (t > PulseDuration)
					t = PulseDuration;

				var f = t / PulseDuration;

				// This is a sine ease-out. At f = 0.5, sin(π/4) ≈ 0.707 gives range ≈ 1 + 0.707 ×
				// 4.5 ≈ 4.18, so the scale is about 8.36.
				var range = Mathf.Lerp(1f, PulseRange, Mathf.Sin(f * (0.5f * Mathf.PI)));

				_pulseProperties.SetFloat("_Falloff", Mathf.Pow(Mathf.Sin(f * (0.5f * Mathf.PI)), 0.75f));
				
				_pulseRenderer.SetPropertyBlock(_pulseProperties);
				
				_transform.localScale = new Vector3(range, range, range) *2;
			}

			_pulseRenderer.enabled = false;
			
			_done();
		}
	
		private void Awake()
		{
			_transform = gameObject.transform;
			
			_pulseRenderer = GetComponent<MeshRenderer>();

			_pulseProperties = new MaterialPropertyBlock();
			
			_pulseRenderer.enabled = false;
		}
	}
}
