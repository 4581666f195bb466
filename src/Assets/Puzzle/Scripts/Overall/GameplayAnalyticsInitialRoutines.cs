/*
 * Gates entry to the game behind an activation key. Start validates the configured version, then
 * either reactivates a stored key automatically or shows the key input and the activate button.
 * Activate waits for network access, hides the input and passes the key to UserInfo. Its callback
 * maps each response to a status message and to the controls needed to retry. It loads the Game
 * scene when the key is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Scripts.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Puzzle.Scripts.Overall
{
    public class GameplayAnalyticsInitialRoutines : MonoBehaviour
    {
        /// <summary>
        /// Must be non-empty, or Start throws before any UI is set up. It is sent with each
        /// activation request.
        /// </summary>
        [SerializeField]
        private string _version = "0.0.0";
        [SerializeField]
        private Text _statusText;
        [SerializeField]
        private InputField _inputField;
        [SerializeField]
        private Button _activateButton;

        private UserInfo _userInfo;

        private void Start()
        {
            ValidateVersion();

            _userInfo = UserInfo.Instance;

            if (_userInfo.HasConfirmedKey)
            {
                // A stored key is reused only if the stored identifier has been confirmed and is
                // still valid; otherwise it is discarded and the player has to enter the key
                // again.
                if (_userInfo.HasConfirmedIdentifier && _userInfo.IsIdentifierValid)
                {
                    StartCoroutine(Activate(_userInfo.StoredKey));
                }
                else
                {
                    _userInfo.FlushKey();
                    _statusText.text = "please re-enter your key";
                    _inputField.gameObject.SetActive(true);
                    _activateButton.gameObject.SetActive(true);
                }
            }
            else
            {
                _inputField.gameObject.SetActive(true);
                _activateButton.gameObject.SetActive(true);
            }

            _inputField.onValueChanged.AddListener(value =>
            {
                // Activation is offered only for a non-empty key without spaces; the button's
                // state changes only once the text has been edited.
                _activateButton.interactable = !string.IsNullOrEmpty(value) && !value.Contains(" ");
            });

            // Set after the optional Activate coroutine has started, but that coroutine reaches
            // UserInfo.Activate only after its first yield.
            _userInfo.MonoBehaviour = this;

            _activateButton.onClick.AddListener(() =>
            {
                // Sends whatever text the input field holds when the button is clicked.
                StartCoroutine(Activate(_inputField.text));
            });
        }

        private void ValidateVersion()
        {
            if (string.IsNullOrEmpty(_version))
                throw new InvalidVersionFormatException();
        }

        private IEnumerator Activate(string key)
        {
            _statusText.text = "need internet connection!";

            // The first message stays up until the device reports some kind of network
            // reachability.
            yield return new WaitUntil(() => Application.internetReachability != NetworkReachability.NotReachable);

            _statusText.text = "activating..";

            // Both controls are hidden while a request is pending; the callback shows them again
            // as each response requires.
            _inputField.gameObject.SetActive(false);
            _activateButton.gameObject.SetActive(false);

            _userInfo.Activate(_version, key, (response, message) =>
            {
                switch (response)
                {
                    // For connection, file and generic failures, only the button comes back, so
                    // the key in the hidden input field is sent again as it is.
                    case ValidationResponse.CanNotReachWebServies:
                        _statusText.text = "can't reach the web serviece, please try again";
                        _activateButton.gameObject.SetActive(true);
                        break;
                    case ValidationResponse.CanNotWriteToFile:
                        _statusText.text = "can't reach the web serviece, please try again";
                        _activateButton.gameObject.SetActive(true);
                        break;
                    case ValidationResponse.SomethingWentWrong:
                        _statusText.text = "something went wrong, please try again";
                        _activateButton.gameObject.SetActive(true);
                        break;
                    case ValidationResponse.DirectMessage:
                        _statusText.text = message;
                        _activateButton.gameObject.SetActive(true);
                        break;
                    // For a key that is in use or invalid, the input field is shown again so that
                    // a different key can be entered.
                    case ValidationResponse.AlreadyInUse:
                        _statusText.text = "this key is already in use";
                        _inputField.gameObject.SetActive(true);
                        _activateButton.gameObject.SetActive(true);
                        break;
                    case ValidationResponse.InvalidKey:
                        _statusText.text = "invalid key, please check your key or enter a new key";
                        _inputField.gameObject.SetActive(true);
                        _activateButton.gameObject.SetActive(true);
                        break;
                    case ValidationResponse.Active:
                        // Loaded in single mode, so this scene is replaced.
                        SceneManager.LoadScene("Game");
                        break;
                }
            });
        }
    }
    /// <summary>
    /// Thrown by ValidateVersion when the version string is empty.
    /// </summary>
    internal class InvalidVersionFormatException : Exception
    {
    }
}
