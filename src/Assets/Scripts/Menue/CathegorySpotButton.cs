/*
 * Opens the map for the category whose index is stored in Idx when the button is clicked.
 */
using Puzzle.Scripts.Logic.Map;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Puzzle.Scripts.Menue
{
    public class CathegorySpotButton : MonoBehaviour
    {
        [HideInInspector]
        public int Idx;
        [HideInInspector]
        public string CathegoryName;

        private void Awake()
        {
            Button button = GetComponent<Button>();

            button.onClick.AddListener(() =>
            {
                Map.Instance.Show(Idx);
            });
        }
    }
}
