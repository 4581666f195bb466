/*
 * Moves this object to the average world position of all puzzle tiles each time a level finishes
 * loading, and unsubscribes when destroyed. With tiles at (0,0,0) and (2,4,0), the object goes to
 * (1,2,0).
 */
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
    public class FieldCenter : MonoBehaviour
    {
        private void Awake()
        {
            Level.LevelLoaded += LevelOnLevelLoaded;
        }

        private void OnDestroy()
        {
            Level.LevelLoaded -= LevelOnLevelLoaded;
        }

        private void LevelOnLevelLoaded(Level level)
        {
            var sum = Vector3.zero;
            var puzzleTiles = PuzzleTilesContainer.Instance.PuzzleTiles;
            for (var index = 0; index < puzzleTiles.Length; index++)
            {
                sum += puzzleTiles[index].Transform.position;
            }
            
            transform.position = sum / puzzleTiles.Length;
        }
    }
}
