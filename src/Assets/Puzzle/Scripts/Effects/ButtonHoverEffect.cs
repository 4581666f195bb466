/*
 * Adds pointer enter and exit entries to an EventTrigger on the same object. While the pointer is
 * over it, the Image color pulses between its original color and white. The color returns to the
 * original on exit or when the object is disabled. Needs an Image component on the same
 * GameObject.
 */
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Puzzle.Scripts.Effects
{
    public class ButtonHoverEffect : MonoBehaviour
    {
        private Image _image;
        private Color _baseColor;
        private bool _over;
        private float _tOffset;

        private void Awake()
        {
            _image = GetComponent<Image>();
            _baseColor = _image.color;

            var eventTrigger = gameObject.AddComponent<EventTrigger>();

            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            entry.callback.AddListener(eventData =>
            {
                _tOffset = Time.time;
                _over = true;

                SoundManager.Instance.Play(SoundManager.SoundEffectName.SelectMenueIcon);
            });
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            entry.callback.AddListener(eventData =>
            {
                _image.color = _baseColor;
                _over = false;
            });
            eventTrigger.triggers.Add(entry);
        }

        private void OnDisable()
        {
            _image.color = _baseColor;
            _over = false;
        }

        private void Update()
        {
            if (_over)
            {
                // The blend factor (sin(10·Δt)+1)/2 stays within 0..1 and starts at 0.5 on entry,
                // since _tOffset is the entry time; one full pulse takes about 0.63 seconds.
                _image.color = Color.Lerp(_baseColor, Color.white, (Mathf.Sin((Time.time - _tOffset) * 10) + 1) * .5f);
            }
        }
    }
}
