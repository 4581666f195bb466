/*
 * Polls one configured key every frame and tracks it through four states. It raises the shared
 * static KeyStateChange event on every state change. Holding a key fires BeginPress and then
 * Pressed on the next frame. Letting go fires BeginRelease and then Released.
 */
using System;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility
{
    public class KeyStateObserver : MonoBehaviour
    {
        /// <summary>
        /// The empty default handler lets the event be invoked with no subscribers. All observers
        /// share this event, so handlers tell keys apart by the KeyCode argument.
        /// </summary>
        public static event Action<KeyCode, KeyState> KeyStateChange = (code, state) => { };

        [SerializeField]
        private KeyCode _keyCode;

        public enum KeyState
        {
            Released,
            BeginPress,
            Pressed,
            BeginRelease
        }

        private KeyState _keyState;

        private void Update()
        {
            var oldState = _keyState;
            if (Input.GetKey(_keyCode))
            {
                if (_keyState == KeyState.Released || _keyState == KeyState.BeginRelease)
                    _keyState = KeyState.BeginPress;
                else
                    _keyState = KeyState.Pressed;
            }
            else
            {
                if (_keyState == KeyState.Pressed || _keyState == KeyState.BeginPress)
                    _keyState = KeyState.BeginRelease;
                else
                    _keyState = KeyState.Released;
            }

            if (oldState != _keyState)
                KeyStateChange(_keyCode, _keyState);
        }

        private void OnDisable()
        {
            // Disabling or losing focus sets Released directly, without raising the event.
            _keyState = KeyState.Released;
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
                _keyState = KeyState.Released;
        }
    }
}
