/*
 * Lazily created singleton that measures how far each Undefined-coloured tile lies from tiles in a
 * linear chain. Refresh builds a graph of those tiles, with edges from InfluenceCollection
 * transitions. Adding or removing a chain tile changes the start nodes next to it and reruns a
 * relaxation that gives each reachable node its smallest step count, the chain tile it descends
 * from and a colour-change hint. Chains groups the results by source and by step. Refresh must run
 * first because it creates the collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Logic
{
    public class ColorizeChain
    {
        #region Singleton

        private static ColorizeChain _colorizeChain;

        public static ColorizeChain Instance => _colorizeChain ?? (_colorizeChain = new ColorizeChain());

        #endregion Singleton
        
        /// <summary>
        /// A Weight of int.MaxValue with a null Source means the node is not reached from any chain
        /// tile.
        /// </summary>
        private class Node
        {
            public readonly PuzzleTile PuzzleTile;
            public readonly List<Node> Transitions;

            public PuzzleTile Source;
            public int Weight;
        
            public Node(PuzzleTile puzzleTile)
            {
                PuzzleTile = puzzleTile;
                Transitions = new List<Node>();
                Source = null;
                Weight = int.MaxValue;
            }
        }
        
        private Dictionary<int, Node> _nodes;
        private List<Node> _startNodes;
        private int _highestWeight;


        public void IncludedToLinearChain(PuzzleTile puzzleTile)
        {
            foreach (var tile in InfluenceCollection.Instance.Transitions(puzzleTile, PuzzleTileColor.Undefined))
            {
                // Only neighbours that are themselves Undefined nodes in the graph count.
                if (!_nodes.ContainsKey(tile.Id)) continue;
                
                var node = _nodes[tile.Id];

                // The first chain tile to claim a neighbour keeps it. A second adjacent chain tile
                // does not replace its Source.
                if (_startNodes.Contains(node)) continue;
                
                node.Source = puzzleTile;
                node.Weight = 0;
                _startNodes.Add(node);
            }
            
            UpdateField();
        }
        
        public void RemovedFromLinearChain(PuzzleTile puzzleTile)
        {
        
            foreach (var tile in InfluenceCollection.Instance.Transitions(puzzleTile, PuzzleTileColor.Undefined))
            {
                if(!_nodes.ContainsKey(tile.Id)) continue;
                
                var node = _nodes[tile.Id];

                // Only start nodes claimed by this tile are dropped. UpdateField then resets them,
                // since they still hold a Source but are no longer starts.
                if (_startNodes.Contains(node) && node.Source == puzzleTile)
                {
                   _startNodes.Remove(node);
                }
            }
            
            UpdateField();
        }

        public void Refresh()
        {
            _startNodes = new List<Node>();
            _nodes = new Dictionary<int, Node>();

            foreach (var tile in PuzzleTilesContainer.Instance.PuzzleTiles)
            {
                // Tiles with any other colour, and repeated Ids, are skipped.
                if (tile.TileColor != PuzzleTileColor.Undefined || _nodes.ContainsKey(tile.Id))
                    continue;
                
                _nodes.Add(tile.Id, new Node(tile));
            }

            var influenceCollection = InfluenceCollection.Instance;

            foreach (var node in _nodes.Values)
            {
                foreach (var tile in influenceCollection.Transitions(node.PuzzleTile, PuzzleTileColor.Undefined))
                {
                    // Every transition tile is expected to be a node already, because the indexer
                    // throws KeyNotFoundException otherwise.
                    var transitionNode = _nodes[tile.Id];

                    // Duplicate edges are skipped, so each neighbour is listed once.
                    if(node.Transitions.Contains(transitionNode)) 
                        continue;
                    
                    node.Transitions.Add(transitionNode);
                }
            }
        }

        public IDictionary<int, List<PuzzleTile>[]> Chains()
        {
            var chains = new Dictionary<int, List<PuzzleTile>[]>();

            foreach (var node in _startNodes)
            {
                // Several start nodes can share one chain tile, and that chain is built only once.
                if (chains.ContainsKey(node.Source.Id))
                    continue;
                
                var startPuzzleTile = node.Source;
                
                // This includes the source's own start nodes, which have weight 0.
                var sortedNodes = _nodes.Values.Where(n => n.Source == startPuzzleTile).ToList();
                
                sortedNodes.Sort((n0, n1) => n0.Weight.CompareTo(n1.Weight));

                // The array length is the highest weight plus 1. Weights 0, 0, 1 and 3 give length
                // 4 with index 2 left null.
                var chainElements = new List<PuzzleTile>[sortedNodes[sortedNodes.Count - 1].Weight + 1];

                foreach (var n in sortedNodes)
                {
                    if (chainElements[n.Weight] == null)
                        chainElements[n.Weight] = new List<PuzzleTile>();

                    chainElements[n.Weight].Add(n.PuzzleTile);
                }
                
                chains.Add(startPuzzleTile.Id, chainElements);
            }

            return chains;
        }

        public void Clear()
        {
            foreach (var node in _nodes.Values)
            {
                // Only reached nodes are reset and have their hint hidden.
                if(node.Source == null)
                    continue;
                
                node.Source = null;
                node.Weight = int.MaxValue;

                node.PuzzleTile.HideColorChangeHint(); 
            }
            
            _startNodes.Clear();
            _highestWeight = 0;
        }

        private void UpdateField()
        {
            // Every reached node that is not a start is reset and its hint hidden, so tiles that
            // are no longer reachable lose their hints. Start nodes keep weight 0 and their
            // source.
            foreach (var node in _nodes.Values)
            {
                if (_startNodes.Contains(node) || node.Source == null)
                    continue;
                
                node.PuzzleTile.HideColorChangeHint();
                
                node.Source = null;
                node.Weight = int.MaxValue;
            }

            _highestWeight = 0;
            
            // Start nodes propagate in list order. A later start can still claim nodes if it
            // reaches them in fewer steps.
            foreach (var node in _startNodes)
            {
                UpdateNode(node);
            }
        }

        /// <summary>
        /// Depth-first relaxation: a neighbour is updated only when the new weight is strictly
        /// smaller, so recursion ends, and the shorter path's Source wins. For example, A (0) → B
        /// (1) → C (2). If a start D also touches C, C becomes 1 with D's source. Start nodes sit
        /// at 0 and are never overwritten.
        /// </summary>
        private void UpdateNode(Node n0)
        {
            var w = n0.Weight + 1;

            foreach (var n1 in n0.Transitions)
            {
                if (n1.Weight <= w)
                    continue;
                
                n1.Weight = w;
                n1.Source = n0.Source;

                UpdateNode(n1);

                if (_highestWeight < w)
                {
                    _highestWeight = w;
                }
            }
            
            // The hint is refreshed every time a node is visited, after its neighbours have been
            // processed.
            n0.PuzzleTile.ShowColorChangeHint(n0.Source);
        }
    }
}
