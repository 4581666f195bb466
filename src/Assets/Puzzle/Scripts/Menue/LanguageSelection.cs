/*
 * Shows a modal language picker and reports back through a callback once the player has chosen.
 * Show starts a coroutine that fades the background in over half a second, reveals the choices and
 * waits. Select or Cancel sets a shared flag that ends the wait; the coroutine then hides the
 * choices, fades the background out and invokes the callback. Only one instance is kept: the
 * static field is set by Awake or by a scene search in Instance, and it is cleared in OnDestroy.
 */
using System.Collections;
using Puzzle.Scripts.Data.Text;
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Puzzle.Scripts.Menue
{
    public class LanguageSelection : MonoBehaviour
    {
        /// <summary>
        /// The shared instance; it is set by Awake or lazily by Instance, and cleared only when
        /// this object is the one destroyed.
        /// </summary>
        private static LanguageSelection _languageSelection;

        [SerializeField]
        private Image _background;
        [SerializeField]
        private GameObject _content;
        [SerializeField]
        private GameObject _cancelButton;

        private bool _playerHasChoosen;

        public static LanguageSelection Instance
        {
            get
            {
                // If nothing is cached, the scene is searched, and the result is cached; while no
                // instance exists, each call searches again.
                if (_languageSelection != null)
                    return _languageSelection;
                return _languageSelection = FindObjectOfType<LanguageSelection>();
            }
        }

        public void HasFocus(GameObject source)
        {
            SoundManager.Instance.Play(SoundManager.SoundEffectName.SelectMenueIcon);
        }

        /// <summary>
        /// Stores the language globally and releases the wait in ExecuteShow; the same flag is used
        /// by Cancel, so a choice and a cancel end the dialog the same way.
        /// </summary>
        public void Select(string language)
        {
            StringTable.Language = language;
            _playerHasChoosen = true;
            SoundManager.Instance.Play(SoundManager.SoundEffectName.TakeOption);
        }

        public void Cancel()
        {
            _playerHasChoosen = true;
            SoundManager.Instance.Play(SoundManager.SoundEffectName.TakeOption);
        }

        public void Show(System.Action done)
        {
            StartCoroutine(ExecuteShow(done));
        }

        private IEnumerator ExecuteShow(System.Action done)
        {
            // Reset first, so that a choice left over from an earlier showing does not skip the
            // wait.
            _playerHasChoosen = false;

            // The background keeps its RGB and starts fully transparent before it is activated, so
            // it never flashes at its old alpha.
            Color surfaceColor = _background.color;
            surfaceColor.a = 0;
            _background.color = surfaceColor;
            _background.gameObject.SetActive(true);

            const float hPi = Mathf.PI / 2;

            const float duration = 0.5f;

            float t = 0;
            while (t < duration)
            {
                t += Time.deltaTime;

                // Eased with a quarter sine wave: at t = 0.25 s, f = 0.5 and alpha = sin(pi/4),
                // about 0.707, so the fade is fast at first and slows near full opacity.
                float f = t / duration;

                // The last frame's deltaTime can push t past the duration; the clamp keeps the
                // final alpha at exactly 1 here and exactly 0 in the fade-out.
                if (f > 1)
                    f = 1;

                surfaceColor.a = Mathf.Sin(f * hPi);
                _background.color = surfaceColor;

                yield return new WaitForEndOfFrame();
            }

            _content.SetActive(true);
            _cancelButton.SetActive(true);

            // Resumes only after Select or Cancel has set the flag.
            yield return new WaitUntil(() => _playerHasChoosen);

            _cancelButton.SetActive(false);
            _content.SetActive(false);

            t = 0;
            while (t < duration)
            {
                t += Time.deltaTime;

                float f = t / duration;

                if (f > 1)
                    f = 1;

                // Mirrors the fade-in: alpha falls from 1 to 0 along the same curve.
                surfaceColor.a = 1 - Mathf.Sin(f * hPi);
                _background.color = surfaceColor;

                yield return new WaitForEndOfFrame();
            }

            _background.gameObject.SetActive(false);

            // Runs only after the fade-out has finished and the background is hidden.
            done();
        }

        private void Awake()
        {
            // The first instance to wake is kept; any later one destroys its whole GameObject.
            if (_languageSelection == null)
            {
                _languageSelection = this;
            }
            else if (_languageSelection != this)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (_languageSelection == this)
                _languageSelection = null;
        }
    }
}
