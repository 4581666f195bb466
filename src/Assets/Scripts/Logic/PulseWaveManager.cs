/*
 * Runs spreading waves of pulses across puzzle tiles. A singleton manager keeps the set of running
 * waves, each wave keeps its pending pulses, and each pulse is a coroutine on the manager that
 * spreads to more tiles after a short delay, plays a pooled effect and then removes itself. A wave
 * starts either from one tile, taking an id from a static counter, or from a linear chain plus a
 * colorize map keyed by source tile id, with id -1. When a wave's last pulse is removed, its
 * callback drops the wave and raises WaveFinishedBy. Delayed starts hold a PendingWave marker in
 * OutcomeChanchingEvents.Active while they wait, and Clear halts everything and returns pooled
 * effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Puzzle.Scripts.Utility;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility;
using Puzzle.Scripts.Utility.Pool;
using Puzzle.Scripts.Visual;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Puzzle.Scripts.Logic {
    /* PulseWaveManager.Wave is the wave manager itself -> one single wave has several pulses
     * PulseWaveManager.Pulse is a pulse -> one single pulse is send to many elements (pulse to pulse not directly!)
     */
    public class PulseWaveManager : MonoBehaviour {
        /// <summary>
        /// Set by Awake or by the Instance getter, and cleared in OnDestroy only when it still
        /// points at the destroyed instance.
        /// </summary>
        private static PulseWaveManager _pulseWaveManager;
        /// <summary>
        /// Allocated in Awake, so members that touch it rely on Awake having run first.
        /// </summary>
        private HashSet<Wave> _waves;
        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action<int, PuzzleTile> WaveFinishedBy = (chainId, puzzleTile) => { };

        public static PulseWaveManager Instance {
            get {
                if (_pulseWaveManager != null)
                    return _pulseWaveManager;
                
                // Reuses a component already in the loaded scenes before creating a new object.
                var instance = FindObjectOfType<PulseWaveManager>();
    
                if (instance == null) {
                    var go = new GameObject("PulseWaveManager (Singleton)");
                    // AddComponent on an active object runs Awake at once, which assigns
                    // _pulseWaveManager, so the ?? below keeps that same instance.
                    instance = go.AddComponent<PulseWaveManager>();
                }
    
                return _pulseWaveManager ?? (_pulseWaveManager = instance);
            }
        }

        public int NumberOfRunningWaves {
            get { return _waves.Count; }
        }

        public void StartNewWaveBy(PuzzleTile puzzleTile, bool withDelay = false) {
            if (!withDelay) {
                _waves.Add(new Wave(puzzleTile, this, wave => {
                    _waves.Remove(wave);
                    WaveFinishedBy(wave.WaveId, wave.LastSwitchedPuzzleTile);
                }));
            }
            else {
                StartCoroutine(LaterStart(puzzleTile));
            }
        }

        /// <summary>
        /// A null or empty chain returns without starting anything, because the wave starts its
        /// first pulse on the tile at index 0.
        /// </summary>
        public void StartNewWaveBy(PuzzleTile[] linearChain, IDictionary<int, List<PuzzleTile>[]> colorizeChain) {
            if (linearChain == null || linearChain.Length < 1)
                return;

            _waves.Add(new Wave(linearChain, colorizeChain, this, wave => {
                _waves.Remove(wave);
                // Chain waves report -1 in place of a wave id.
                WaveFinishedBy(-1, wave.LastSwitchedPuzzleTile);
            }));
        }

        public void Clear() {
            // Pulse coroutines run on this manager, so this also halts unfinished pulses and
            // delayed starts before their completion code can run.
            StopAllCoroutines();
            // Delayed starts halted above never reach their own Remove, so their PendingWave
            // markers are taken out here.
            OutcomeChanchingEvents.Active.RemoveWhere(outcomeChanchingEvent => outcomeChanchingEvent is PendingWave);
            
            foreach (var wave in _waves) {
                wave.CleanUp();
            }
            // Halted pulses never call RemovePulse, so the set is emptied directly and
            // WaveFinishedBy is not raised for these waves.
            _waves.Clear();
        }

        public bool PartOfAWave(PuzzleTile puzzleTile) {
            foreach (var wave in _waves) {
                if (wave.Included(puzzleTile))
                    return true;
            }

            return false;
        }

        void Awake() {
            // The first instance to wake wins; any later duplicate destroys its own object.
            if (_pulseWaveManager != null && _pulseWaveManager != this) {
                Destroy(gameObject);
                return;
            }

            _pulseWaveManager = this;
            DontDestroyOnLoad(gameObject);
            
            _waves = new HashSet<Wave>();

            if (GameState.DebugMode != GameDebugMode.None) {
                SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetSceneByName("Dev"));
            }
        }
        
        private void OnDestroy() {
            if (_pulseWaveManager == this) {
                _pulseWaveManager = null;
            }
        }
        
        /// <summary>
        /// Keeps a PendingWave in OutcomeChanchingEvents.Active for the 0.5 s wait, then creates
        /// the wave exactly as the undelayed overload does.
        /// </summary>
        private IEnumerator LaterStart(PuzzleTile puzzleTile) {
            var pendingWave = new PendingWave();
            OutcomeChanchingEvents.Active.Add(pendingWave);
            
            yield return new WaitForSeconds(.5f);
            
            _waves.Add(new Wave(puzzleTile, this, wave => {
                _waves.Remove(wave);
                WaveFinishedBy(wave.WaveId, wave.LastSwitchedPuzzleTile);
            }));
            
            OutcomeChanchingEvents.Active.Remove(pendingWave);
        }

        private class PendingWave : IOutcomeChanchingEvent {}
        
        class Wave {
            /// <summary>
            /// Shared by all waves; only single-tile waves take values from it, so the first gets
            /// 0, the next 1, and chain waves do not advance it.
            /// </summary>
            private static int _waveIdCounter;
            
            private readonly int _waveId;
            private readonly MonoBehaviour _monoBehaviour;
            /// <summary>
            /// Tiles this wave has reached, used by PartOfAWave and to keep a colour switch from
            /// visiting the same tile twice.
            /// </summary>
            private readonly HashSet<PuzzleTile> _includetPuzzleTiles;
            private readonly HashSet<Pulse> _pulses;
            private readonly Action<Wave> _onComplete;
            private readonly PuzzleTile[] _linearChain;
            private readonly IDictionary<int, List<PuzzleTile>[]> _colorizeChain;

            public Wave(PuzzleTile puzzleTile, MonoBehaviour monoBehaviour, Action<Wave> onComplete) {
                _waveId = _waveIdCounter++;
                _monoBehaviour = monoBehaviour;
                _onComplete = onComplete;
                _includetPuzzleTiles = new HashSet<PuzzleTile> {puzzleTile};
                // The Pulse constructor starts its coroutine, so spreading begins as soon as the
                // wave is built.
                _pulses = new HashSet<Pulse> {new Pulse(puzzleTile, this)};
            }
            
            public Wave(PuzzleTile[] linearChain, IDictionary<int, List<PuzzleTile>[]> colorizeChain, MonoBehaviour monoBehaviour, Action<Wave> onComplete) {
                _waveId = -1;
                _linearChain = linearChain;
                _colorizeChain = colorizeChain;
                _monoBehaviour = monoBehaviour;
                _onComplete = onComplete;
                _includetPuzzleTiles = new HashSet<PuzzleTile>();
                // Every chain tile is marked as included up front, so colour-switch pulses skip
                // them.
                for (var i = 0; i < linearChain.Length; i++) {
                    _includetPuzzleTiles.Add(linearChain[i]);
                }
                _pulses = new HashSet<Pulse> {new Pulse(linearChain[0], this, 0)};
            }
            
            public MonoBehaviour MonoBehaviour {
                get { return _monoBehaviour; }
            }

            public int WaveId {
                get { return _waveId; }
            }
            
            public PuzzleTile LastSwitchedPuzzleTile { get; set; }
            
            public void Include(PuzzleTile puzzleTile) {
                _includetPuzzleTiles.Add(puzzleTile);
            }

            public bool Included(PuzzleTile puzzleTile) {
                return _includetPuzzleTiles.Contains(puzzleTile);
            }
            
            public void AddPulse(PuzzleTile puzzleTileInRange) {
                _pulses.Add(new Pulse(puzzleTileInRange, this));
            }

            public void AddPulse(PuzzleTile puzzleTileInRange, int idx) {
                _pulses.Add(new Pulse(puzzleTileInRange, this, idx));
            }

            public void AddPulse(PuzzleTile puzzleTileInRange, int colorSwitchSourceId, int nextIdx) {
                _pulses.Add(new Pulse(puzzleTileInRange, this, colorSwitchSourceId, nextIdx));
            }

            /// <summary>
            /// Each pulse adds its follow-up pulses before it removes itself, so the count reaches
            /// zero only when no follow-up is still pending.
            /// </summary>
            public void RemovePulse(Pulse pulse) {
                _pulses.Remove(pulse);
                if (_pulses.Count == 0) {
                    _onComplete(this);
                }
            }

            /// <summary>
            /// Returns null for any out-of-range index, including the -1 that non-chain pulses
            /// carry.
            /// </summary>
            public PuzzleTile GetNextPuzzleTileFromLinearChain(int idx) {
                if (_linearChain == null || idx < 0 || idx >= _linearChain.Length)
                    return null;
                
                return _linearChain[idx];
            }

            /// <summary>
            /// Each entry in the map is an array of steps for one source tile, and nextIdx picks
            /// the step; an unknown source or a step past the end gives null.
            /// </summary>
            public List<PuzzleTile> GetNextColorSwitchElements(int colorSwitchSourceId, int nextIdx) {
                if (_colorizeChain == null || !_colorizeChain.ContainsKey(colorSwitchSourceId))
                    return null;

                var branch = _colorizeChain[colorSwitchSourceId];
                if (nextIdx < 0 || nextIdx >= branch.Length)
                    return null;

                return branch[nextIdx];
            }

            public void CleanUp() {
                foreach (var pulse in _pulses) {
                    pulse.CleanUp();
                }
            }
        }
        
        class Pulse {
            private readonly PuzzleTile _puzzleTile;
            private readonly Wave _wave;
            private readonly int _chainIdx;
            private readonly int _colorSwitchSourceId;
            private readonly int _nextIdx;
            private IStorable _storable;
            
            /// <summary>
            /// A pulse built here uses its own tile's Id as the colorize source key and begins at
            /// step 0.
            /// </summary>
            public Pulse(PuzzleTile puzzleTile, Wave wave, int chainIdx = -1) {
                _puzzleTile = puzzleTile;
                _wave = wave;
                _chainIdx = chainIdx;

                _colorSwitchSourceId = puzzleTile.Id;
                _nextIdx = 0;

                _wave.MonoBehaviour.StartCoroutine(Update());
            }

            /// <summary>
            /// Continues an existing colour branch from a given step and takes no part in the
            /// linear chain.
            /// </summary>
            public Pulse(PuzzleTile puzzleTile, Wave wave, int colorSwitchSourceId, int idx) {
                _puzzleTile = puzzleTile;
                _wave = wave;
                _chainIdx = -1;
                _colorSwitchSourceId = colorSwitchSourceId;
                _nextIdx = idx;

                _wave.MonoBehaviour.StartCoroutine(Update());
            }

            /// <summary>
            /// Returns the effect to its pool if one was taken, so Clear can end pulses that are
            /// still waiting on their effect.
            /// </summary>
            public void CleanUp() {
                if (_storable != null) {
                    _storable.Store();
                }
            }

            /// <summary>
            /// Waits until the end of the frame, then 0.03 s more, before spreading.
            /// </summary>
            private IEnumerator Update() {
                yield return new WaitForEndOfFrame();
                yield return new WaitForSeconds(0.03f);

                // handle collected gems for chains

                var nextPuzzleTile = _wave.GetNextPuzzleTileFromLinearChain(_chainIdx);
                // The tile at this pulse's own index is asked to Collect; on success a pulse
                // starts at the next index. For a chain [A,B,C], the pulses at 0, 1 and 2 collect
                // A, B and C, and the pulse at 2 stops because index 3 is out of range.
                if (nextPuzzleTile != null && nextPuzzleTile.Collect(_puzzleTile)) {
                    nextPuzzleTile = _wave.GetNextPuzzleTileFromLinearChain(_chainIdx + 1);
                    if (nextPuzzleTile != null) {
                        _wave.AddPulse(nextPuzzleTile, _chainIdx + 1);
                        _wave.LastSwitchedPuzzleTile = nextPuzzleTile;
                    }
                }

                var colorSwitchElements = _wave.GetNextColorSwitchElements(_colorSwitchSourceId, _nextIdx);
                if (colorSwitchElements != null) {
                    foreach (var element in colorSwitchElements) {
                        // Skips the pulse's own tile and any tile this wave already reached,
                        // marking new tiles before switching them.
                        if (element != _puzzleTile && !_wave.Included(element)) {
                            _wave.Include(element);
                            // Only tiles whose SwitchTo returns true carry the branch on, one step
                            // deeper.
                            if (element.SwitchTo(_puzzleTile.TileColor, _puzzleTile, _wave.WaveId)) {
                                _wave.AddPulse(element, _colorSwitchSourceId, _nextIdx + 1);
                            }
                        }
                    }
                }

                // Falls back to this pulse's tile when no tile has been recorded yet.
                if (_wave.LastSwitchedPuzzleTile == null) {
                    _wave.LastSwitchedPuzzleTile = _puzzleTile;
                }

                // Kept in _storable so CleanUp can return this effect if Clear interrupts the wait
                // below.
                var pulseGameObject = PoolManager.Instance["Pulse"].Get();
                _storable = pulseGameObject.GetComponent<IStorable>();

                var pulseEffectIsDone = false;
                pulseGameObject.GetComponent<Visual.Pulse>().Execute(_puzzleTile.Transform.position, () => { pulseEffectIsDone = true; });

                yield return new WaitUntil(() => pulseEffectIsDone);

                _storable.Store();
                
                // Runs last, after any follow-up pulses were added above, so the wave cannot
                // complete too early.
                _wave.RemovePulse(this);
            }
        }
    }
}
