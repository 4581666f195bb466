/*
 * Copies a puzzle tile's id, its color as text and its number into public fields, so the record of
 * an analytics action keeps the tile as it was then.
 */
using System;
using Puzzle.Scripts.Logic;

namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    /// <summary>
    /// The puzzle tile recorded with an action.
    /// </summary>
    [Serializable]
    public class PuzzleTileRecodData
    {
        public int Id;
        public string Color;
        public int Number;

        public PuzzleTileRecodData(PuzzleTile puzzleTile)
        {
            Id = puzzleTile.Id;
            Color = puzzleTile.TileColor.ToString();
            Number = puzzleTile.Number;
        }
    }
}
