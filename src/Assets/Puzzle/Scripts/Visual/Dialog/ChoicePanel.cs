/*
 * Runs an on-screen menu of choices, with one text line per option and an animated outline that
 * follows the option under the pointer. Show clones a hidden template line for each Choice and
 * hooks pointer events on each clone. After a short delay, ShowOutline turns on input. Hovering
 * only records _nextIdx. Update then starts one outline move at a time, and the ChoiceOutline
 * callbacks recolour the lines, move the outline and release the lock. Clicking runs the option's
 * callback. Clear keeps the clicked line, fades it out and destroys the others.
 */
using Puzzle.Scripts.Logic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual.Dialog
{
    public class ChoicePanel : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Text colour for the highlighted option. Only the alpha differs from IdleStateColor (0.6
        /// against 0.24).
        /// </summary>
        private static readonly Color SelectedStateColor = new Color(1f, 1f, 1f, 0.6f);

        private static readonly Color IdleStateColor = new Color(1f, 1f, 1f, 0.24f);

        #endregion

        #region Statics

        /// <summary>
        /// Single live panel. Awake sets it, OnDestroy clears it, and Instance falls back to a
        /// scene search when it is null.
        /// </summary>
        private static ChoicePanel _choicePanel;

        public static ChoicePanel Instance
        {
            get => _choicePanel ?? (_choicePanel = FindObjectOfType<ChoicePanel>());
        }

        #endregion

        #region Variables
        #region Serialized

        [SerializeField]
        private Animator _outlineAnimator;

        [SerializeField]
        private Text _textLine;

        #endregion

        #region Variables

        private Animator _animator;
        private GameObject[] _lines;
        /// <summary>
        /// _selectedIdx is where the outline is or is heading. _nextIdx is the latest hovered line.
        /// _choosenIdx is the last clicked line, which Clear keeps.
        /// </summary>
        private int _selectedIdx, _nextIdx, _choosenIdx;
        /// <summary>
        /// Set when an outline move starts and cleared only by OnShowComplete. While it is set,
        /// Update starts no new move.
        /// </summary>
        private bool _outlineMoving;
        /// <summary>
        /// Gates the hover and click handlers. It is false from Clear until ShowOutline runs after
        /// Show's delay.
        /// </summary>
        private bool _readyForInput;

        #endregion
        #endregion
        #region MonoBehaviour

        private void Awake()
        {
            // A duplicate panel destroys its whole GameObject and skips all setup, so the first
            // panel keeps the static slot.
            if (_choicePanel != null && _choicePanel != this)
            {
                Destroy(this.gameObject);
                return;
            }
            _choicePanel = this;

            _animator = GetComponent<Animator>();

            // The template line stays hidden. Show clones it, and the clones are activated one by
            // one.
            _textLine.gameObject.SetActive(false);

            var outlineAnimatorTransform = _outlineAnimator.transform;
            var cameraTransform = Camera.main.transform;

            _outlineAnimator.gameObject.GetComponentInChildren<ChoiceOutline>().OnBeginHide = () =>
            {
                // Once the hide phase has begun, the reset flag is dropped so the animator does
                // not restart the hide.
                _outlineAnimator.SetBool("ResetVisibility", false);
                _outlineMoving = true;
            };
            _outlineAnimator.gameObject.GetComponentInChildren<ChoiceOutline>().OnHideComplete = () =>
            {
                if (_lines != null)
                {
                    for (int i = 0; i < _lines.Length; i++)
                    {
                        // By this point _selectedIdx already holds the new index, because Update
                        // assigns it before the move starts. The recolour and the reposition below
                        // therefore target the new option.
                        _lines[i].GetComponent<Text>().color = _selectedIdx == i ? SelectedStateColor : IdleStateColor;
                    }

                    // The outline is placed one unit behind the line on z, taking the line's x and
                    // y.
                    outlineAnimatorTransform.position = _lines[_selectedIdx].transform.position - new Vector3(0f, 0f, 1f);
                }
            };
            _outlineAnimator.gameObject.GetComponentInChildren<ChoiceOutline>().OnPermanentHidden = () =>
            {
                // After a permanent hide, the outline is parked one unit above the camera's
                // position.
                outlineAnimatorTransform.position = cameraTransform.position + new Vector3(0f, 1f, 0f);
            };
            _outlineAnimator.gameObject.GetComponentInChildren<ChoiceOutline>().OnShowComplete = () =>
            {
                _outlineMoving = false;
            };

            // The outline starts parked at the same spot OnPermanentHidden uses, before any
            // choices exist.
            outlineAnimatorTransform.position = cameraTransform.position + new Vector3(0f, 1f, 0f);
        }

        private void Update()
        {
            // Several hovers made during one move collapse into the latest _nextIdx. For example,
            // hovering 1 then 2 mid-move leads to a single move to 2 once OnShowComplete fires.
            if (!_outlineMoving && _selectedIdx != _nextIdx)
            {
                _outlineMoving = true;

                _selectedIdx = _nextIdx;
                _outlineAnimator.SetBool("Visible", true);
                _outlineAnimator.SetBool("ResetVisibility", true);

                SoundManager.Instance.Play(SoundManager.SoundEffectName.SelectOption);
            }
        }

        private void OnDestroy()
        {
            if (_choicePanel == this)
            {
                _choicePanel = null;
            }
        }

        #endregion

        #region Choice

        /// <summary>
        /// Does nothing for null or empty input. selectedIdx must lie in 0..choices.Length-1,
        /// because ShowOutline indexes _lines with it.
        /// </summary>
        public void Show(Choice[] choices, int selectedIdx = 0)
        {
            if (choices == null || choices.Length == 0)
            {
                return;
            }

            _lines = new GameObject[choices.Length];
            for (int i = 0; i < choices.Length; i++)
            {
                // Each loop pass gets its own copy of the index. Without it, every handler would
                // capture the one shared loop variable and see choices.Length.
                int idx = i;

                var go = Instantiate(_textLine.gameObject);
                var goTransform = go.transform;
                // Clones go under the template's parent and copy the outline's rotation and scale,
                // so text and outline line up.
                goTransform.SetParent(_textLine.transform.parent);
                goTransform.rotation = _outlineAnimator.transform.rotation;
                goTransform.localScale = _outlineAnimator.transform.localScale;
                go.GetComponent<Text>().text = choices[i].Message;
                go.GetComponent<Text>().color = selectedIdx == i ? SelectedStateColor : IdleStateColor;

                var eventTrigger = go.GetComponentInChildren<EventTrigger>();
                Bind(eventTrigger, EventTriggerType.PointerEnter, () =>
                {
                    if (_readyForInput)
                    {
                        _nextIdx = idx;
                    }
                });
                Bind(eventTrigger, EventTriggerType.PointerClick, () =>
                {
                    if (_readyForInput)
                    {
                        // Records the clicked index for Clear before running the option's
                        // callback.
                        choices[_choosenIdx = idx].OnTaken();
                        SoundManager.Instance.Play(SoundManager.SoundEffectName.TakeOption);
                    }
                });

                go.SetActive(true);

                _lines[i] = go;
            }

            _outlineMoving = false;
            // Setting both indices equal keeps Update from starting a move, and its sound, as soon
            // as the menu opens.
            _selectedIdx = _nextIdx = selectedIdx;
            _animator.SetBool("Visible", true);
            // Input stays disabled until this delayed call. A Clear issued during the 0.1 s wait
            // leaves _lines null, and ShowOutline then exits without enabling input.
            StartCoroutine(ExecuteWithDelay(ShowOutline, 0.1f));
        }

        public void Clear()
        {
            if (_lines == null || _lines.Length == 0)
            {
                return;
            }

            _readyForInput = false;

            // Uses the index of the most recent click. This line is re-parented to its grandparent
            // so it can run its own fade after the rest of the menu is torn down.
            var goChoosen = _lines[_choosenIdx];
            var goChoosenTransform = goChoosen.transform;
            goChoosenTransform.SetParent(goChoosenTransform.parent.parent);
            StartCoroutine(HighlightChoosenOption(goChoosen));
            for (int i = 0; i < _lines.Length; i++)
            {
                if (i != _choosenIdx)
                {
                    Destroy(_lines[i]);
                }
            }
            // A null _lines makes the outline callbacks and ShowOutline skip their work until the
            // next Show.
            _lines = null;

            _animator.SetBool("Visible", false);
            _outlineAnimator.SetBool("Visible", false);
            _outlineAnimator.SetBool("ResetVisibility", false);
        }

        private void ShowOutline()
        {
            if (_lines == null)
            {
                return;
            }

            _readyForInput = true;

            // The first placement is immediate, with no move animation, and _outlineMoving stays
            // false, so the first hover can start a move.
            _outlineAnimator.transform.position = _lines[_selectedIdx].transform.position - new Vector3(0f, 0f, 1f);
            _outlineAnimator.SetBool("Visible", true);
            _outlineAnimator.SetBool("ResetVisibility", false);
        }

        #endregion

        #region Choice support

        /// <summary>
        /// An option's text and the callback run when it is clicked. Both are fixed at
        /// construction.
        /// </summary>
        public class Choice
        {
            public Choice(string message, Action onTaken)
            {
                this.Message = message;
                this.OnTaken = onTaken;
            }

            public string Message { get; private set; }

            public Action OnTaken { get; private set;}
        }

        /// <summary>
        /// Over 0.125 s the line fades from alpha 1 to 0 while growing to 1.125× scale. Halfway
        /// through, f = 0.5 gives alpha 0.5 and scale 1.0625. The line is then destroyed.
        /// </summary>
        private IEnumerator HighlightChoosenOption(GameObject line)
        {
            var lineTransform = line.transform;
            var text = line.GetComponent<Text>();
            var color = text.color;
            float duration = 0.125f;
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float f = t / duration;
                // Clamping keeps the last frame, whose deltaTime can overshoot, at exactly alpha 0
                // and scale 1.125.
                if (f > 1f)
                {
                    f = 1f;
                }
                color.a = 1f - f;
                text.color = color;
                lineTransform.localScale = Vector3.one * (1f + f * 0.125f);
                yield return new WaitForEndOfFrame();
            }
            Destroy(line);
        }

        private void Bind(EventTrigger trigger, EventTriggerType eventTriggerType, Action action)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventTriggerType };
            // The event data is discarded, so handlers only learn that the event happened.
            entry.callback.AddListener((eventData) => action());
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// With a zero delay there is no yield before action(), so the action runs synchronously
        /// inside StartCoroutine.
        /// </summary>
        private IEnumerator ExecuteWithDelay(Action action, float delay = 0f)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            action();
        }

        #endregion
    }
}
