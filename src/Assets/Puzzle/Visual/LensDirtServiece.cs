/*
 * Builds a per-level image in the Target texture. After a level loads, it loads the texture named
 * by the current level id from Resources, sizes Target to a screen-proportional size or larger,
 * fills it with a fixed color and copies the loaded image in. Awake, level destruction and
 * OnDestroy reset Target to the plain fill at the base size. Exceptions are logged rather than
 * thrown.
 */
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class LensDirtServiece : MonoBehaviour
    {
        [SerializeField] private Texture2D Target;

        private static string
            _texturesPath = "Textures/LensDirt/";

        public void Show(Level level)
        {
            try
            {
                // Height is fixed at 152 and width follows the screen aspect, e.g. 1920x1080 gives
                // floor(270.2) = 270 by 152.
                var targetSize = new[] { Mathf.FloorToInt(152f / Screen.height * Screen.width), 152 };
                string id = Puzzle.Scripts.Logic.LevelManager.Instance.CurrentLevelId;
                var file = _texturesPath + id;
                var targetTexture = Resources.Load<Texture2D>(file);
                if (targetTexture != null && Target != null)
                {
                    // Each side becomes the larger of the base and source sizes so the source
                    // fits. When Resize returns false, nothing is drawn.
                    if (Target.Resize(Mathf.Max(targetSize[0], targetTexture.width), Mathf.Max(targetSize[1], targetTexture.height), targetTexture.format, false))
                    {
                        var pixels = new Color[Target.width * Target.height];
                        var color = new Color(25f / 256f, 23f / 256f, 30f / 256f);
                        for (var i = 0; i < pixels.Length; i++)
                        {
                            pixels[i] = color;
                        }
                        Target.SetPixels(pixels);

                        // Centres the source horizontally and aligns it to the top, because
                        // texture rows count up from the bottom. Example: base 270x152 and source
                        // 200x100 give x = 35 and y = 52.
                        Target.SetPixels(Mathf.FloorToInt((targetSize[0] - targetTexture.width) / 2f), targetSize[1] - targetTexture.height, targetTexture.width, targetTexture.height, targetTexture.GetPixels());
                        // SetPixels only changes the CPU copy; Apply uploads it so the change
                        // becomes visible.
                        Target.Apply();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public void Clear()
        {
            try
            {
                var targetSize = new[] { Mathf.FloorToInt(152f / Screen.height * Screen.width), 152 };
                // Reset goes back to the base size and is then filled with the same color as Show
                // uses.
                if (Target != null && Target.Resize(targetSize[0], targetSize[1]))
                {
                    var pixels = new Color[Target.width * Target.height];
                    var color = new Color(25f / 256f, 23f / 256f, 30f / 256f);
                    for (var i = 0; i < pixels.Length; i++)
                    {
                        pixels[i] = color;
                    }
                    Target.SetPixels(pixels);
                    Target.Apply();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        void Awake()
        {
            Level.LevelLoaded += LevelOnLevelLoaded;
            Level.LevelDestroy += LevelOnLevelDestroy;

            Clear();
        }

        void OnDestroy()
        {
            Level.LevelLoaded -= LevelOnLevelLoaded;
            Level.LevelDestroy -= LevelOnLevelDestroy;
            Clear();
        }

        void LevelOnLevelLoaded(Level level)
        {
            Show(level);
        }

        void LevelOnLevelDestroy(Level level)
        {
            Clear();
        }
    }
}
