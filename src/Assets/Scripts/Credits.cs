/*
 * Plays the credits as coroutines: a background fades in, each group of Text elements fades in,
 * holds and fades out in turn, then the background fades out and the done callback runs. The
 * game-over path uses 3 s fades, lowers the breathing sound along with the background fade, and
 * waits two seconds before calling visible. The menu path uses 0.5 s fades and lets a key press
 * cut sections short. Update tracks a key state that ConsumePrimaryButtonState reads, so one key
 * press acts on only one wait or fade.
 */
using System.Collections;
using JetBrains.Annotations;
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Puzzle.Scripts.Visual
{
    public class Credits : MonoBehaviour
    {
        private static Credits _credits;
        
        [SerializeField] private Image _background;
        [SerializeField] private Color _textColor;

        [SerializeField] private Text[] _gameByText;
        [SerializeField] private Text[] _translatorsText;
        [SerializeField] private Text[] _specialThanksText;
        [SerializeField] private Text[] _additionalThanksText;
        [SerializeField] private Text[] _playerThanksText;
        [SerializeField] private Text _versionText;

        /// <summary>
        /// The value is 0 when no key is held, 1 for a fresh press not yet consumed, and 2 once a
        /// held press has been consumed. Update returns it to 0 only when all keys are released.
        /// </summary>
        private int _primaryKeyState;

        [CanBeNull]
        public static Credits Instance
        {
            get
            {
                if (_credits != null)
                {
                    return _credits;
                }
                return _credits = FindObjectOfType<Credits>();
            }
        }
        
        /// <summary>
        /// The coroutine runs on this component, so deactivating or destroying the object stops the
        /// sequence before done is called.
        /// </summary>
        public void ShowAfterGameOver(System.Action visible, System.Action done)
        {
            StartCoroutine(ExecuteShowAfterGameOver(visible, done));
        }

        public void ShowFromMenue(System.Action done)
        {
            StartCoroutine(ExecuteShowFromMenue(done));
        }

        private IEnumerator ExecuteShowAfterGameOver(System.Action visible, System.Action done)
        {
            // The background keeps its serialized color, but alpha is forced to 0 so the fade
            // starts fully transparent.
            Color surfaceColor = _background.color;
            surfaceColor.a = 0.0f;
            _background.color = surfaceColor;
            _background.gameObject.SetActive(true);

            // Alpha follows sin(orgT * pi/2), which eases out from 0 to 1. For example, at the
            // halfway point (orgT 0.5) alpha is about 0.71.
            const float hPi = Mathf.PI / 2.0f;
            float duration = 3.0f;
            float t = 0.0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float orgT = t / duration;
                // Clamping makes the last frame land exactly on full alpha even when deltaTime
                // overshoots the duration.
                if (orgT > 1.0f)
                {
                    orgT = 1.0f;
                }
                surfaceColor.a = Mathf.Sin(orgT * hPi);
                _background.color = surfaceColor;
                
                // The breathing sound fades opposite to the background and reaches volume 0 when
                // the background is opaque.
                SoundManager.Instance.SetSoulBreatingVolume(1 - orgT);
                
                yield return new WaitForEndOfFrame();
            }
            
            SoundManager.Instance.StopSoulBreating();
            
            // visible runs only after the background has stayed fully opaque for two seconds,
            // before any text appears.
            yield return new WaitForSeconds(2.0f);
            
            visible();

            _versionText.gameObject.SetActive(true);
            
            // The hold times are in seconds. This path passes no cancel flag, so key presses are
            // ignored for the whole sequence.
            yield return ShowCreditsSection(_gameByText, 1.5f);
            yield return ShowCreditsSection(_translatorsText, 4.0f);
            yield return ShowCreditsSection(_specialThanksText, 7.0f);
            yield return ShowCreditsSection(_additionalThanksText, 1.0f);
            yield return ShowCreditsSection(_playerThanksText, 1.0f);
            
            _versionText.gameObject.SetActive(false);
            
            duration = 3.0f;
            t = 0.0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float orgT = t / duration;
                if (orgT > 1.0f)
                {
                    orgT = 1.0f;
                }
                // The fade-out mirrors the fade-in with 1 - sin, so at orgT 0.5 alpha is about
                // 0.29.
                surfaceColor.a = 1 - Mathf.Sin(orgT * hPi);
                _background.color = surfaceColor;
                yield return new WaitForEndOfFrame();
            }
            
            _background.gameObject.SetActive(false);
            
            done();
        }

        private IEnumerator ExecuteShowFromMenue(System.Action done)
        {
            Color surfaceColor = _background.color;
            surfaceColor.a = 0.0f;
            _background.color = surfaceColor;
            _background.gameObject.SetActive(true);
            
            const float hPi = Mathf.PI / 2.0f;
            float duration = 0.5f;
            float t = 0.0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float orgT = t / duration;
                if (orgT > 1.0f)
                {
                    orgT = 1.0f;
                }
                surfaceColor.a = Mathf.Sin(orgT * hPi);
                _background.color = surfaceColor;
                yield return new WaitForEndOfFrame();
            }
            
            _versionText.gameObject.SetActive(true);
            
            // Passing true lets a key press end each section's fades or hold early.
            yield return ShowCreditsSection(_gameByText, 1.5f, true);
            yield return ShowCreditsSection(_translatorsText, 3.5f, true);
            yield return ShowCreditsSection(_specialThanksText, 8, true);
            yield return ShowCreditsSection(_additionalThanksText, 1.0f, true);
            yield return ShowCreditsSection(_playerThanksText, 1.0f, true);
            
            _versionText.gameObject.SetActive(false);
            
            duration = 0.5f;
            t = 0.0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float orgT = t / duration;
                if (orgT > 1.0f)
                {
                    orgT = 1.0f;
                }
                surfaceColor.a = 1 - Mathf.Sin(orgT * hPi);
                _background.color = surfaceColor;
                yield return new WaitForEndOfFrame();
            }
            
            _background.gameObject.SetActive(false);
            
            done();
        }
        
        /// <summary>
        /// Sets every text to transparent _textColor and activates it, fades alpha in over 0.5 s,
        /// holds for duration seconds, fades out over 0.5 s, then deactivates the texts. With
        /// cancable set, a consumed key press ends the current fade loop after that frame or ends
        /// the hold at once. Each press is consumed only once, so skipping all three phases takes
        /// separate presses.
        /// </summary>
        private IEnumerator ShowCreditsSection(Text[] texts, float duration, bool cancable = false)
        {
            Color textColor = _textColor;
            textColor.a = 0.0f;
            for (int i = 0; i < texts.Length; ++i)
            {
                texts[i].color = textColor;
                texts[i].gameObject.SetActive(true);
            }
            
            float blendTime = 0.5f;
            float t = 0.0f;
            while (t < blendTime)
            {
                t += Time.deltaTime;
                float orgT = t / blendTime;
                if (orgT > 1.0f)
                {
                    orgT = 1.0f;
                }
                textColor.a = orgT;
                for (int i = 0; i < texts.Length; ++i)
                {
                    texts[i].color = textColor;
                }

                if (cancable && ConsumePrimaryButtonState())
                {
                    t = blendTime;
                }
                
                yield return new WaitForEndOfFrame();
            }

            // The hold uses Time.time, so it runs on scaled game time, just as the fades use
            // deltaTime.
            float timeStamp = Time.time + duration;
            yield return new WaitUntil(() =>
            {
                return timeStamp <= Time.time || (cancable && ConsumePrimaryButtonState());
            });
            
            blendTime = 0.5f;
            t = 0.0f;
            while (t < blendTime)
            {
                t += Time.deltaTime;
                float orgT = t / blendTime;
                if (orgT > 1.0f)
                {
                    orgT = 1.0f;
                }
                textColor.a = 1 - orgT;
                for (int i = 0; i < texts.Length; ++i)
                {
                    texts[i].color = textColor;
                }
                
                if (cancable && ConsumePrimaryButtonState())
                {
                    t = blendTime;
                }
                
                yield return new WaitForEndOfFrame();
            }

            for (int i = 0; i < texts.Length; ++i)
            {
                texts[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true once per press: state 1 becomes 2, and later calls return false until all
        /// keys are released and pressed again.
        /// </summary>
        private bool ConsumePrimaryButtonState()
        {
            if (_primaryKeyState == 1)
            {
                _primaryKeyState = 2;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// A second Credits destroys its GameObject and leaves the first one registered.
        /// </summary>
        private void Awake()
        {
            if (_credits == null)
            {
                _credits = this;
            }
            else if (_credits != this)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            // Input.anyKey also counts mouse buttons, so a click can skip credits.
            if (Input.anyKey)
            {
                if (_primaryKeyState == 0)
                {
                    _primaryKeyState = 1;
                }
            }
            else
            {
                _primaryKeyState = 0;
            }
        }
        
        private void OnDestroy()
        {
            // Clearing the static reference makes Instance search the scene again on its next
            // read.
            if (_credits == this)
            {
                _credits = null;
            }
        }
    }
}
