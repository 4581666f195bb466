using UnityEngine;
using UnityEngine.UI;

namespace Puzzle.Scripts.Visual
{
    /// <summary>
    /// Shows the remaining and the maximum number of moves.
    /// </summary>
    public class TurnDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        public void Set(int remaining, int max)
        {
            _text.text = remaining + " / " + max;
        }

        public void Clear()
        {
            _text.text = "";
        }
    }
}
