using System;
using System.Collections;
using System.Collections.Generic;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Data.Text;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Puzzle.Scripts.Logic {
    /// <summary>
    /// Scene singleton that drives the menu dialogues, the intro and welcome sequences, and the
    /// dialogues shown between levels. Unlike PulseWaveManager it does not call DontDestroyOnLoad.
    /// </summary>
    public class Navigation : MonoBehaviour {
        
        [SerializeField]
        private GameObject _introPhase;
        [SerializeField]
        private GameObject _basicPhase;
        [SerializeField] 
        private GameObject[] _otherPhases;
        
        [SerializeField] 
        private GameObject _inGameHud;

        private static Navigation _navigation;

        /// <summary>
        /// Lazily resolves the instance: the cached one, else one found in the scene, else a new
        /// GameObject. AddComponent runs Awake right away, which already sets _navigation, so the
        /// ?? keeps that registration.
        /// </summary>
        public static Navigation Instance {
            get {
                if (_navigation != null)
                    return _navigation;
                
                var instance = FindObjectOfType<Navigation>();
    
                if (instance == null) {
                    var go = new GameObject(typeof(Navigation) + "(Singleton)");
                    instance = go.AddComponent<Navigation>();
                }
    
                return _navigation ?? (_navigation = instance);
            }
        }
        

        /// <summary>
        /// Counts level loads and map shows in this session. 0 means the player has not left the
        /// menu yet, which selects Welcome and "MainMenue.0" over the repeat variants.
        /// </summary>
        private int _mapVisitCounter;
        
        /// <summary>
        /// Returning users (souls earned or tutorials played) get the welcome or the main menu.
        /// Everyone else gets the full intro.
        /// </summary>
        public void ShowStartMenue() {
            if (UserManager.ActiveUser.OverallSouls != 0 ||
                !string.IsNullOrEmpty(UserManager.ActiveUser.GetString("played_tuts")))
            {
                StartCoroutine(_mapVisitCounter == 0 ? Welcome() : ShowMainMenue());
            }
            else
            {
                StartCoroutine(Intro());
            }
        }

        public void ShowFinaleSequence() {
            StartCoroutine(FinaleSequence());
        }
        
        
        // called by unity

        private void Awake() {
            // A second instance destroys itself so the event subscriptions below exist only once.
            if (_navigation != null && _navigation != this) {
                Destroy(gameObject);
                return;
            }

            _navigation = this;
            
            LevelManager.Instance.LoadingNext += OnLoadingNext;
            LevelManager.Instance.Reloading += OnReloading;
        }
        
        void Start() {
            // Picks the first-visit or repeat menu dialogue based on the counter at the time it
            // runs.
            Action showMenue = () => {
                DialogueSystem.Instance.Play(_mapVisitCounter == 0 ? "MainMenue.0" : "MainMenue.1");
            };
            
            Level.LevelLoaded += level => {
                _mapVisitCounter++;
            };

            Map.Map.Instance.AfterMapShow += () => {
                _mapVisitCounter++;
            };
            
            // Captured once here. The option handler below reads this overview, not a fresh one.
            Map.Map.Overview overview = Map.Map.Instance.GeneralOverview;
            
            DialogueSystem.Instance.PlayerOptionChoosen += entity => {
                if (entity.Id == "mm_1v_0" || entity.Id == "mm_Nv_0") {
                    // Go to the map once the first group is finished; otherwise begin with the
                    // tutorial.
                    if (overview.Groups[0].AllLevelsFinished(false)) {
                        Execute(() => GlobalControl.Instance.SwitchToMap(-1), 0.5f);
                    }
                    else {
                        // start the tutorial stuff
                        Tutorials.Instance.PlayIntroduction();
                    }
                }
                else if (entity.Id == "mm_1v_1" || entity.Id == "mm_Nv_1") {
                    // Waits until the current dialogue ends so the options dialogue does not clash
                    // with it.
                    Execute(() => DialogueSystem.Instance.Play("Options.0"), () => DialogueSystem.Instance.PlayingDialogueId == null);
                }
                else if (entity.Id == "mm_1v_2" || entity.Id == "mm_Nv_2") {
                    // Quits only once the text with id "mm_quited" is hidden, so the farewell line
                    // stays visible until then.
                    DialogueSystem.Instance.NpcTextHide += textEntity => {
                        if (textEntity.Id == "mm_quited")
                            GlobalControl.Instance.Quit();
                    };
                }
                else if (entity.Id == "mm_Op_0.0") {
                    SoundManager.Instance.MusicEnabled = !SoundManager.Instance.MusicEnabled;
                }
                else if (entity.Id == "mm_Op_0.1") {
                    SoundManager.Instance.SfxEnabled = !SoundManager.Instance.SfxEnabled;
                }
                else if (entity.Id == "mm_Op_0.3") {
                    Execute(showMenue, () => DialogueSystem.Instance.PlayingDialogueId == null);
                }
                else if (entity.Id == "mm_Op_2.1") {
                    // Tutorials and user data are reset and saved before the intro restarts.
                    // Intro(1) adds a one-second pause after the phases are hidden.
                    Tutorials.Instance.Reset();
                    
                    UserManager.Reset();
                    UserManager.SaveData();
                    
                    StartCoroutine(Intro(1));
                    
                    CursorState.State = CursorStateValue.Hidden;
                    
                    // Steam stats and achievements (the true argument) are reset only when Steam
                    // is initialized and A is held during the reset.
                    if (SteamManager.Initialized && Input.GetKey(KeyCode.A)) {
                        Steamworks.SteamUserStats.ResetAllStats(true);
                    }
                }
                else if (entity.Id == "mm_Op_1.1") {
                    Assets.Puzzle.Scripts.Visual.Credits.Instance.ShowFromMenue(() => {
                        Execute(showMenue, 0.5f);
                    });
                }
                else if (entity.Id == "mm_Op_1.3")
                {
                    Assets.Puzzle.Scripts.Menue.LanguageSelection.Instance.Show(() => {
                        Execute(showMenue, 0.5f);
                    });
                }
            };

            DialogueSystem.Instance.ReplaceKeyWithText += OnReplaceKeyWithText;

            Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyStateChange += (code, state) => {
                if (code == KeyCode.Escape && state == Assets.Puzzle.Scripts.Utility.KeyStateObserver.KeyState.BeginPress) {
                    var dialogueId = DialogueSystem.Instance.PlayingDialogueId;
                    // Escape applies only during main menu dialogues. "MainMenue.900" is excluded
                    // so pressing Escape again during the farewell does not restart it.
                    if (!String.IsNullOrEmpty(dialogueId) && dialogueId.Contains("MainMenue.") && dialogueId != "MainMenue.900") {
                        DialogueSystem.Instance.Cancel();
                        DialogueSystem.Instance.Play("MainMenue.900", dialogue => GlobalControl.Instance.Quit());
                    }
                }
            };
        }
        
        private void OnDestroy() {
            if (_navigation == this) {
                _navigation = null;
            }
        }
        
        
        // Event listener
        
        private void OnLoadingNext(bool bestResult, Stack<Func<bool>> funcs) {
            // The HUD stays hidden while the level-complete dialogue plays.
            _inGameHud.gameObject.SetActive(false);

            var done = false;
            
            // The pushed check reports false until the dialogue callback sets done, so whoever
            // polls the stack can hold the transition until the dialogue ends.
            funcs.Push(() => done);

            DialogueSystem.Instance.Play(
                bestResult ? "LevelComplete.0" : "LevelComplete.1",
                dialogue => {
                    _inGameHud.gameObject.SetActive(true);
                    done = true;
                }
            );
        }

        private void OnReloading(Stack<Func<bool>> funcs) {
            _inGameHud.gameObject.SetActive(false);

            var done = false;
            
            funcs.Push(() => done);
            
            DialogueSystem.Instance.Play("LevelFailed.0", dialogue => {
                _inGameHud.gameObject.SetActive(true);
                done = true;
            });
        }
        
        /// <summary>
        /// Fills placeholder keys for dialogue text. When a condition holds, two entries are pushed
        /// with the second on top; otherwise only the second.
        /// </summary>
        private void OnReplaceKeyWithText(Stack<string> replacements, string key) {
            if (key == "$$3") {
                if (DialogueSystem.Instance.PlayingDialogueId == "MainMenue.0") {
                    var groups = Map.Map.Instance.GeneralOverview.Groups;
                    // Assumes at least one group exists; an empty Groups list would throw here.
                    var last = groups[groups.Count - 1];
                    if (last.AllLevelsFinished(true))
                        replacements.Push(StringTable.Get("mm_0_done"));
                    replacements.Push(StringTable.Get("mm_0_not_done"));
                    
                }
            } else if (key == "$$6") {
                if (SoundManager.Instance.MusicEnabled)
                    replacements.Push(StringTable.Get("no_music"));
                replacements.Push(StringTable.Get("with_music"));
            } else if (key == "$$7") {
                if (SoundManager.Instance.SfxEnabled)
                    replacements.Push(StringTable.Get("no_sfx"));
                replacements.Push(StringTable.Get("with_sfx"));
            }
        }

        
        // transition sequences
        
        private IEnumerator Intro(float delay = 0) {
            // With delay 1, about two seconds pass before the intro animation starts.
            yield return new WaitForSeconds(1);
            
            _basicPhase.SetActive(false);

            for (var i = 0; i < _otherPhases.Length; i++) {
                _otherPhases[i].SetActive(false);
            }
            
            if (delay > 0) {
                yield return new WaitForSeconds(delay);
            }
            
            var introDone = false;
            // The flag is set by Intro.Done, which the WaitUntil below polls.
            _introPhase.GetComponent<Assets.Puzzle.Scripts.Visual.Intro>().Done += () => introDone = true;
            _introPhase.SetActive(true);
            _introPhase.GetComponent<Animator>().SetTrigger("Play");
            
            yield return new WaitUntil(() => introDone);
            
            _introPhase.SetActive(false);
            _basicPhase.SetActive(true);

            yield return new WaitForSeconds(0.3f);
            
            DialogueSystem.Instance.Play("Intro.0.0");
        }

        private IEnumerator Welcome() {
            yield return new WaitForSeconds(1);
            
            var introDone = false;
            // Same as Intro, but the other phases are left active.
            _introPhase.GetComponent<Assets.Puzzle.Scripts.Visual.Intro>().Done += () => introDone = true;
            _introPhase.SetActive(true);
            _introPhase.GetComponent<Animator>().SetTrigger("Play");
            
            yield return new WaitUntil(() => introDone);
            
            _introPhase.SetActive(false);
            _basicPhase.SetActive(true);

            yield return new WaitForSeconds(0.3f);
            
            DialogueSystem.Instance.Play("Welcome.0");
        }

        private IEnumerator ShowMainMenue() {
            Visual.Dialog.SpeechBalloon.Instance.Clear();
            yield return new WaitForSeconds(0.5f);

            DialogueSystem.Instance.Play("MainMenue.1");
        }

        private IEnumerator FinaleSequence() {
            yield return new WaitForSeconds(1);
            Tutorials.Instance.FinalWords();
        }
        
        // support methods

        private IEnumerator CancelableDelay(float delay, Func<bool> func, Action onDone) {
            // Finishes when func returns true or the time runs out. For example, delay 2 started
            // at time 10 ends by time 12 at the latest.
            var t = Time.time + delay;
            yield return new WaitUntil(() => func() || Time.time >= t);
            onDone();
        }
        
        private IEnumerator ExecuteWithDelay(Action action, float delay = 0) {
            // With no delay the coroutine reaches the action before its first yield, so
            // StartCoroutine runs it in the same frame.
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            
            action();
        }
        
        private IEnumerator ExecuteIfTrue(Action action, Func<bool> func) {
            yield return new WaitUntil(func);
            action();    
        }
        
        private void Execute(Action action, float delay = 0) {
            StartCoroutine(ExecuteWithDelay(action, delay));
        }

        private void Execute(Action action, Func<bool> func) {
            StartCoroutine(ExecuteIfTrue(action, func));
        }
    }
}
