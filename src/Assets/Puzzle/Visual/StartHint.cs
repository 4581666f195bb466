using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    /// <summary>
    /// Marks the puzzle tile where a level can be started.
    /// </summary>
    public class StartHint : MonoBehaviour
    {
        public static StartHint Instance { get; private set; }

        public void ShowAt(Vector3 position)
        {
            transform.position = position;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            Instance = this;
            Hide();
        }
    }
}
