/*
 * Shows the running score as an equation ("fix + preview x multiplier = total"), a progress bar
 * scaled against the highest target, and one or two target labels. The public setters only store
 * values in the pending arrays _setup (min, max) and _progress (multiplier, preview, fix), then
 * reset _updateCounter. FixedUpdate uses that counter to run UpdateTargetValues and then
 * UpdateProgressValues on the next few fixed steps. UpdateProgressValues compares the new total
 * with the last applied one to tell when a target is crossed in either direction, and swaps the
 * target label for a soul effect or back. Static Level events drive an alpha fade: in after a
 * level loads, out when it is finished or failed.
 */
using System.Collections;
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual
{
    public class MathProgressDisplay : MonoBehaviour, IProgressDsplay
    {
        /// <summary>
        /// Number of FixedUpdate redraws each setter schedules; setters overwrite the counter with
        /// this value rather than adding to it.
        /// </summary>
        private const int NumOfUpdates = 3;

        #region progress
        [Header("Progress State")]
        [SerializeField]
        private Image _progressbar;

        [SerializeField]
        private Text _rawScore;

        [SerializeField]
        private Text _computedScore;
        #endregion

        #region level target
        [Header("Level Terget")]
        [SerializeField]
        private Image _progressbarPart0;

        [SerializeField]
        private Text _requiredScore0;

        [SerializeField]
        private Effects.ProgressTargetSoul _progressTargetSoul0;

        [SerializeField]
        private Image _progressbarPart1;

        [SerializeField]
        private Text _requiredScore1;

        [SerializeField]
        private Effects.ProgressTargetSoul _progressTargetSoul1;
        #endregion

        /// <summary>
        /// Writes the first target into _setup[0], creating the array on first use so the setters
        /// can arrive in any order. The second bar is shown only when the two targets differ, e.g.
        /// min 10 and max 10 gives a single bar.
        /// </summary>
        public int MinScore
        {
            set
            {
                if (_setup == null)
                {
                    _setup = new[] { 0, 0 };
                }
                _setup[0] = value;

                // set _showPart1 to avoid wrong states when other setup or progress values
                // are set before this setup value
                ShowPart1 = _setup[0] != _setup[1] ? true : false;
                _updateCounter = NumOfUpdates;
            }
        }

        /// <summary>
        /// Same as MinScore for _setup[1]; this value is also the denominator of both bar scalings
        /// in the layout methods.
        /// </summary>
        public int MaxScore
        {
            set
            {
                if (_setup == null)
                {
                    _setup = new[] { 0, 0 };
                }
                _setup[1] = value;
                // set _showPart1 to avoid wrong states when other setup or progress values
                // are set before this setup value
                ShowPart1 = _setup[0] != _setup[1] ? true : false;
                _updateCounter = NumOfUpdates;
            }
        }

        /// <summary>
        /// Stored in _progress[0]; it scales the preview in the computed total and appears last in
        /// the equation text.
        /// </summary>
        public int Multiplier
        {
            set
            {
                if (_progress == null)
                {
                    _progress = new[] { 0, 0, 0 };
                }
                _progress[0] = value;
                _updateCounter = NumOfUpdates;
            }
        }

        /// <summary>
        /// Stored in _progress[1]; it is the factor multiplied by Multiplier.
        /// </summary>
        public int ScorePreview
        {
            set
            {
                if (_progress == null)
                {
                    _progress = new[] { 0, 0, 0 };
                }
                _progress[1] = value;
                _updateCounter = NumOfUpdates;
            }
        }

        /// <summary>
        /// Stored in _progress[2]; it is added unscaled and shown as a "fix + " prefix only when it
        /// is positive.
        /// </summary>
        public int FixScore
        {
            set
            {
                if (_progress == null)
                {
                    _progress = new[] { 0, 0, 0 };
                }
                _progress[2] = value;
                _updateCounter = NumOfUpdates;
            }
        }

        /// <summary>
        /// Toggles the second bar and its label together and records the flag that both layout
        /// methods branch on.
        /// </summary>
        private bool ShowPart1
        {
            set
            {
                _progressbarPart1.gameObject.SetActive(value);
                _requiredScore1.gameObject.SetActive(value);
                _showPart1 = value;
            }
        }

        /// <summary>
        /// Cached in Awake; the layout math reads and writes their sizeDelta and anchoredPosition
        /// on every redraw.
        /// </summary>
        private RectTransform
            _rootRt,
            _computedScoreRt,
            _progressbarRt,
            _requiredScore0Rt,
            _requiredScore1Rt,
            _progressbarPart0Rt,
            _progressbarPart1Rt;

        /// <summary>
        /// Colors captured in Awake. FadeValue changes only their alpha, so the colors set in the
        /// inspector are kept.
        /// </summary>
        private Color
            _progressbarColor,
            _rawScoreColor,
            _computedScoreColor,
            _progressbarPart0Color,
            _requiredScore0Color,
            _progressbarPart1Color,
            _requiredScore1Color;

        /// <summary>
        /// Clamps to 0..1 and writes that alpha into all seven cached colors. Color is a struct, so
        /// each modified copy has to be assigned back to its graphic before it shows.
        /// </summary>
        private float FadeValue
        {
            set
            {
                var value_ = Mathf.Clamp01(value);
                _progressbarColor.a = value_;
                _rawScoreColor.a = value_;
                _computedScoreColor.a = value_;
                _progressbarPart0Color.a = value_;
                _requiredScore0Color.a = value_;
                _progressbarPart1Color.a = value_;
                _requiredScore1Color.a = value_;
                _progressbar.color = _progressbarColor;
                _rawScore.color = _rawScoreColor;
                _computedScore.color = _computedScoreColor;
                _progressbarPart0.color = _progressbarPart0Color;
                _requiredScore0.color = _requiredScore0Color;
                _progressbarPart1.color = _progressbarPart1Color;
                _requiredScore1.color = _requiredScore1Color;
            }
        }

        /// <summary>
        /// Handle of the most recently started fade, kept so OnDisable can stop it.
        /// </summary>
        private Coroutine _fadeCoroutine;


        /// <summary>
        /// _setup and _progress hold the values the setters last wrote. _activeProgress holds the
        /// values applied by the previous redraw, which serve as the "before" score when detecting
        /// target crossings.
        /// </summary>
        private int[] _setup,
                      _progress,
                      _activeSetup,
                      _activeProgress;

        private bool _showPart1;
        /// <summary>
        /// Remaining FixedUpdate redraws; zero or less means idle.
        /// </summary>
        private int _updateCounter;

        /// <summary>
        /// Caches transforms and colors, starts fully transparent, and subscribes to the static
        /// Level events that trigger the fades.
        /// </summary>
        void Awake()
        {
            _rootRt = GetComponent<RectTransform>();
            _computedScoreRt = _computedScore.GetComponent<RectTransform>();
            _progressbarRt = _progressbar.GetComponent<RectTransform>();
            _requiredScore0Rt = _requiredScore0.GetComponent<RectTransform>();
            _requiredScore1Rt = _requiredScore1.GetComponent<RectTransform>();
            _progressbarPart0Rt = _progressbarPart0.GetComponent<RectTransform>();
            _progressbarPart1Rt = _progressbarPart1.GetComponent<RectTransform>();

            _progressbarColor = _progressbar.color;
            _rawScoreColor = _rawScore.color;
            _computedScoreColor = _computedScore.color;
            _progressbarPart0Color = _progressbarPart0.color;
            _requiredScore0Color = _requiredScore0.color;
            _progressbarPart1Color = _progressbarPart1.color;
            _requiredScore1Color = _requiredScore1.color;
            FadeValue = 0f;
            Level.LevelLoaded += OnLevelLoaded;
            Level.LevelFailedWith += OnLevelFailedWith;
            Level.LevelFinishedWith += OnLevelFinishedWith;
        }

        /// <summary>
        /// A finished level fades from opaque to transparent straight away and hides both soul
        /// effects.
        /// </summary>
        void OnLevelFinishedWith(PuzzleTile puzzleTile, bool b)
        {
            _fadeCoroutine = StartCoroutine(Fade(1, 0));
            _progressTargetSoul0.Hide(false);
            _progressTargetSoul1.Hide(false);
        }

        void OnLevelFailedWith(PuzzleTile puzzleTile)
        {
            _fadeCoroutine = StartCoroutine(Fade(1, 0));
            _progressTargetSoul0.Hide(false);
            _progressTargetSoul1.Hide(false);
        }

        /// <summary>
        /// A loaded level fades in after a 0.5 second delay.
        /// </summary>
        void OnLevelLoaded(Level level)
        {
            _fadeCoroutine = StartCoroutine(Fade(0, 1, 0.5f));
        }

        /// <summary>
        /// Waits for the delay, then lerps the alpha over 0.3 seconds, once per frame. f is clamped
        /// so the last step lands exactly on `to`. With a deltaTime of 0.02 this takes about 15
        /// steps. The handle is cleared at the end.
        /// </summary>
        IEnumerator Fade(int from, int to, float delay = 0f)
        {
            yield return new WaitForSeconds(delay);

            var duration = .3f;
            var t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                var f = t / duration;
                if (f > 1f)
                {
                    f = 1f;
                }
                FadeValue = Mathf.Lerp(from, to, f);
                yield return new WaitForEndOfFrame();
            }

            _fadeCoroutine = null;
        }

        private bool _doneWithPlaying;

        /// <summary>
        /// When the application exits, OnApplicationQuit runs before OnDisable, so the flag makes
        /// quitting skip this reset. Otherwise the reset stops the fade, makes everything
        /// transparent, hides both souls and clears the shared soul appear and dissolve effect
        /// collections.
        /// </summary>
        void OnDisable()
        {
            if (_doneWithPlaying)
            {
                return;
            }

            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
            }
            FadeValue = 0f;
            _progressTargetSoul0.Hide(true);
            _progressTargetSoul1.Hide(true);

            Effects.EffectsCollection.Instance.SoulAppear.Clear();
            Effects.EffectsCollection.Instance.SoulDissolve.Clear();
        }

        void OnApplicationQuit()
        {
            _doneWithPlaying = true;
        }

        /// <summary>
        /// Targets are laid out before progress because UpdateProgressValues places the soul
        /// effects at the label positions that UpdateTargetValues has just set.
        /// </summary>
        void FixedUpdate()
        {
            if (_updateCounter <= 0)
            {
                return;
            }

            _updateCounter--;

            UpdateTargetValues();
            UpdateProgressValues();
        }

        void UpdateProgressValues()
        {
            // Allocated before the null check, so the first crossing test compares against a
            // previous total of 0.
            _activeProgress = _activeProgress ?? new[] { 0, 0, 0 };
            // Nothing is drawn until both targets and progress have been set at least once.
            if (_progress == null || _setup == null)
            {
                return;
            }

            // Example: multiplier 3, preview 4, fix 5 gives 4*3+5 = 17 and the text "5 + 4 x 3 =
            // ".
            var computedScore = _progress[0] * _progress[1] + _progress[2];
            _rawScore.text = (_progress[2] > 0 ? _progress[2] + " + " : string.Empty) + _progress[1] + " x " + _progress[0] + " = ";
            _computedScore.text = computedScore.ToString();

            // updating the progress bar
            var requiredScoreRt = _showPart1 ? _requiredScore1Rt : _requiredScore0Rt;
            // Full progress ends at the centre of the highest visible target label: root width
            // minus half that label's scaled width.
            var requiredScoreWidth = requiredScoreRt.sizeDelta.x * requiredScoreRt.localScale.x;
            var computedScoreWidth = _computedScoreRt.sizeDelta.x * _computedScoreRt.localScale.x;
            // Example: root 400 and label 40 give 380; a total of 50 with a max of 100 gives a bar
            // width of 190.
            var completeWidth = _rootRt.sizeDelta.x - requiredScoreWidth / 2f;
            var progressBarWidth = completeWidth * ((float)computedScore / _setup[1]);
            // The bar never drops below 9 units. Its rect is 3 units wider than that value, and
            // the score label is centred on the unpadded end.
            var adjustedPreferredWidth = Mathf.Max(progressBarWidth, 9);
            _progressbarRt.sizeDelta = new Vector2(adjustedPreferredWidth + 3, _progressbarRt.sizeDelta.y);
            _computedScoreRt.anchoredPosition = new Vector2(adjustedPreferredWidth - computedScoreWidth / 2, _computedScoreRt.anchoredPosition.y);

            // updating _requiredScore*
            var activeComputedScore = _activeProgress[0] * _activeProgress[1] + _activeProgress[2];
            // Fires only on the pass where the total first reaches the min target. The soul spawns
            // at the label position shifted by half its scaled width, the label hides, and the
            // TargetReached sound plays; the second target plays no sound.
            if (computedScore >= _setup[0] && activeComputedScore < _setup[0])
            {
                var offset = new Vector2(_requiredScore0Rt.sizeDelta.x * _requiredScore0Rt.localScale.x / 2f, 0);
                _progressTargetSoul0.Show(_requiredScore0Rt.anchoredPosition + offset);
                _requiredScore0.gameObject.SetActive(false);
                SoundManager.Instance.Play(SoundManager.SoundEffectName.TargetReached);
            }
            else if (computedScore < _setup[0] && activeComputedScore >= _setup[0])
            {
                // When the total falls back below the target, for example because a smaller
                // preview arrives, the label is restored and its soul is hidden.
                _progressTargetSoul0.Hide(false);
                _requiredScore0.gameObject.SetActive(true);
            }
            // Same crossing test for the max target, run only while the second bar is shown; here
            // the half-width offset is subtracted instead of added.
            if (_showPart1)
            {
                if (computedScore >= _setup[1] && activeComputedScore < _setup[1])
                {
                    var offset = new Vector2(_requiredScore1Rt.sizeDelta.x * _requiredScore1Rt.localScale.x / 2f, 0);
                    _progressTargetSoul1.Show(_requiredScore1Rt.anchoredPosition - offset);
                    _requiredScore1.gameObject.SetActive(false);
                }
                else if (computedScore < _setup[1] && activeComputedScore >= _setup[1])
                {
                    _progressTargetSoul1.Hide(false);
                    _requiredScore1.gameObject.SetActive(true);
                }
            }

            // Copying the current values into _activeProgress makes later passes of the same
            // update see no crossing, so each transition fires once.
            for (var i = 0; i < 3; i++)
            {
                _activeProgress[i] = _progress[i];
            }
        }

        /// <summary>
        /// Writes both target labels and sizes the bar segments from the min/max ratio.
        /// </summary>
        void UpdateTargetValues()
        {
            _activeSetup = _activeSetup ?? new[] { 0, 0 };
            if (_setup == null)
            {
                return;
            }

            _requiredScore0.text = _setup[0].ToString();
            _requiredScore1.text = _setup[1].ToString();

            // scaling the level distance bar
            var rs0Width = _requiredScore0Rt.sizeDelta.x * _requiredScore0Rt.localScale.x;
            var rs1Width = _requiredScore1Rt.sizeDelta.x * _requiredScore1Rt.localScale.x;
            var rootWidth = _rootRt.sizeDelta.x;
            // Example: root 400, min 30, max 100 gives a divider at 120.
            var progressBarDividerPosition = rootWidth * ((float)_setup[0] / _setup[1]);
            // Two bars: with both labels 40 wide, adjust = 120-20-20+4 = 84, part0 is 72 wide,
            // label0 sits at 84, part1 starts at 128 and is 400-128-40-4 = 228 wide. That leaves
            // room for label1 at the right edge.
            if (_showPart1)
            {
                // two bars and required_1 positionned on the same right edge
                var progressBarDividerPositionAdjust = progressBarDividerPosition - rs0Width / 2f - rs1Width / 2f + 4;
                _progressbarPart0Rt.sizeDelta = new Vector2(progressBarDividerPositionAdjust - 4f - 8f, 1);
                _requiredScore0Rt.anchoredPosition = new Vector2(progressBarDividerPositionAdjust, _requiredScore0Rt.anchoredPosition.y);
                var part1Edge = progressBarDividerPositionAdjust + rs0Width + 4f;
                _progressbarPart1Rt.sizeDelta = new Vector2(rootWidth - part1Edge - rs1Width - 4f, 1);
                _progressbarPart1Rt.anchoredPosition = new Vector2(part1Edge, _progressbarPart1Rt.anchoredPosition.y);
            }
            else
            {
                // only one bar
                var barLength = progressBarDividerPosition - rs0Width;
                _progressbarPart0Rt.sizeDelta = new Vector2(barLength - 4f - 8f, 1);
                _requiredScore0Rt.anchoredPosition = new Vector2(barLength, _requiredScore0Rt.anchoredPosition.y);
            }

            _activeSetup[0] = _setup[0];
            _activeSetup[1] = _setup[1];
        }
    }
}
