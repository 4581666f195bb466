using UnityEngine;

namespace Puzzle.Scripts.Data.Manager
{
    /// <summary>
    /// Gives the materials of the game's skin by name.
    /// </summary>
    public static class SkinManager
    {
        public static Material Material(string name)
        {
            return Resources.Load<Material>("Materials/" + name);
        }
    }
}
