/*
 * Shows one level on the map as a clickable spot, with souls that circle it for the souls already
 * earned and sparkles for the ones still missing. UpdateState picks which soul or sparkle image is
 * active from the level's progress. Show and Hide start delayed coroutines that play particle
 * effects and sounds and then enable or disable each image. The click and pointer handlers set up
 * in Awake forward to GlobalControl and Map only between Show and Hide and while Map accepts
 * input. Update moves the two souls around the spot in opposite directions.
 */
using System.Collections;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Effects;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic.Map;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Puzzle.Scripts.Menue
{
    public class LevelSpotButton : MonoBehaviour
    {
        /// <summary>
        /// Indexed by soul number, paired with the sparkle at the same index. Awake reads the first
        /// two entries and the other methods read up to MaxNumberOfSouls, so both arrays need at
        /// least that many entries and never fewer than two.
        /// </summary>
        [SerializeField]
        private Image[] _souls;
        [SerializeField]
        private Image[] _soulSparcles;

        [HideInInspector]
        public int CategoryIdx;
        [HideInInspector]
        public int LevelIdx;
        [HideInInspector]
        public string LevelName;
        [HideInInspector]
        public int MaxNumberOfSouls;

        private int _numberOfActiveSouls;
        private RectTransform[] _soulRectTransforms;
        private RectTransform[] _soulSparcleRectTransforms;

        /// <summary>
        /// A random phase, so that spots on the same map do not orbit in step.
        /// </summary>
        private float _offset;
        private bool _active;

        public void UpdateState(ILevelProgress progress)
        {
            // With no progress, every sparkle is shown, and the soul images and the soul count are
            // left as they are.
            if (progress == null)
            {
                for (int i = 0; i < MaxNumberOfSouls; i++)
                {
                    _soulSparcles[i].gameObject.SetActive(true);
                }

                return;
            }

            _numberOfActiveSouls = progress.Souls;

            for (int i = 0; i < MaxNumberOfSouls; i++)
            {
                // With Souls = 1 and MaxNumberOfSouls = 2, soul 0 and sparkle 1 are shown, and
                // soul 1 and sparkle 0 are hidden.
                var active = i < _numberOfActiveSouls;
                _souls[i].gameObject.SetActive(active);
                _soulSparcles[i].gameObject.SetActive(!active);
            }
        }

        public void Show(float ariseOrder)
        {
            for (int i = 0; i < MaxNumberOfSouls; i++)
            {
                // Only the images that UpdateState left active are animated; each is hidden now
                // and enabled by its coroutine after the delay.
                if (_souls[i].gameObject.activeInHierarchy)
                {
                    StartCoroutine(SoulAppear(_souls[i], ariseOrder));
                    _souls[i].enabled = false;
                }

                if (_soulSparcles[i].gameObject.activeInHierarchy)
                {
                    StartCoroutine(SoulSparcleAppear(_soulSparcles[i], ariseOrder));
                    _soulSparcles[i].enabled = false;
                }
            }
            // Set right away, so the spot is clickable before its souls have appeared.
            _active = true;
        }

        public void Hide(float ariseOrder)
        {
            // Cleared first, so clicks stop at once while the dissolve effects are still delayed.
            _active = false;

            for (int i = 0; i < MaxNumberOfSouls; i++)
            {
                if (_souls[i].gameObject.activeInHierarchy)
                    StartCoroutine(SoulDissolve(_souls[i], ariseOrder));

                if (_soulSparcles[i].gameObject.activeInHierarchy)
                    StartCoroutine(SoulSparcleDissolve(_soulSparcles[i], ariseOrder));
            }
        }

        private void Awake()
        {
            Button button = GetComponent<Button>();

            button.onClick.AddListener(() =>
            {
                if (_active && Map.Instance.InputEnabled)
                    GlobalControl.Instance.SwitchToLevel(LevelName);
            });

            // Always two entries, matching the two orbit positions that Update writes.
            _soulRectTransforms = new RectTransform[2];
            _soulSparcleRectTransforms = new RectTransform[2];

            for (int i = 0; i < 2; i++)
            {
                // Each soul starts at a random alpha.
                _souls[i].color = new Color(1, 1, 1, Random.Range(0.0f, 1f));
                _soulRectTransforms[i] = _souls[i].GetComponent<RectTransform>();
                _soulSparcleRectTransforms[i] = _soulSparcles[i].GetComponent<RectTransform>();
            }

            // The spot's own image is made invisible but still receives pointer events.
            GetComponent<Image>().color = Color.clear;

            _offset = Random.Range(0, 2 * Mathf.PI);

            EventTrigger trigger = gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            entry.callback.AddListener((eventData) =>
            {
                if (_active && Map.Instance.InputEnabled)
                    Map.Instance.SelectLevelSpot(LevelIdx, transform);
            });
            trigger.triggers.Add(entry);

            entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            entry.callback.AddListener((eventData) =>
            {
                if (_active && Map.Instance.InputEnabled)
                    Map.Instance.DeselectLevelSpot(transform);
            });
            trigger.triggers.Add(entry);
        }

        private IEnumerator SoulAppear(Image image, float ariseOrder)
        {
            // Delays are staggered by half a second per step of ariseOrder; an order of 3 waits
            // 1.5 s.
            yield return new WaitForSeconds(ariseOrder * 0.5f);
            EffectsCollection.Instance.SoulAppear.Emit(image.transform.position, Color.white, 1);
            SoundManager.Instance.Play(SoundManager.SoundEffectName.Appear);
            image.enabled = true;
        }

        private IEnumerator SoulSparcleAppear(Image image, float ariseOrder)
        {
            yield return new WaitForSeconds(ariseOrder * 0.5f);
            EffectsCollection.Instance.SoulSparcleAppear.Emit(image.transform.position, Color.white, 5);
            image.enabled = true;
        }

        private IEnumerator SoulDissolve(Image image, float ariseOrder)
        {
            yield return new WaitForSeconds(ariseOrder * 0.5f);
            EffectsCollection.Instance.SoulDissolve.Emit(image.transform.position, Color.white, 1);
            SoundManager.Instance.Play(SoundManager.SoundEffectName.Dissolve);
            image.enabled = false;
        }

        private IEnumerator SoulSparcleDissolve(Image image, float ariseOrder)
        {
            yield return new WaitForSeconds(ariseOrder * 0.5f);
            // Particle counts differ per effect: one for a soul and seven for a dissolving
            // sparkle.
            EffectsCollection.Instance.SoulSparcleDissolve.Emit(image.transform.position, Color.white, 7);
            image.enabled = false;
        }

        private void Update()
        {
            // A single soul stays where it is placed; only two or more orbit.
            if (MaxNumberOfSouls > 1)
            {
                float angle = _offset - Time.time;
                float x = Mathf.Cos(angle);
                // The radius is 8.5 + 1.5 * cos(angle), so it ranges from 10 units on the right
                // (cos = 1) to 7 on the left (cos = -1), and the path is lopsided. The angle
                // decreases with time, so the souls turn clockwise, one radian per second.
                Vector3 position = new Vector3(x, Mathf.Sin(angle)) * (8.5f + x * 1.5f);
                _soulRectTransforms[0].anchoredPosition = _soulSparcleRectTransforms[0].anchoredPosition = position;
                // The second soul is mirrored through the center, on the opposite side from the
                // first.
                _soulRectTransforms[1].anchoredPosition = _soulSparcleRectTransforms[1].anchoredPosition = -position;
            }
        }
    }
}
