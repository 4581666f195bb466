/*
 * On Awake, and in edit mode too, sets the assigned font's texture to point filtering so glyphs
 * are drawn without smoothing.
 */
using UnityEngine;

namespace Assets.Puzzle.Scripts.Visual
{
    [ExecuteInEditMode]
    public class ChangeFontSetup : MonoBehaviour
    {
        [SerializeField] private Font _generalFont;
        
        private void Awake()
        {
            _generalFont.material.mainTexture.filterMode = FilterMode.Point;
        }
    }
}
