/*
 * Keeps one shared registry of the PuzzleTile components found in the loaded scenes and answers id
 * lookups and distance queries against it. Refresh rebuilds both the tile array and the id map
 * from the scene, and it must have run before FindById or Clear are called. The two GetInRange
 * families share one filter: active tiles only, the level's start tile skipped when the level
 * disables it, an optional color match, a small dead zone around the query point and a strict
 * range limit. When a level finishes or fails the map is emptied, so every range query returns
 * nothing until the next Refresh.
 */
using System.Collections.Generic;
using Puzzle.Scripts.Logic;
using UnityEngine;
using Cursor = Puzzle.Scripts.Logic.Cursor;

namespace Assets.Puzzle.Scripts.Logic
{
    public class PuzzleTilesContainer
    {
        /// <summary>
        /// Created on first access to Instance. The constructor runs only there, so the Level event
        /// handlers are subscribed once.
        /// </summary>
        private static PuzzleTilesContainer _puzzleTilesContainer;
        /// <summary>
        /// Id-to-tile map built by Refresh. The range queries also use it as the "has data" test:
        /// an empty map makes them return early even though _puzzleTiles still holds tiles.
        /// </summary>
        private Dictionary<int, PuzzleTile> _idToPuzzleTile;
        private PuzzleTile[] _puzzleTiles;

        private PuzzleTilesContainer()
        {
            Level.LevelFinishedWith += LevelOnLevelFinishedWith;
            Level.LevelFailedWith += LevelOnLevelFailedWith;
        }

        public static PuzzleTilesContainer Instance
        {
            get { return _puzzleTilesContainer ?? (_puzzleTilesContainer = new PuzzleTilesContainer()); }
        }

        public PuzzleTile[] PuzzleTiles
        {
            get { return _puzzleTiles; }
        }
        public int NumberOfPuzzleTiles
        {
            get { return _puzzleTiles == null ? 0 : _puzzleTiles.Length; }
        }
        /// <summary>
        /// Collect deactivates a tile's GameObject, so collected tiles drop out of this count but
        /// stay in NumberOfPuzzleTiles until the next Refresh.
        /// </summary>
        public int NumberOfActivePuzzleTiles
        {
            get
            {
                if (_puzzleTiles == null)
                    return 0;

                int activeTiles = 0;
                for (int i = 0; i < _puzzleTiles.Length; i++)
                {
                    if (_puzzleTiles[i].gameObject.activeInHierarchy)
                        activeTiles++;
                }
                return activeTiles;
            }
        }

        public void Refresh()
        {
            // Reuses the existing map rather than allocating a new one on every refresh.
            _puzzleTiles = Object.FindObjectsOfType<PuzzleTile>();
            if (_idToPuzzleTile == null)
            {
                _idToPuzzleTile = new Dictionary<int, PuzzleTile>();
            }
            else
            {
                _idToPuzzleTile.Clear();
            }
            for (int i = 0; i < _puzzleTiles.Length; i++)
            {
                // Dictionary.Add throws on a repeated key, so every tile in the scene needs a
                // distinct Id. That includes the default -1, which only one tile may carry.
                _idToPuzzleTile.Add(_puzzleTiles[i].Id, _puzzleTiles[i]);
            }
        }

        public PuzzleTile FindById(int id)
        {
            if (!_idToPuzzleTile.ContainsKey(id))
                return null;
            return _idToPuzzleTile[id];
        }

        public void GetInRange(ref PuzzleTile[] buffer, out int count,  Cursor cursor)
        {
            GetInRange(ref buffer, out count, cursor.Transform.position, cursor.Range);
        }

