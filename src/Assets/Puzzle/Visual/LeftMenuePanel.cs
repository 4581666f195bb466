/*
 * Each frame tests whether the mouse is over this panel. On entry it saves the current cursor
 * state, switches to MenueMode and disables user input. On exit it restores the saved state and
 * re-enables input.
 */
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility.UserInput;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class LeftMenuePanel : MonoBehaviour
    {
        private Canvas _canvas;
        private RectTransform _rectTransform;
        private CursorStateValue _cursorStateValue;
        /// <summary>
        /// Tracks the previous frame's result so the switch happens only when the mouse enters or
        /// leaves.
        /// </summary>
        private bool _isInside;

        void Awake()
        {
            _canvas = GetComponentInParent<Canvas>();
            _rectTransform = GetComponent<RectTransform>();
        }

        void Update()
        {
            Vector2 localPoint;
            // Converts the mouse position into the panel's local space using the canvas camera, so
            // rect.Contains works whatever the anchors and pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, Input.mousePosition, _canvas.worldCamera, out localPoint);
            var isInside = _rectTransform.rect.Contains(localPoint);
            if (isInside)
            {
                if (!_isInside)
                {
                    _cursorStateValue = CursorState.State;
                    CursorState.State = CursorStateValue.MenueMode;
                    UserInput.Enabled = false;
                }
                _isInside = true;
            }
            else
            {
                if (_isInside)
                {
                    CursorState.State = _cursorStateValue;
                    UserInput.Enabled = true;
                }
                _isInside = false;
            }
        }
    }
}
