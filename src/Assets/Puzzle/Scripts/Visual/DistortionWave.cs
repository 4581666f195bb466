/*
 * Plays a one-shot distortion effect wherever a puzzle tile joins the linear chain. Awake hides
 * the mesh and subscribes to LinearChain.IncludedToLinearChain. Each event restarts Play at the
 * tile's position. Play drives the shader's _Progress value from 0 to 1 and then hides the mesh
 * again.
 */
using Puzzle.Scripts.Logic;
using System.Collections;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class DistortionWave : MonoBehaviour
    {
        #region Variables
        #region Serialized

        /// <summary>
        /// The inspector range keeps the duration above zero, so Play's t / _duration never divides
        /// by zero.
        /// </summary>
        [SerializeField, Range(0.001f, 1f)]
        private float _duration = 0.3f;

        #endregion

        #region Variables

        private MeshRenderer _renderer;
        /// <summary>
        /// Reused for every frame's update so _Progress can be set on this renderer only.
        /// </summary>
        private MaterialPropertyBlock _propertyBlock;

        /// <summary>
        /// Cleared on quit so OnDestroy skips reaching LinearChain.Instance during shutdown, and
        /// unsubscribes only on ordinary destruction.
        /// </summary>
        private bool _cleanUp;

        private Coroutine _coroutine;

        #endregion
        #endregion
        #region MonoBehaviour

        private void Awake()
        {
            _propertyBlock = new MaterialPropertyBlock();
            _renderer = GetComponent<MeshRenderer>();
            _renderer.GetPropertyBlock(_propertyBlock);
            _renderer.enabled = false;

            LinearChain.Instance.IncludedToLinearChain += OnIncludedToLinearChain;
            _cleanUp = true;
        }

        private void OnApplicationQuit()
        {
            _cleanUp = false;
        }

        private void OnDestroy()
        {
            if (!_cleanUp)
            {
                return;
            }

            LinearChain.Instance.IncludedToLinearChain -= OnIncludedToLinearChain;
        }

        #endregion

        private void OnIncludedToLinearChain(PuzzleTile puzzleTile)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            // A new inclusion restarts the wave from progress 0 instead of letting two coroutines
            // write _Progress.
            _coroutine = StartCoroutine(Play());

            // Moves to the tile's x and z but keeps this object's own height.
            transform.position = new Vector3(puzzleTile.Transform.position.x, transform.position.y, puzzleTile.Transform.position.z);
        }

        private IEnumerator Play()
        {
            _renderer.enabled = true;

            float t = 0f;
            while (t < _duration)
            {
                t += Time.deltaTime;
                float f = t / _duration;
                if (f > 1f)
                {
                    f = 1f;
                }

                _propertyBlock.SetFloat("_Progress", f);
                _renderer.SetPropertyBlock(_propertyBlock);

                // For example, with the default 0.3 s, _Progress is about 0.5 after 0.15 s. The
                // clamp makes the last value exactly 1.
                yield return new WaitForEndOfFrame();
            }
            _renderer.enabled = false;

            _coroutine = null;
        }
    }
}
