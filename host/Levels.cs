/*
 * Turns the compact level table in All into scene objects. Build makes a root object, one child
 * per tile entry with a model child and a colour hint child, then an influence collection holding
 * the parsed transitions, and last a Level component on the root. Tiles are collected in table
 * order, and the Level component's start and hint tiles are picked from that list by position, so
 * every tile must exist before the Level component is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Puzzle.Scripts.Visual;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Visual.Models;
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The level scenes, one per name of levels.txt, from a compact table: tiles "id x z colour number", transitions "origin>targets".
    /// Colours: R red, Y yellow, W white, U universal, D undefined, I invisible.
    /// </summary>
    internal static class Levels
    {
        /// <summary>
        /// One row of the table. Fields left out keep their defaults: Min is 0, Hint is -1 and
        /// Transitions is empty, and Build accepts each of these as a valid value.
        /// </summary>
        public sealed class LevelData
        {
            public string Name;
            public int Tutorial;
            public int Moves;
            public int Min;
            public int Max;
            public int Start;
            /// <summary>
            /// An index into the tile list, not a tile id; -1 gives the level no possible start
            /// tile.
            /// </summary>
            public int Hint = -1;
            /// <summary>
            /// Entries are separated by ';' and each holds five fields split by single spaces: id,
            /// x, z, colour letter and number. A trailing ';' or a double space leaves an entry
            /// whose fields are missing or shifted, and Build then fails while parsing it.
            /// </summary>
            public string Tiles;
            /// <summary>
            /// Entries of the form 'origin&gt;targets' separated by ';', with targets separated by
            /// ','; for example '1&gt;4' is origin 1 with the single target 4.
            /// </summary>
            public string Transitions = "";
        }

        /// <summary>
        /// Each Name is also the scene name under which Program registers the level.
        /// </summary>
        public static readonly LevelData[] All =
        {
            new LevelData { Name = "00-0", Tutorial = 0, Moves = 1, Max = 3, Start = 0, Hint = 0, Tiles = "0 -2 0 R 1; 1 0 0 R 1; 2 2 0 R 1" },
            new LevelData { Name = "00-1", Tutorial = 10, Moves = 2, Max = 6, Start = 0, Hint = 0, Tiles = "0 -3 0 R 1; 1 -1 0 R 2; 2 1 0 Y 1; 3 3 0 Y 2" },
            new LevelData { Name = "00-2", Tutorial = 20, Moves = 1, Max = 3, Start = 0, Hint = 0, Tiles = "0 -2 0 Y 1; 1 0 0 Y 1; 2 2 0 Y 1" },
            new LevelData { Name = "01-0", Tutorial = 30, Moves = 2, Max = 8, Start = 1, Hint = 1, Tiles = "0 -4 -1 R 1; 1 -2 -1 Y 1; 2 0 -1 Y 1; 3 2 -1 Y 1; 4 4 -1 Y 1; 5 4 1 Y 1; 6 2 1 Y 1; 7 0 1 Y 1" },
            new LevelData { Name = "01-1", Tutorial = 32, Moves = 2, Min = 9, Max = 18, Start = 0, Hint = 0, Tiles = "0 -2 -1 R 2; 1 0 -1 R 2; 2 2 -1 R 2; 3 2 1 Y 3" },
            new LevelData { Name = "01-2", Tutorial = -1, Moves = 1, Max = 2, Start = 0, Tiles = "0 -1 0 R 1; 1 1 0 R 1" },
            new LevelData { Name = "1A0-0", Tutorial = 40, Moves = 1, Max = 3, Start = 0, Hint = 0, Tiles = "0 -2 0 R 1; 1 0 0 U 1; 2 2 0 R 1" },
            new LevelData { Name = "1A1-0", Tutorial = 50, Moves = 2, Max = 5, Start = 0, Tiles = "0 -2 -1 Y 1; 1 0 -1 U 2; 2 2 -1 Y 1; 3 0 1 R 1" },
            new LevelData { Name = "1B0-0", Tutorial = 60, Moves = 2, Max = 5, Start = 0, Hint = 0, Tiles = "0 -3 -2 R 1; 1 -1 -2 R 2; 2 0 0 D 1; 3 0 2 D 1; 4 3 -2 D 1", Transitions = "1>4" },
            new LevelData { Name = "1B1-0", Tutorial = 70, Moves = 2, Max = 4, Start = 0, Tiles = "0 -2 -1 Y 1; 1 0 -1 Y 1; 2 2 -1 D 1; 3 2 1 D 1" },
            new LevelData { Name = "20-0", Tutorial = 90, Moves = 1, Max = 3, Start = 0, Tiles = "0 -2 -2 W 1; 1 0 -2 W 1; 2 2 -2 W 1; 3 0 2 I 1" },
            new LevelData { Name = "20-1", Tutorial = 91, Moves = 2, Max = 5, Start = 0, Tiles = "0 -2 -1 R 1; 1 0 -1 U 1; 2 2 -1 R 1; 3 0 1 D 2" },
            new LevelData { Name = "21-0", Tutorial = 100, Moves = 1, Max = 3, Start = 0, Tiles = "0 -2 0 R 1; 1 0 0 R 1; 2 2 0 R 1" }
        };

        /// <summary>
        /// Looked up by the first character of a tile's colour field; any other letter throws
        /// KeyNotFoundException in Build.
        /// </summary>
        private static readonly Dictionary<char, PuzzleTileColor> Colors = new Dictionary<char, PuzzleTileColor>
        {
            { 'R', PuzzleTileColor.Red }, { 'Y', PuzzleTileColor.Yellow }, { 'W', PuzzleTileColor.White },
            { 'U', PuzzleTileColor.Universal }, { 'D', PuzzleTileColor.Undefined }, { 'I', PuzzleTileColor.Invisible }
        };

        public static void Build(LevelData data)
        {
            var root = Go("Level " + data.Name);
            var tiles = new List<PuzzleTile>();
            foreach (var entry in data.Tiles.Split(';'))
            {
                // f[0] is used twice: as part of the object name and, parsed, as the tile id.
                var f = entry.Trim().Split(' ');
                var go = Go("PuzzleTile " + f[0], root.transform);
                // The table's x and z go onto the horizontal plane with y 0; float.Parse uses the
                // current culture, which Program sets to invariant before any scene is registered.
                go.transform.localPosition = new Vector3(float.Parse(f[1]), 0, float.Parse(f[2]));
                var model = Go("Model", go.transform);
                Add<PuzzleTileModel>(model, "_sprite", model.AddComponent<SpriteRenderer>());
                var hint = Go("Color Change Hint", go.transform);
                hint.AddComponent<SpriteRenderer>();
                hint.AddComponent<ParticleSystem>();
                hint.AddComponent<ColorChangeHint>();
                // tiles.Count is read before this tile is added, so the appearance weight grows by
                // 0.1 per tile in table order: the first tile gets 0 and the third gets 0.2.
                tiles.Add(Add<PuzzleTile>(go, "_id", int.Parse(f[0]), "_puzzleTileColor", Colors[f[3][0]], "_number", int.Parse(f[4]), "_appearanceWeight", tiles.Count / 10f));
            }
            var influences = Go("Influence Collection", root.transform).AddComponent<InfluenceCollection>();
            // Transition is a non-public type nested in InfluenceCollection, so it is reached by
            // reflection, and the list is built as a List of Transition rather than a list of
            // object.
            var transition = typeof(InfluenceCollection).GetNestedType("Transition", System.Reflection.BindingFlags.NonPublic);
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(transition));
            // Empty entries are dropped, so the default empty Transitions string gives an empty
            // list rather than a parse failure.
            foreach (var entry in data.Transitions.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('>');
                // Each transition is made through its constructor that takes the origin as a
                // single int, whether that constructor is public or not.
                var item = Activator.CreateInstance(transition, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { int.Parse(parts[0]) }, null);
                Set(item, "Targets", parts[1].Split(',').Select(int.Parse).ToList());
                list.Add(item);
            }
            Set(influences, "_transitions", list);
            // Start and Hint index the tiles list by table position, and a Hint of -1 passes null
            // instead. For '1B0-0', Start 0 picks the tile at (-3, -2).
            Add<Level>(root, "_tutorialId", data.Tutorial, "_maxNumberOfMoves", data.Moves, "_minScore", data.Min, "_maxScore", data.Max,
                "_startWith", tiles[data.Start], "_possibleStart", data.Hint < 0 ? null : tiles[data.Hint]);
        }
    }
}
