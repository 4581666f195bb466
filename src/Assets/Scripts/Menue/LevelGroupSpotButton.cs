/*
 * Shows one level group on the map as a button whose sprite and color reflect whether the group is
 * unlocked and completed. UpdateState sets the visuals from a Map.LevelGroup. Awake wires click,
 * pointer-enter and pointer-exit to Map, and each of these acts only while the object is enabled
 * and Map accepts input. Update pulses the alpha while an unlocked group still has unfinished
 * levels.
 */
using FluffyUnderware.Curvy;
using Puzzle.Scripts.Logic.Map;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Puzzle.Scripts.Menue
{
    public class LevelGroupSpotButton : MonoBehaviour
    {
        [HideInInspector]
        public int CategoryIdx;
        [HideInInspector]
        public string Name;

        public CurvyUISpline CurvyUiSpline;
        [Range(0, 1)]
        public float Position;

        public Sprite DisabledSprite;
        public Sprite EnabledSprite;
        public Sprite EnabledCompletedSprite;

        private Button _button;
        /// <summary>
        /// Looked up on first use and then cached, so UpdateState works whenever it is first
        /// called.
        /// </summary>
        private Button Button
        {
            get { return _button ?? (_button = GetComponent<Button>()); }
        }

        private Image _stateImage;
        private Image StateImage
        {
            get { return _stateImage ?? (_stateImage = GetComponent<Image>()); }
        }

        private Text _requiredSoulsText;
        private Text RequiredSoulsText
        {
            get { return _requiredSoulsText ?? (_requiredSoulsText = GetComponentInChildren<Text>()); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
        }

        private bool _active;
        private bool _blink;

        /// <summary>
        /// Unlocked groups are shown at full color, with the completed sprite once all of their
        /// levels are finished. Locked groups are shown at 10% alpha, with the required-souls text
        /// in the same faint color. Only unlocked groups are interactable.
        /// </summary>
        public void UpdateState(Map.LevelGroup levelGroup)
        {
            _blink = false;

            if (levelGroup.IsUnlocked())
            {
                // Enabled
                var completed = levelGroup.AllLevelsFinished();
                // Only unlocked groups with unfinished levels blink; the flag is cleared at the
                // top, so a locked group never keeps blinking.
                _blink = !completed;
                StateImage.sprite = completed ? EnabledCompletedSprite : EnabledSprite;
                StateImage.color = Color.white;
                RequiredSoulsText.gameObject.SetActive(false);
            }
            else
            {
                // Disabled
                StateImage.sprite = DisabledSprite;
                StateImage.color = new Color(1, 1, 1, 0.1f);
                RequiredSoulsText.gameObject.SetActive(true);
                RequiredSoulsText.color = StateImage.color;
            }

            Button.interactable = levelGroup.IsUnlocked();
        }

        private void Awake()
        {
            Button.onClick.AddListener(() =>
            {
                // _active follows OnEnable and OnDisable, so clicks are ignored while this object
                // is disabled.
                if (_active && Map.Instance.InputEnabled)
                    Map.Instance.Show(CategoryIdx);
            });

            EventTrigger trigger = gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            entry.callback.AddListener((eventData) =>
            {
                if (_active && Map.Instance.InputEnabled)
                    Map.Instance.SelectCategorySpot(CategoryIdx, transform);
                // The selection flag follows the pointer even when Map ignores the event because
                // input is disabled.
                _isSelected = true;
            });
            trigger.triggers.Add(entry);

            entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            entry.callback.AddListener((eventData) =>
            {
                if (_active && Map.Instance.InputEnabled)
                    Map.Instance.DeselectCategorySpot(transform);
                _isSelected = false;
            });
            trigger.triggers.Add(entry);
        }

        private void Update()
        {
            if (_blink)
            {
                // The alpha swings between 0.5 and 1.0 once per second; at Time.time = 0.25 it is
                // sin(pi/2) * 0.25 + 0.75 = 1.
                StateImage.color = new Color(1, 1, 1, Mathf.Sin(Time.time * Mathf.PI * 2) * 0.25f + 0.75f);
            }
        }

        private void OnEnable()
        {
            _active = true;
        }

        private void OnDisable()
        {
            _active = false;
        }
    }
}
