/*
 * Draws a line between each pair of tiles joined by an influence transition, and restyles those
 * lines as the player builds a linear chain. Once the current level exists,
 * CreateNewLevelStructure builds one Connection per unordered tile pair, each owning a
 * LineRenderer under this object. Chain events drive three lists: _chain holds Linked connections
 * in the order they were linked, _selectedConnections holds the pulsing candidates leading out of
 * the chain's last tile, and _toReset holds a closed chain's lines until a pulse wave finishes.
 * Each Connection also listens to its own two tiles to hide, show and recolor itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Scripts.Data.Manager;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Visual.Models
{
    public class ConnectionsModel : MonoBehaviour
    {
        #region FIELDS
        
        /// <summary>
        /// One drawn line between two tiles. In Idle it shows both tile colors at an alpha that
        /// depends on whether the pair is compatible, in Selected its end alphas pulse, and in
        /// Linked it is white and wider.
        /// </summary>
        private class Connection
        {
            private const float LineWidthNormal = 0.1f;
            private const float LineWidthSelected = 0.3f;
            /// <summary>
            /// World units trimmed off each end of the line, so it starts and stops short of the
            /// tile centers.
            /// </summary>
            private const float DistanceFromTheCenter = 0.6f;
            private const float MaxAlpha = 0.6f;
            private const float MinAlpha = 0.24f;
            private const float CenterAlpha = 0.14f;
            
            /// <summary>
            /// Constant curves, so the width is the same along the whole line; the widthCurve
            /// assignment is what sets the drawn width.
            /// </summary>
            private static readonly AnimationCurve NormalWidthCurve = AnimationCurve.Linear(0f, LineWidthNormal, 1f, LineWidthNormal);
            private static readonly AnimationCurve SelectedWidthCurve = AnimationCurve.Linear(0f, LineWidthSelected, 1f, LineWidthSelected);
            
            private readonly PuzzleTile _firstPuzzleTile;
            private readonly PuzzleTile _secondPuzzleTile;
            private readonly LineRenderer _lineRenderer;
            /// <summary>
            /// Cached copies of the gradient keys. They are edited in place, and the edits only
            /// take effect once the array is assigned back to the gradient, as UpdateGradient does.
            /// </summary>
            private readonly GradientColorKey[] _colorKeys;
            private readonly GradientAlphaKey[] _alphaKeys;
            private ConnectionState _state;
            private Color _firstColor;
            private Color _secodColor;
            private readonly Gradient _gradient;
            /// <summary>
            /// True only while both tiles report IsReadyToUse. While false, every alpha key is zero
            /// and the line is fully transparent. It starts false.
            /// </summary>
            private bool _visible;

            #region METHODS

            public Connection(PuzzleTile firstPuzzleTile, PuzzleTile secondPuzzleTile, Transform parent, Material material, Vector3 offset)
            {
                _firstPuzzleTile = firstPuzzleTile;
                _secondPuzzleTile = secondPuzzleTile;
                Vector3 first = firstPuzzleTile.Transform.position;
                Vector3 second = secondPuzzleTile.Transform.position;
                // a lies DistanceFromTheCenter units from first toward second, and b lies the same
                // distance back from second. For tiles 2 units apart, a is at 0.6 and b at 1.4
                // along the segment.
                Vector3 a = Lerp(first, second, DistanceFromTheCenter);
                Vector3 b = Lerp(first, second, Vector3.Distance(first, second) - DistanceFromTheCenter);
                _firstColor = PuzzleTileColors.Colors[(int)firstPuzzleTile.TileColor];
                _secodColor = PuzzleTileColors.Colors[(int)secondPuzzleTile.TileColor];
                // Must run after both colors are read, because it overwrites their alpha.
                UpdateAlpha();
                GameObject lineGameObject = new GameObject("Line_" + firstPuzzleTile.Id + "-" + secondPuzzleTile.Id);
                lineGameObject.transform.parent = parent;
                _lineRenderer = lineGameObject.AddComponent<LineRenderer>();
                _lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _lineRenderer.receiveShadows = false;
                _lineRenderer.startColor = _firstColor;
                _lineRenderer.endColor = _secodColor;
                _lineRenderer.startWidth = _lineRenderer.endWidth = LineWidthNormal;
                _lineRenderer.widthCurve = NormalWidthCurve;
                _lineRenderer.material = material;
                _lineRenderer.positionCount = 3;
                // The middle point is the midpoint of a and b, so the gradient's 0.5 key is drawn
                // there.
                _lineRenderer.SetPositions(new [] { a + offset, a + (b - a) * 0.5f + offset, b + offset });
                _gradient = new Gradient();
                // All alpha keys start at zero, so a new line stays invisible until OnReadyToUse
                // sees both tiles ready.
                _gradient.SetKeys(new[] { new GradientColorKey(_firstColor, 0f), new GradientColorKey(Color.Lerp(_firstColor, _secodColor, 0.5f), 0.5f), new GradientColorKey(_secodColor, 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0f, 0.5f), new GradientAlphaKey(0f, 1f) });
                _colorKeys = _gradient.colorKeys;
                _alphaKeys = _gradient.alphaKeys;
                _lineRenderer.colorGradient = _gradient;
                _firstPuzzleTile.ReadyToUse += OnReadyToUse;
                _secondPuzzleTile.ReadyToUse += OnReadyToUse;
                _firstPuzzleTile.Collected += OnCollected;
                _secondPuzzleTile.Collected += OnCollected;
                _firstPuzzleTile.Revived += OnRevived;
                _secondPuzzleTile.Revived += OnRevived;
                _firstPuzzleTile.EndSwitch += OnEndSwitch;
                _secondPuzzleTile.EndSwitch += OnEndSwitch;
                _firstPuzzleTile.ChangedBackToPreviousColor += OnChangedBackToPreviousColor;
                _secondPuzzleTile.ChangedBackToPreviousColor += OnChangedBackToPreviousColor;
                _state = ConnectionState.Idle;
            }

            public PuzzleTile First
            {
                get
                {
                    return _firstPuzzleTile;
                }
            }
            
            public PuzzleTile Second
            {
                get
                {
                    return _secondPuzzleTile;
                }
            }

            public ConnectionState State
            {
                get
                {
                    return _state;
                }
            }

            /// <summary>
            /// Recomputes visibility from both tiles, whichever one raised the event. The gradient
            /// is rebuilt only when visibility actually changes.
            /// </summary>
            private void OnReadyToUse(PuzzleTile puzzleTile, bool state)
            {
                var oldVisible = _visible;
                _visible = _firstPuzzleTile.IsReadyToUse && _secondPuzzleTile.IsReadyToUse;
                if (_visible != oldVisible)
                {
                    UpdateGradient();
                }
            }
            
            /// <summary>
            /// Rebuilds the keys from the current tile colors. When visible, each end uses its
            /// color's alpha and the middle is fixed at 0.112, so the line fades toward its center.
            /// </summary>
            private void UpdateGradient()
            {
                _colorKeys[0].color = _firstColor;
                _colorKeys[1].color = Color.Lerp(_firstColor, _secodColor, 0.5f);
                _colorKeys[2].color = _secodColor;
                _gradient.colorKeys = _colorKeys;
                if (_visible)
                {
                    _alphaKeys[0].alpha = _firstColor.a;
                    _alphaKeys[1].alpha = 0.112f;
                    _alphaKeys[2].alpha = _secodColor.a;
                }
                else
                {
                    _alphaKeys[0].alpha = 0f;
                    _alphaKeys[1].alpha = 0f;
                    _alphaKeys[2].alpha = 0f;
                }
                _gradient.alphaKeys = _alphaKeys;
                _lineRenderer.colorGradient = _gradient;
            }

            /// <summary>
            /// Sets both end alphas to MaxAlpha. While this connection sits in
            /// _selectedConnections, the model's Update overwrites those alphas every frame with
            /// the pulse.
            /// </summary>
            public void Selected()
            {
                _firstColor.a = _secodColor.a = MaxAlpha;
                UpdateGradient();
                _lineRenderer.startWidth = _lineRenderer.endWidth = LineWidthNormal;
                _lineRenderer.widthCurve = NormalWidthCurve;
                _state = ConnectionState.Selected;
            }
            
            /// <summary>
            /// Ignores the tile colors and _visible, so a linked line is drawn white whatever the
            /// tiles' readiness. Its ends have alpha 0.6 and its center 0.14.
            /// </summary>
            public void Linked()
            {
                _colorKeys[0].color = Color.white;
                _colorKeys[1].color = Color.white;
                _colorKeys[2].color = Color.white;
                _gradient.colorKeys = _colorKeys;
                _alphaKeys[0].alpha = MaxAlpha;
                _alphaKeys[1].alpha = CenterAlpha;
                _alphaKeys[2].alpha = MaxAlpha;
                _gradient.alphaKeys = _alphaKeys;
                _lineRenderer.colorGradient = _gradient;
                _lineRenderer.startWidth = _lineRenderer.endWidth = LineWidthSelected;
                _lineRenderer.widthCurve = SelectedWidthCurve;
                _state = ConnectionState.Linked;
            }

            /// <summary>
            /// Restores the compatibility-based alpha, the normal width and the Idle state. It is
            /// used both when a link is undone and when a candidate is dropped.
            /// </summary>
            public void Reset()
            {
                UpdateAlpha();
                UpdateGradient();
                _lineRenderer.startWidth = _lineRenderer.endWidth = LineWidthNormal;
                _lineRenderer.widthCurve = NormalWidthCurve;
                _state = ConnectionState.Idle;
            }

            /// <summary>
            /// Maps each pulse factor from 0..1 linearly onto MinAlpha..MaxAlpha. For example, f0 =
            /// 0.5 gives 0.24 + 0.5 × 0.36 = 0.42.
            /// </summary>
            public void Update(float f0, float f1)
            {
                _firstColor.a = MinAlpha + f0 * (MaxAlpha - MinAlpha);
                _secodColor.a = MinAlpha + f1 * (MaxAlpha - MinAlpha);
                UpdateGradient();
            }
            
            /// <summary>
            /// Collecting either tile hides the line.
            /// </summary>
            private void OnCollected(PuzzleTile puzzleTile)
            {
                if (_lineRenderer.gameObject.activeInHierarchy)
                {
                    _lineRenderer.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// The line reappears only once both tiles are active again, so reviving one tile while
            /// the other is still collected keeps it hidden.
            /// </summary>
            private void OnRevived(PuzzleTile puzzleTile)
            {
                if (!_lineRenderer.gameObject.activeInHierarchy && _firstPuzzleTile.gameObject.activeInHierarchy && _secondPuzzleTile.gameObject.activeInHierarchy)
                {
                    _lineRenderer.gameObject.SetActive(true);
                }
            }

            private void OnEndSwitch(PuzzleTileSwitchParameter parameter)
            {
                ChangedColor();
            }
            
            private void OnChangedBackToPreviousColor(PuzzleTile puzzleTile)
            {
                ChangedColor();
            }
            
            /// <summary>
            /// Re-reads both palette colors, because a switch or revert on either tile changes the
            /// pair's colors and compatibility.
            /// </summary>
            private void ChangedColor()
            {
                _firstColor = PuzzleTileColors.Colors[(int)_firstPuzzleTile.TileColor];
                _secodColor = PuzzleTileColors.Colors[(int)_secondPuzzleTile.TileColor];
                UpdateAlpha();
                UpdateGradient();
            }

            /// <summary>
            /// MaxAlpha when neither tile is Invisible and the colors match or either is Universal;
            /// otherwise MinAlpha. For example, a red tile with a Universal tile gives 0.6, while
            /// two Invisible tiles give 0.24.
            /// </summary>
            private void UpdateAlpha()
            {
                _firstColor.a = _secodColor.a = _firstPuzzleTile.TileColor != PuzzleTileColor.Invisible &&
                                                _secondPuzzleTile.TileColor != PuzzleTileColor.Invisible &&
                                                (_firstPuzzleTile.TileColor == _secondPuzzleTile.TileColor ||
                                                 _firstPuzzleTile.TileColor == PuzzleTileColor.Universal ||
                                                 _secondPuzzleTile.TileColor == PuzzleTileColor.Universal)
                    ? MaxAlpha
                    : MinAlpha;
            }
            
            /// <summary>
            /// Not a fractional lerp: it moves f world units from a toward b. If a equals b, the
            /// normalized direction is zero and a is returned.
            /// </summary>
            private Vector3 Lerp(Vector3 a, Vector3 b, float f)
            {
                return a + (b - a).normalized * f;
            }
            
            #endregion
        }
        
        /// <summary>
        /// Every connection of the current level. It is null until CreateNewLevelStructure runs.
        /// </summary>
        private List<Connection> _connections;
        /// <summary>
        /// Linked connections in chain order. OnRemovedFromLinearChain relies on the last entry
        /// being the newest link.
        /// </summary>
        private List<Connection> _chain;
        private List<Connection> _selectedConnections;
        /// <summary>
        /// Non-null only between Closed and the next WaveFinishedBy.
        /// </summary>
        private List<Connection> _toReset;
        /// <summary>
        /// Cleared on application quit so that OnDestroy skips unsubscribing from singletons during
        /// shutdown.
        /// </summary>
        private bool _cleanUp = true;
        
        #endregion

        #region METHODS
        
        /// <summary>
        /// _selectedConnections is created here because Update iterates it every frame, even before
        /// the level structure exists.
        /// </summary>
        private void Awake()
        {
            _selectedConnections = new List<Connection>();
            Level.LevelFinishedWith += LevelOnLevelFinishedWith;
            Level.LevelFailedWith += LevelOnLevelFailedWith;
            LinearChain.Instance.IncludedToLinearChain += OnIncludedToLinearChain;
            LinearChain.Instance.RemovedFromLinearChain += OnRemovedFromLinearChain;
            LinearChain.Instance.Closed += Closed;
            LinearChain.Instance.Cancelled += Cancelled;
            Assets.Puzzle.Scripts.Logic.PulseWaveManager.Instance.WaveFinishedBy += OnWaveFinishedBy;
            StartCoroutine(WaitForNewLevelStructure());
        }

        private void Update()
        {
            // Two sine waves a quarter period apart, each mapped into 0..1. At 10 radians per
            // second, a full pulse takes about 0.63 s, and the two line ends peak at different
            // moments.
            float f0 = (Mathf.Sin(Time.time * 10f) + 1f) * 0.5f;
            float f1 = (Mathf.Sin(Time.time * 10f - Mathf.PI * 0.5f) + 1f) * 0.5f;
            for (int i = 0, count = _selectedConnections.Count; i < count; ++i)
            {
                _selectedConnections[i].Update(f0, f1);
            }
        }
        
        private void OnApplicationQuit()
        {
            _cleanUp = false;
        }

        private void OnDestroy()
        {
            if (!_cleanUp)
            {
                return;
            }
            Level.LevelFinishedWith -= LevelOnLevelFinishedWith;
            Level.LevelFailedWith -= LevelOnLevelFailedWith;
            Assets.Puzzle.Scripts.Logic.PulseWaveManager.Instance.WaveFinishedBy -= OnWaveFinishedBy;
            LinearChain.Instance.Closed -= Closed;
            LinearChain.Instance.Cancelled -= Cancelled;
            LinearChain.Instance.RemovedFromLinearChain -= OnRemovedFromLinearChain;
            LinearChain.Instance.IncludedToLinearChain -= OnIncludedToLinearChain;
        }

        private void LevelOnLevelFailedWith(PuzzleTile puzzleTile)
        {
           
        }

        private void LevelOnLevelFinishedWith(PuzzleTile puzzleTile, bool excelent)
        {
           
        }
        
        /// <summary>
        /// Candidates are refreshed from the new last tile first. UpdateSelectedConnection skips
        /// edges to tiles already in the chain, so the edge between the last two tiles is still
        /// Idle when it is linked here. It is looked up in either orientation.
        /// </summary>
        private void OnIncludedToLinearChain(PuzzleTile puzzleTile)
        {
            UpdateSelectedConnection();
            // new linked
            var linearChain = LinearChain.Instance;
            if (linearChain.SecondLast != null)
            {
                var connection = _connections.Find(c => (c.First == linearChain.Last && c.Second == linearChain.SecondLast) || (c.First == linearChain.SecondLast && c.Second == linearChain.Last));
                if (connection != null)
                {
                    connection.Linked();
                    _chain.Add(connection);
                }
            }
        }

        /// <summary>
        /// Expects _chain to be non-empty, because its last entry is taken as the link being
        /// undone. The candidates are then rebuilt around the new last tile.
        /// </summary>
        private void OnRemovedFromLinearChain(PuzzleTile puzzleTile)
        {
            var connection = _chain[_chain.Count - 1];
            _chain.RemoveAt(_chain.Count - 1);
            connection.Reset();
            UpdateSelectedConnection();
        }
        
        /// <summary>
        /// Both arguments are ignored; any finished wave releases the lines kept linked since
        /// Closed.
        /// </summary>
        private void OnWaveFinishedBy(int ichainId, PuzzleTile puzzleTile)
        {
            if (_toReset != null)
            {
                foreach (var connection in _toReset)
                {
                    connection.Reset();
                }
                _toReset.Clear();
                _toReset = null;
            }
        }

        /// <summary>
        /// Unlike Cancelled, the chain's lines stay Linked and are only queued in _toReset, so they
        /// keep showing until the pulse wave finishes. The candidates are reset at once.
        /// </summary>
        private void Closed()
        {
            _toReset = new List<Connection>();
            foreach (var connection in _chain)
            {
                _toReset.Add(connection);
            }
            _chain.Clear();
            for (int i = 0, count = _selectedConnections.Count; i < count; ++i)
            {
                _selectedConnections[i].Reset();
            }
            _selectedConnections.Clear();
        }

        /// <summary>
        /// Returns every linked and selected line to Idle immediately.
        /// </summary>
        private void Cancelled()
        {
            foreach (var connection in _chain)
            {
                connection.Reset();
            }
            _chain.Clear();
            for (int i = 0, count = _selectedConnections.Count; i < count; ++i)
            {
                _selectedConnections[i].Reset();
            }
            _selectedConnections.Clear();
        }
        
        /// <summary>
        /// Only Selected entries are reset here, so a connection that became Linked meanwhile keeps
        /// its look.
        /// </summary>
        private void UpdateSelectedConnection()
        {
            // remove selected
            for (int i = 0, count = _selectedConnections.Count; i < count; ++i)
            {
                var connection = _selectedConnections[i];
                if (connection.State == ConnectionState.Selected)
                {
                    connection.Reset();
                }
            }
            _selectedConnections.Clear();
            // add selected
            var chain = LinearChain.Instance;
            var last = chain.Last;
            if (last != null)
            {
                // Once the chain's fraction reaches 1, any color pair qualifies as a candidate,
                // although Invisible tiles are still excluded.
                bool canChangeColor = chain.Fraction.Float >= 1f;
                // A candidate must be Idle, have no Invisible end, be color-compatible (or
                // canChangeColor), and touch the last tile with its other end not yet in the
                // chain.
                foreach (var connection in _connections.Where(connection => connection.State == ConnectionState.Idle && connection.First.TileColor != PuzzleTileColor.Invisible && connection.Second.TileColor != PuzzleTileColor.Invisible && (connection.First.TileColor == connection.Second.TileColor || connection.First.TileColor == PuzzleTileColor.Universal || connection.Second.TileColor == PuzzleTileColor.Universal || canChangeColor) && ((connection.First == last && !chain.Selected(connection.Second)) || (connection.Second == last && !chain.Selected(connection.First)))))
                {
                    connection.Selected();
                    _selectedConnections.Add(connection);
                }
            }
        }

        private IEnumerator WaitForNewLevelStructure()
        {
            // Waits for a current level, then for the end of that frame, before building the
            // lines.
            yield return new WaitUntil(() => LevelManager.Instance.CurrentLevel != null);
            yield return new WaitForEndOfFrame();
            CreateNewLevelStructure();
        }
        
        /// <summary>
        /// Collects each unordered tile pair reachable by a transition, skipping the start tile
        /// when the level disables it, then creates one Connection per pair.
        /// </summary>
        private void CreateNewLevelStructure()
        {
            var levelManager = LevelManager.Instance;
            // Nullable pairs make Find return null when nothing matches, so HasValue works as a
            // test for whether the pair was found.
            var pairs = new List<KeyValuePair<PuzzleTile, PuzzleTile>?>();
            foreach (var firstPuzzleTile in Assets.Puzzle.Scripts.Logic.PuzzleTilesContainer.Instance.PuzzleTiles)
            {
                if(levelManager.CurrentLevel.DisableStartPuzzleTile && levelManager.CurrentLevel.StartWith == firstPuzzleTile)
                    continue;
                
                var transitions = InfluenceCollection.Instance.Transitions(firstPuzzleTile);
                foreach (var secondPuzzleTile in transitions)
                {
                    if(levelManager.CurrentLevel.DisableStartPuzzleTile && levelManager.CurrentLevel.StartWith == secondPuzzleTile)
                        continue;
                    
                    // Both orientations are checked, so transitions A→B and B→A yield a single
                    // connection.
                    if (!pairs.Find(pair =>
                        pair.HasValue && 
                        (pair.Value.Key == firstPuzzleTile && pair.Value.Value == secondPuzzleTile ||
                         pair.Value.Key == secondPuzzleTile && pair.Value.Value == firstPuzzleTile))
                        .HasValue)
                    {
                        pairs.Add(new KeyValuePair<PuzzleTile, PuzzleTile>(firstPuzzleTile, secondPuzzleTile));
                    }
                }
            }
            _connections = new List<Connection>();
            _chain = new List<Connection>();
            var parent = transform;
            // Lines are drawn 2 units below the tiles on the y axis.
            var offset = new Vector3(0f, -2f, 0f);
            var material = SkinManager.Material("puzzle_tile_line_deco");
            foreach (var pair in pairs)
            {
                _connections.Add(new Connection(pair.Value.Key, pair.Value.Value, parent, material, offset));
            }
            _selectedConnections.Clear();
        }
        
        /// <summary>
        /// Idle becomes Selected through UpdateSelectedConnection and Linked on inclusion in the
        /// chain; Reset returns either state to Idle.
        /// </summary>
        private enum ConnectionState
        {
            Idle,
            Selected,
            Linked
        }

        #endregion
    }
}
