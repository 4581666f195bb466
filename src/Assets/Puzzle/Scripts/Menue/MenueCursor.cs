/*
 * Keeps a UI image under the mouse pointer while the cursor state is menu mode. Awake caches the
 * canvas and its own components, subscribes a handler that shows or hides the object on each state
 * change, and applies the current state at once. Update maps the mouse position into canvas space
 * every frame and moves the image there with a small offset.
 */
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Menue
{
    public class MenueCursor : MonoBehaviour
    {
        private Canvas _canvas;
        private RectTransform _rtCanvas;
        private RectTransform _rectTransform;
        private Image _image;
        /// <summary>
        /// Kept in a field so that OnDestroy can unsubscribe this same delegate.
        /// </summary>
        private System.Action<CursorStateValue, CursorStateValue> _onCursorStateChanged;

        private void Awake()
        {
            _canvas = GetComponentInParent<Canvas>();
            _rtCanvas = _canvas.GetComponent<RectTransform>();
            _rectTransform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();

            CursorState.Changed += _onCursorStateChanged = (newState, oldState) =>
            {
                var active = newState == CursorStateValue.MenueMode;
                gameObject.SetActive(active);
                if (!active)
                {
                    // The image is disabled on leaving menu mode and enabled again only after
                    // Update has moved it, so it does not appear for a frame at its old position.
                    _image.enabled = false;
                }
            };
            gameObject.SetActive(CursorState.State == CursorStateValue.MenueMode);
        }

        private void Update()
        {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rtCanvas, Input.mousePosition, _canvas.worldCamera, out pos);

            // The offset puts the image 5.5 canvas units right of the pointer and 5.5 units below
            // it.
            _rectTransform.position = _canvas.transform.TransformPoint(pos + new Vector2(5.5f, -5.5f));

            if (!_image.enabled)
                    _image.enabled = true;
        }

        private void OnDestroy()
        {
            CursorState.Changed -= _onCursorStateChanged;
        }
    }
}
