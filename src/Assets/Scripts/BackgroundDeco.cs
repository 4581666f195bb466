/*
 * Picks the background sprite each time a level loads, based on which special tile colors appear
 * among the container's puzzle tiles. Awake subscribes to Level.LevelLoaded, and the handler scans
 * PuzzleTilesContainer.Instance.PuzzleTiles before choosing one of four serialized sprites.
 */
using JetBrains.Annotations;
using Puzzle.Scripts.Logic;
using UnityEngine;
using PuzzleTilesContainer = Assets.Puzzle.Scripts.Logic.PuzzleTilesContainer;

namespace Puzzle.Scripts.Visual
{
	public class BackgroundDeco : MonoBehaviour
	{
		[SerializeField][CanBeNull] private Sprite _basicSprite;
		[SerializeField][CanBeNull] private Sprite _universalSprite;
		[SerializeField][CanBeNull] private Sprite _undefinedSprite;
		[SerializeField][CanBeNull] private Sprite _mixedSprite;
		
		private SpriteRenderer _spriteRenderer;
		
		private void Awake()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
			Level.LevelLoaded += LevelOnLevelLoaded;
		}
		
		private void LevelOnLevelLoaded(Level level)
		{
			bool hasUniversal = false;
			bool hasUndefined = false;
			foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
			{
				// The start tile is left out only when the level disables it, so a disabled start
				// tile does not change the chosen sprite.
				if (level.DisableStartPuzzleTile && level.StartWith == puzzleTile)
				{
					continue;
				}

				// Once both Undefined and Universal have been seen, the scan stops, because no
				// later tile can change the result.
				if (hasUndefined == false && puzzleTile.TileColor == PuzzleTileColor.Undefined)
				{
					hasUndefined = true;
					if (hasUniversal)
					{
						break;						
					}
				}
				
				if (hasUniversal == false && puzzleTile.TileColor == PuzzleTileColor.Universal)
				{
					hasUniversal = true;
					if (hasUndefined)
					{
						break;						
					}
				}
			}

			// Both colors give the mixed sprite, only Undefined gives the undefined sprite, only
			// Universal gives the universal sprite, and neither gives the basic sprite. A null
			// serialized sprite is assigned as it is.
			if (hasUndefined)
			{
				if (hasUniversal)
				{
					_spriteRenderer.sprite = _mixedSprite;
				}
				else
				{
					_spriteRenderer.sprite = _undefinedSprite;
				}
			}
			else
			{
				_spriteRenderer.sprite = hasUniversal ? _universalSprite : _basicSprite;	
			}
		}
	}
}
