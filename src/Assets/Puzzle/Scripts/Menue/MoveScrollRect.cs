/*
 * Scrolls by a speed value that decays each frame, rather than by a fixed step. Navigation events
 * and the Horizontal and Vertical axes add to the speed. Update applies the speed to the
 * normalized position and then damps it. The scroll view selects itself on a click or a drag, so
 * navigation events go to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Puzzle.Scripts.Menue
{
    /// <summary>
    /// An extension to the ScrollRect that enables the ability to scroll through the contents using the WASD keys
    /// </summary>
    public class MoveScrollRect : ScrollRect, IMoveHandler, IPointerClickHandler
    {
        /// <summary>
        /// Used as the base step for navigation, as the axis gain, as the position scale and as the
        /// damping rate.
        /// </summary>
        private const float SpeedMultiplier = 0.1f;

        public float XSpeed, YSpeed;
        private float _hPos, _vPos;

        void IMoveHandler.OnMove(AxisEventData e)
        {
            // Each move event adds more when the speed is already high: starting from 0, a right
            // move gives 0.1, and a second one gives 0.1 + (0.1 + 0.1) = 0.3.
            XSpeed += e.moveVector.x * (Mathf.Abs(XSpeed) + SpeedMultiplier);
            YSpeed += e.moveVector.y * (Mathf.Abs(YSpeed) + SpeedMultiplier);

            print(XSpeed + ", " + YSpeed);
        }

        void Update()
        {
            // The position uses the speed from before this frame's input and damping; a speed of
            // 0.3 moves the position by 0.03 per frame.
            _hPos = horizontalNormalizedPosition + XSpeed * SpeedMultiplier;
            _vPos = verticalNormalizedPosition + YSpeed * SpeedMultiplier;

            XSpeed += Input.GetAxis("Horizontal") * SpeedMultiplier;
            YSpeed += Input.GetAxis("Vertical") * SpeedMultiplier;

            // A Lerp toward 0 by 0.1 keeps 90% of the speed each frame, so scrolling coasts to a
            // stop.
            XSpeed = Mathf.Lerp(XSpeed, 0, SpeedMultiplier);
            YSpeed = Mathf.Lerp(YSpeed, 0, SpeedMultiplier);

            // Only the Clamped movement type is limited to 0..1 here; other types can overshoot.
            if (movementType == MovementType.Clamped)
            {
                _hPos = Mathf.Clamp01(_hPos);
                _vPos = Mathf.Clamp01(_vPos);
            }

            normalizedPosition = new Vector2(_hPos, _vPos);

        }

        public void OnPointerClick(PointerEventData e)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);

            base.OnBeginDrag(eventData);
        }
    }
}