        /// <summary>
        /// Fills buffer from index 0 and reports how many entries are valid in count. Slots at and
        /// after count keep whatever they held before. When the buffer is full it grows by 6 slots.
        /// For example, a 4-slot buffer with 5 matching tiles becomes 10 slots with count 5, and
        /// the caller's reference now points at the new array.
        /// </summary>
        public void GetInRange(ref PuzzleTile[] buffer, out int count, Vector3 position, float range, bool ignoreCenter = false, PuzzleTileColor? color = null)
        {
            count = 0;

            if (_idToPuzzleTile == null || _idToPuzzleTile.Count == 0)
                return;

            PuzzleTile startTile = null;
            // The level lookup only happens in play mode, so edit-mode queries never exclude the
            // start tile.
            if (Application.isPlaying)
            {
                Level level = LevelManager.Instance.CurrentLevel ?? LevelManager.Instance.LoadingLevel;
                if (level.DisableStartPuzzleTile)
                    startTile = level.StartWith;
            }

            // Comparing squared distances avoids a square root. For example, range 2 gives 4: a
            // tile 1.9 away (3.61) is included, and a tile exactly 2 away (4) is not, because the
            // test is strictly less than.
            float rangeSquared = range * range;
            for (var i = 0; i < _puzzleTiles.Length; i++)
            {
                var puzzleTile = _puzzleTiles[i];
                if (!puzzleTile.gameObject.activeInHierarchy || startTile == puzzleTile || color.HasValue && color.Value != puzzleTile.TileColor)
                    continue;

                var displacement = puzzleTile.Transform.position - position;
                var centerDistanceSquared = displacement.sqrMagnitude;
                // A squared distance of at most 0.1 (about 0.316 units) counts as the tile
                // standing on the query point, so it is skipped unless ignoreCenter is true. A
                // tile 0.3 away (0.09) is excluded.
                if(!ignoreCenter && centerDistanceSquared <= 0.1f)
                    continue;
                
                if (centerDistanceSquared < rangeSquared)
                {
                    if (buffer.Length <= count)
                    {
                        System.Array.Resize(ref buffer, buffer.Length + 6);
                    }
                    buffer[count++] = puzzleTile;
                }
            }
        }

        public void GetInRange(List<PuzzleTile> buffer,  Cursor cursor)
        {
            GetInRange(buffer, cursor.Transform.position, cursor.Range);
        }

        /// <summary>
        /// Applies the same filter as the array overload, but it appends to the caller's list
        /// without clearing it first, so earlier contents remain.
        /// </summary>
        public void GetInRange(List<PuzzleTile> buffer, Vector3 position, float range, bool ignoreCenter = false, PuzzleTileColor? color = null)
        {
            if (_idToPuzzleTile == null || _idToPuzzleTile.Count == 0)
                return;

            PuzzleTile startTile = null;
            if (Application.isPlaying)
            {
                Level level = LevelManager.Instance.CurrentLevel ?? LevelManager.Instance.LoadingLevel;
                if (level.DisableStartPuzzleTile)
                    startTile = level.StartWith;
            }

            float rangeSquared = range * range;
            for (var i = 0; i < _puzzleTiles.Length; i++)
            {
                var puzzleTile = _puzzleTiles[i];
                if (!puzzleTile.gameObject.activeInHierarchy || startTile == puzzleTile || color.HasValue && color.Value != puzzleTile.TileColor)
                    continue;

                var displacement = puzzleTile.Transform.position - position;
                var centerDistanceSquared = displacement.sqrMagnitude;
                if (!ignoreCenter && centerDistanceSquared <= 0.1f)
                    continue;

                if (centerDistanceSquared < rangeSquared)
                    buffer.Add(puzzleTile);
            }
        }

        public void Clear()
        {
            _idToPuzzleTile.Clear();
            // An empty array rather than null, so NumberOfPuzzleTiles reports 0 and the range
            // loops run zero times.
            _puzzleTiles = new PuzzleTile[0];
        }

        ~PuzzleTilesContainer()
        {
            Level.LevelFinishedWith -= LevelOnLevelFinishedWith;
            Level.LevelFailedWith -= LevelOnLevelFailedWith;
        }

        /// <summary>
        /// Only the map is cleared, not the tile array, which is still enough to make the range
        /// queries and FindById find nothing until Refresh runs again.
        /// </summary>
        private void LevelOnLevelFinishedWith(PuzzleTile puzzleTile, bool bestResult)
        {
            if (_idToPuzzleTile != null)
                _idToPuzzleTile.Clear();
        }

        private void LevelOnLevelFailedWith(PuzzleTile puzzleTile)
        {
            if (_idToPuzzleTile != null)
                _idToPuzzleTile.Clear();
        }
    }
}
