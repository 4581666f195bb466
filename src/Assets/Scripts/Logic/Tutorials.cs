/*
 * Runs the game's scripted dialogue sequences: the intro before the first level, per-level
 * tutorials chosen by the current level's TutorialId, a two-part map tutorial once the first level
 * group is done, a pre-finale dialogue once the last map group unlocks, and the finale with
 * credits. One scene component subscribes in Awake to level, chain, map and dialogue events and
 * starts the matching sequence from those handlers. Most per-level sequences set IsPlaying, hook
 * DialogueSystem show, hide and end events, and store an undo delegate in _cleanUpAction. That
 * delegate runs when the dialogue ends or when a right-click skip cancels it. Finished tutorials
 * are recorded in the active user's "played_tuts" string as dot-prefixed ids so they are not
 * replayed automatically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Puzzle.Scripts.Logic;
using Assets.Puzzle.Scripts.Utility;
using Assets.Puzzle.Scripts.Visual;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Data.Text;
using Puzzle.Scripts.Effects;
using Puzzle.Scripts.Logic.Map;
using Puzzle.Scripts.Menue;
using Puzzle.Scripts.Utility.Pool;
using Puzzle.Scripts.Utility.UserInput;
using Puzzle.Scripts.Visual;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DialogueText = Puzzle.Scripts.Data.Text.DialogueSystem.DialogueText;
using DialogueTextState = Puzzle.Scripts.Data.Text.DialogueSystem.DialogueTextState;
using IDialogueEntity = Puzzle.Scripts.Data.Text.DialogueSystem.IDialogueEntity;

namespace Puzzle.Scripts.Logic
{
    public class Tutorials : MonoBehaviour
    {
        /// <summary>
        /// Cached singleton, set by Awake or lazily by Instance. OnDestroy clears it only when the
        /// destroyed object is the cached one.
        /// </summary>
        private static Tutorials _tutorials;

        #region Events

        /// <summary>
        /// Raised by the IsPlaying setter whenever it is set to true. The empty initial delegate
        /// lets it be invoked without a null check.
        /// </summary>
        public event Action TutorialStarted = () => { };

        /// <summary>
        /// Raised by the IsPlaying setter whenever it is set to false, including the repeated false
        /// set by DefaultCleanUp.
        /// </summary>
        public event Action TutorialEnded = () => { };

        /// <summary>
        /// Raised by Skip after a running tutorial's cleanup has been executed.
        /// </summary>
        public event Action TutorialCanceled = () => { };

        #endregion

        #region Properties

        /// <summary>
        /// Returns the cached component, else one already in the scene, else a new GameObject named
        /// after the type with the component added. Adding the component runs Awake at once, and
        /// Awake assigns _tutorials. The final ?? therefore keeps whichever instance was cached
        /// first rather than overwriting it.
        /// </summary>
        public static Tutorials Instance
        {
            get
            {
                if (_tutorials != null)
                    return _tutorials;

                var instance = FindObjectOfType<Tutorials>() ??
                               new GameObject(typeof (Tutorials) + "(Singleton)").AddComponent<Tutorials>();
                return _tutorials ?? (_tutorials = instance);
            }
        }

        /// <summary>
        /// Every assignment, even of an unchanged value, also switches the cursor: true puts it in
        /// in-game mode and false hides it. It then raises TutorialStarted or TutorialEnded, so
        /// setting this property is never a plain flag write.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            private set
            {
                _isPlaying = value;
                CursorState.State = value ? CursorStateValue.InGameMode : CursorStateValue.Hidden;
                if (value)
                    TutorialStarted();
                else
                    TutorialEnded();
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Anchor for score hint markers, used by tutorials 0 and 7.
        /// </summary>
        [SerializeField]
        private Transform _score0Position;

        /// <summary>
        /// Second score anchor, marked together with _score0Position by line tut_7.0.00.
        /// </summary>
        [SerializeField]
        private Transform _score1Position;

        /// <summary>
        /// Demonstration cursor object activated by tutorials 3.x through 7 and deactivated in
        /// their cleanups. Tutorials 3.0 and 3.2 also drive its Show, Hide, color and briefing
        /// calls.
        /// </summary>
        [SerializeField]
        private CursorDummy _cursorDummy;

        /// <summary>
        /// Image revealed with a SoulAppear effect while the intro plays and dissolved again when
        /// the intro dialogue ends.
        /// </summary>
        [SerializeField]
        private Image _whiteSoulShard;

        /// <summary>
        /// Cleared when tutorials 3.0 and 3.2 hide the level, and told to show for the current
        /// level again when the level is restored.
        /// </summary>
        [SerializeField]
        private LensDirtServiece _lensDirtServiece;

        /// <summary>
        /// Position where tutorial 5 places both its hint marker and the hint-button copy.
        /// </summary>
        [SerializeField]
        private Transform _hintButtonCenter;

        /// <summary>
        /// Position that tutorial 1 uses for the repeat-button copy and for its hint marker.
        /// </summary>
        [SerializeField]
        private Transform _tutorialRepeatButtonCenter;

        /// <summary>
        /// Hint-button copy activated only by tutorial 5 and deactivated in that tutorial's
        /// cleanup.
        /// </summary>
        [SerializeField]
        private GameObject _hintDummyButton;

        /// <summary>
        /// Repeat-button copy shown only while line tut_1.00 is visible, and hidden again by the
        /// line's hide handler and by cleanup.
        /// </summary>
        [SerializeField]
        private GameObject _tutorialRepeatButtonButton;

        /// <summary>
        /// Hint anchor for line tut_3.1.04.
        /// </summary>
        [SerializeField]
        private Transform _rawScoreSumPos;

        /// <summary>
        /// Hint anchor for line tut_3.1.05.
        /// </summary>
        [SerializeField]
        private Transform _rawScoreMultiplierPos;

        /// <summary>
        /// Tutorial 6 places one hint marker at each entry while line tut_6.0.03 is shown.
        /// </summary>
        [SerializeField]
        private Transform[] _movesPos;

        /// <summary>
        /// Hint anchor for line tut_8.1.05.
        /// </summary>
        [SerializeField]
        private Transform _coulCounterCenter;

        /// <summary>
        /// Map spot that tutorial 8.1 marks alone for tut_8.1.01, and twice for tut_8.1.00.
        /// </summary>
        [SerializeField]
        private GameObject _firstSet;

        /// <summary>
        /// Map spots marked by tutorial 8.1. Each entry must carry LevelGroupSpotButton and Button
        /// components, because line tut_8.1.06 reads CategoryIdx and adds a click listener.
        /// </summary>
        [SerializeField]
        private GameObject[] _secondSets;

        /// <summary>
        /// Map spots marked for lines tut_8.1.00 and tut_8.1.03.
        /// </summary>
        [SerializeField]
        private GameObject[] _lastSets;

        /// <summary>
        /// Activated at line tut_8.1.08 and again in the 8.1 cleanup, so it is active after the map
        /// tutorial whether it finished or was skipped.
        /// </summary>
        [SerializeField]
        private GameObject _nextLevelMarker;

        /// <summary>
        /// Activated by FinalWords once the first finale dialogue part has ended.
        /// </summary>
        [SerializeField]
        private GameObject _soulRise;

        /// <summary>
        /// Deactivated when the credits' first callback resets the map.
        /// </summary>
        [SerializeField]
        private GameObject _soul;

        /// <summary>
        /// Switched to mixed before the pre-finale dialogue, and back to the first group's category
        /// by FinalWords.
        /// </summary>
        [SerializeField]
        private PhaseBlend _phaseBlend;

        /// <summary>
        /// Material whose alpha Awake sets to zero and PreFinalDialogue animates. The color is
        /// written on the material itself, so every renderer using it shows the change.
        /// </summary>
        [SerializeField]
        private Material _mightyEyeMaterial;

        /// <summary>
        /// HUD hidden during the pre-finale and finale sequences; only PreFinalDialogue turns it
        /// back on.
        /// </summary>
        [SerializeField]
        private GameObject _inGameHud;

        /// <summary>
        /// Its CategoryIdx is the value PreFinalDialogue hands back through onDone once it has
        /// finished.
        /// </summary>
        [SerializeField]
        private LevelGroupSpotButton _finalLevelGroupSpotButton;

        /// <summary>
        /// Indicator shown while a per-level tutorial runs. DefaultCleanUp and the start handlers
        /// hide it.
        /// </summary>
        [SerializeField]
        private GameObject _skipTutorialMarker;

        /// <summary>
        /// Map overview loaded once in Start. OnFinishedGroupSwitchingToMap checks its last group
        /// rather than the live map's overview.
        /// </summary>
        private Map.Map.Overview _overview;

        /// <summary>
        /// Pool of hint markers. Sequences call Get to place a marker and StoreAll to return every
        /// marker at once.
        /// </summary>
        private GameObjectsPool _tutorialHintsPool;

        private bool _isPlaying;

        /// <summary>
        /// Set in OnApplicationQuit so that OnDestroy returns early during shutdown instead of
        /// touching the other singletons.
        /// </summary>
        private bool _doneWithPlaying;
        /// <summary>
        /// Progress of the map tutorial: Waiting until OnBeforeMapShow decides, Start80 while part
        /// 8.0 plays, Start81 once the map is shown and part 8.1 is scheduled, WaitingForUserInput
        /// while a spot must be clicked, SetChoosen after the click, and Finished when the tutorial
        /// is done or does not apply.
        /// </summary>
        private enum Tutorial8State
        {
            Waiting,
            Start80,
            Start81,
            WaitingForUserInput,
            SetChoosen,
            Finished,
        }



        /// <summary>
        /// Starts at Waiting and only moves forward, to Finished at the latest. OnBeforeMapShow
        /// does nothing once the state has left Waiting.
        /// </summary>
        private Tutorial8State _tutorial8State;

        /// <summary>
        /// True when the most recent failure left no active puzzle tiles. The $$101 tip reads this
        /// flag and resets it after use.
        /// </summary>
        private bool _levelClearButFailed;

        /// <summary>
        /// Alternation counter for the $$101 tip: an even value picks tip_03 and an odd value picks
        /// tip_02.
        /// </summary>
        private int _tipId;

        /// <summary>
        /// Right mouse button state from the previous frame, used to detect the moment it is
        /// pressed.
        /// </summary>
        private bool _rightMouseButtonPressed;

        /// <summary>
        /// Undo delegate of the tutorial currently running. Each sequence assigns it and sets it
        /// back to null itself, so null means there is nothing to clean up or skip.
        /// </summary>
        private Action _cleanUpAction;

        #endregion

        #region Methods

        /// <summary>
        /// Skips the intro when the user already has souls or a played_tuts record. In that case it
        /// loads the first group's level at index OverallSouls after 0.3 s; for example, 2 souls
        /// loads Groups[0].Levels[2]. Otherwise Intro runs and performs the same switch when its
        /// dialogue ends.
        /// </summary>
        public void PlayIntroduction()
        {
            if (UserManager.ActiveUser.OverallSouls > 0 ||
                !string.IsNullOrEmpty(UserManager.ActiveUser.GetString("played_tuts", null)))
            {
                WithDelay(0.3f,
                    () =>
                    {
                        Map.Map.LevelGroup introGroup = Map.Map.Instance.GeneralOverview.Groups[0];
                        // OverallSouls is used directly as an index, so it must be smaller than
                        // the first group's level count.
                        var levelName = introGroup.Levels[UserManager.ActiveUser.OverallSouls];
                        GlobalControl.Instance.SwitchToLevel(levelName);
                    });
                return;
            }
            Intro();
        }

        /// <summary>
        /// Chains three finale dialogues. Part 0 starts immediately and the HUD is hidden right
        /// away. 0.6 s after part 0 ends, the phase blend returns to the first group's category,
        /// and 1.2 s later part 1 plays. When part 1 ends the soul rise appears, and 5 s later part
        /// 2 plays and then the credits. The delegates are declared in reverse order because each
        /// one refers to the next.
        /// </summary>
        public void FinalWords()
        {
            
            Action afterSecondDialogue =  () => DialogueSystem.Instance.Play("FinaleDialoque.2.00", d =>
            {
                // The credits receive two callbacks: one resets the map and hides the soul, the
                // other opens the start menu.
                Credits.Instance.ShowAfterGameOver(
                    () =>
                    {
                        Map.Map.Instance.Reset();
                        _soul.gameObject.SetActive(false);
                    },
                    () =>
                    {
                        Navigation.Instance.ShowStartMenue();
                    });
            });

            Action afterFirstDialogue = () => DialogueSystem.Instance.Play("FinaleDialoque.1.00",
                d =>
                {
                    _soulRise.gameObject.SetActive(true);
                    WithDelay(5f, afterSecondDialogue);
                });

            DialogueSystem.Instance.Play("FinaleDialoque.0.00", d =>
            {
                WithDelay(0.6f,
                    () =>
                    {
                        _phaseBlend.SwitchTo(
                            Map.Map.Instance.GeneralOverview.Groups[0].Cathegory);
                        WithDelay(1.2f, afterFirstDialogue);
                    });
            });
            // Runs as soon as FinalWords is called, before any dialogue callback fires.
            _inGameHud.gameObject.SetActive(false);
        }

        /// <summary>
        /// A TutorialId of -1 marks a level that has no tutorial.
        /// </summary>
        public bool ExistTutorialForCurrentLevel()
        {
            var tutId = LevelManager.Instance.CurrentLevel.TutorialId;
            return tutId != -1;
        }

        /// <summary>
        /// Calls GetTutorial with false, so a tutorial already listed in played_tuts is replayed
        /// too. The skip marker is hidden first and shown again only when a sequence exists.
        /// </summary>
        public void PlayTutorialOfCurrentLevel()
        {
            _skipTutorialMarker.gameObject.SetActive(false);
            var tut = GetTutorial(false);
            if (tut != null)
            {
                _skipTutorialMarker.gameObject.SetActive(true);
                tut();
            }
        }

        /// <summary>
        /// Forgets played tutorials, the map tutorial flag and the pre-finale flag for the active
        /// user. Unity also calls a method named Reset in the editor when the component is added or
        /// reset; the isPlaying check makes that call do nothing.
        /// </summary>
        public void Reset()
        {
            if (!Application.isPlaying)
                return;

            UserManager.ActiveUser.DeleteKey("played_tuts");
            UserManager.ActiveUser.DeleteKey("map_tut_played");
            UserManager.ActiveUser.DeleteKey("pre_final_dialogue_played");
        }

        #endregion

        #region Mono

        /// <summary>
        /// Keeps only the first instance: a later duplicate destroys its own GameObject before it
        /// subscribes to anything.
        /// </summary>
        private void Awake()
        {
            if (_tutorials != null && _tutorials != this)
            {
                Destroy(gameObject);
                return;
            }

            _tutorials = this;

            // Every subscription added here is removed as a group in OnDestroy by the cached
            // instance.
            Level.LevelFailedWith += OnLevelFailedWith;

            LevelManager.Instance.ReadyToPlay += OnReadyToPlay;
            LevelManager.Instance.FinishedGroupSwitchingToMap += OnFinishedGroupSwitchingToMap;
            LinearChain.Instance.IncludedToLinearChain += OnIncludedToLinearChain;
            DialogueSystem.Instance.ReplaceKeyWithText += OnReplaceKeyWithText;
            Map.Map.Instance.BeforeMapShow += OnBeforeMapShow;
            Map.Map.Instance.AfterMapShow += OnAfterMapShow;

            // Starts the eye material fully transparent. PreFinalDialogue fades it in and then
            // down to a faint level.
            var color = _mightyEyeMaterial.color;
            color.a = 0;
            _mightyEyeMaterial.color = color;
            
            // The skip marker starts hidden until a tutorial starts.
            _skipTutorialMarker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both fields are set here. Hint placement in every sequence and the unlock check in
        /// OnFinishedGroupSwitchingToMap depend on them.
        /// </summary>
        private void Start()
        {
            _tutorialHintsPool = PoolManager.Instance["Tutorial Hint"];
            _overview = Map.Map.Load(false);
        }

        /// <summary>
        /// Calls Skip only on the frame the right mouse button goes from up to down, so holding the
        /// button skips once.
        /// </summary>
        private void Update()
        {
            var rightMouseButtonPressed = Input.GetMouseButton(1);
            if (!_rightMouseButtonPressed && rightMouseButtonPressed)
                Skip();
            _rightMouseButtonPressed = rightMouseButtonPressed;
        }

        /// <summary>
        /// During quit the flag makes this return early and leaves the subscriptions in place.
        /// Otherwise the cached instance removes everything Awake added and clears the singleton. A
        /// destroyed duplicate never subscribed, so it skips the removal.
        /// </summary>
        private void OnDestroy()
        {
            if (_doneWithPlaying)
                return;
            if (_tutorials == this)
            {
                Map.Map.Instance.AfterMapShow -= OnAfterMapShow;
                Map.Map.Instance.BeforeMapShow -= OnBeforeMapShow;
                DialogueSystem.Instance.ReplaceKeyWithText -= OnReplaceKeyWithText;
                LinearChain.Instance.IncludedToLinearChain -= OnIncludedToLinearChain;
                LevelManager.Instance.ReadyToPlay -= OnReadyToPlay;
                LevelManager.Instance.FinishedGroupSwitchingToMap -= OnFinishedGroupSwitchingToMap;
                Level.LevelFailedWith -= OnLevelFailedWith;
                _tutorials = null;
            }
        }

        private void OnApplicationQuit()
        {
            _doneWithPlaying = true;
        }

        /// <summary>
        /// Records whether the failure left zero active tiles; the $$101 tip consumes this flag.
        /// </summary>
        private void OnLevelFailedWith(PuzzleTile tile)
        {
            _levelClearButFailed = PuzzleTilesContainer.Instance.NumberOfActivePuzzleTiles == 0;
        }

        /// <summary>
        /// Runs after every map show. Only the Start80 state advances the map tutorial.
        /// </summary>
        private void OnAfterMapShow()
        {
            if (
                _tutorial8State != Tutorial8State.Waiting &&
                _tutorial8State != Tutorial8State.Finished)
            {
                // While the map tutorial is past Waiting but not Finished, a coroutine waits for
                // the cursor to become visible and hides it once.
                IfReturnsTrue(
                    () => CursorState.State != CursorStateValue.Hidden,
                    () => CursorState.State = CursorStateValue.Hidden);
            }

            // Start80 moves to Start81, the skip marker is shown, and part 8.1 begins one second
            // later.
            if (_tutorial8State != Tutorial8State.Start80)
                return;
            _tutorial8State = Tutorial8State.Start81;
            _skipTutorialMarker.SetActive(true);
            WithDelay(1f, Tutorial_8_1);
        }

        /// <summary>
        /// Decides once whether the map tutorial runs. It returns early when next_tut_id is above 8
        /// or the state has already left Waiting. The tutorial starts only when group 0 is complete
        /// and groups 1, 2 and 4 are unplayed; otherwise the state jumps to Finished so later map
        /// shows do nothing. The map needs at least five groups.
        /// </summary>
        private void OnBeforeMapShow(Stack<Func<bool>> funcs)
        {
            if (UserManager.ActiveUser.GetFloat("next_tut_id", 0) > 8 ||
                _tutorial8State != Tutorial8State.Waiting)
                return;

            var groups = Map.Map.Instance.GeneralOverview.Groups;
            if (groups[0].AllLevelsFinished() && groups[1].NotPlayedYet() && groups[2].NotPlayedYet() &&
                groups[4].NotPlayedYet())
            {
                _tutorial8State = Tutorial8State.Start80;
                // Part 8.0 pushes a completion check onto funcs that stays false until its
                // dialogue ends.
                Tutorial_8_0(funcs);
            }
            else
            {
                _tutorial8State = Tutorial8State.Finished;
            }
        }

        /// <summary>
        /// Fills dialogue placeholder keys by pushing text onto replacements; an unmatched key
        /// pushes nothing. For $$1, $$2, $$4 and $$5, nothing is pushed unless the named dialogue
        /// is the one playing.
        /// </summary>
        private void OnReplaceKeyWithText(Stack<string> replacements, string key)
        {
            if (key == "$$0")
            {
                replacements.Push(UserManager.ActiveUser.OverallSouls.ToString());
                return;
            }

            if (key == "$$1") // Tut 9
            {
                // When group 2 is unfinished and its first level has no progress, tut_another is
                // pushed before tut_last, leaving two entries. Otherwise only tut_last is pushed.
                if (DialogueSystem.Instance.PlayingDialogueId == "Tutorial.9.0")
                {
                    var level = Map.Map.Instance.GeneralOverview.Groups[2];
                    if (!level.AllLevelsFinished() && UserManager.ActiveUser.GetProgressForLevel(level.Levels[0]) == null)
                    {
                        replacements.Push(StringTable.Get("tut_another"));
                    }
                    replacements.Push(StringTable.Get("tut_last"));
                }
                return;
            }
            if (key == "$$2") // Tut 10
            {
                // Same rule as $$1, but it checks group 4 and the 10.0 dialogue.
                if (DialogueSystem.Instance.PlayingDialogueId == "Tutorial.10.0")
                {
                    var level = Map.Map.Instance.GeneralOverview.Groups[4];
                    if (!level.AllLevelsFinished() && UserManager.ActiveUser.GetProgressForLevel(level.Levels[0]) == null)
                    {
                        replacements.Push(StringTable.Get("tut_another"));
                    }
                    replacements.Push(StringTable.Get("tut_last"));
                }
                return;
            }

            if (key == "$$4") // Tut 8
            {
                // When group 0 is finished in the stricter sense (AllLevelsFinished(true)),
                // tut_like_an_expert is pushed before tut_already; otherwise only tut_already is
                // pushed.
                if (DialogueSystem.Instance.PlayingDialogueId == "Tutorial.8.1")
                {
                    var level = Map.Map.Instance.GeneralOverview.Groups[0];
                    if (level.AllLevelsFinished(true))
                        replacements.Push(StringTable.Get("tut_like_an_expert"));
                    replacements.Push(StringTable.Get("tut_already"));
                }
                return;
            }

            if (key == "$$5") // Tut 8
            {
                // Same pattern as $$4 for dialogue 8.0, with tut_pretty_nice and tut_nice.
                if (DialogueSystem.Instance.PlayingDialogueId == "Tutorial.8.0")
                {
                    var level = Map.Map.Instance.GeneralOverview.Groups[0];
                    if (level.AllLevelsFinished(true))
                        replacements.Push(StringTable.Get("tut_pretty_nice"));
                    replacements.Push(StringTable.Get("tut_nice"));
                }
                return;
            }

            // Tip chosen by soul count: below 5 gives tip_00 and 5 to 6 gives tip_01. From 7 souls
            // a tip follows only a failure that left no tiles, alternating between tip_03 and
            // tip_02; otherwise an empty string is pushed. For example, 9 souls, the flag set and
            // _tipId 0 give tip_03, after which _tipId is 1 and the flag is false.
            if (key == "$$101")
            {
                var souls = UserManager.ActiveUser.OverallSouls;
                if (souls < 5)
                {
                    replacements.Push(StringTable.Get("tip_00"));
                    return;
                }
                if (souls < 7)
                {
                    replacements.Push(StringTable.Get("tip_01"));
                    return;
                }

                if (_levelClearButFailed)
                {
                    replacements.Push(_tipId%2 == 0 ? StringTable.Get("tip_03") : StringTable.Get("tip_02"));
                    _tipId++;
                    _levelClearButFailed = false;
                }
                else
                    replacements.Push(string.Empty);
            }
        }

        /// <summary>
        /// Starts part 3.1 in the middle of the level whose TutorialId is 30. It requires that 30
        /// is recorded and 31 is not, that the added tile is yellow, and that the chain then holds
        /// exactly 7 entries. Tutorial 3.0's cleanup removes the 31 mark, so each run of 3.0
        /// re-arms this trigger.
        /// </summary>
        private void OnIncludedToLinearChain(PuzzleTile puzzleTile)
        {
            var tutId = LevelManager.Instance.CurrentLevel.TutorialId;
            // Tut30 reactivate (do not add tut31 to the played_tuts)
            if (tutId == 30 &&
                UserManager.ActiveUser.HasKey("played_tuts") &&
                UserManager.ActiveUser.GetString("played_tuts", null).Contains(".30") &&
                !UserManager.ActiveUser.GetString("played_tuts", null).Contains(".31") && 
                puzzleTile.TileColor == PuzzleTileColor.Yellow && LinearChain.Instance.Entries.Count() == 7) 
            {
                _skipTutorialMarker.gameObject.SetActive(true);
                Tutorial_3_1();
            }
        }

        /// <summary>
        /// When a level becomes playable, starts its tutorial unless it is already in played_tuts.
        /// The skip marker is shown only when a tutorial actually starts.
        /// </summary>
        private void OnReadyToPlay()
        {
            _skipTutorialMarker.gameObject.SetActive(false);
            var tut = GetTutorial();
            if (tut != null)
            {
                _skipTutorialMarker.gameObject.SetActive(true);
                tut();
            }
        }

        /// <summary>
        /// Runs the pre-finale once. It returns early when the flag is already stored or the last
        /// group of the overview loaded in Start is still locked.
        /// </summary>
        private void OnFinishedGroupSwitchingToMap(Stack<Func<Func<int>>> funcs)
        {
            // prefinale
            if (UserManager.ActiveUser.GetInt("pre_final_dialogue_played", 0) == 1)
                return;
            if (!_overview.Groups[_overview.Groups.Count - 1].IsUnlocked())
                return;

            // Switch category
            var result = default(Func<int>);
            // The pushed delegate returns result. Result stays null while the dialogue runs and
            // becomes a function returning the final spot's category index once PreFinalDialogue
            // calls onDone.
            funcs.Push(() => result);

            // If SwitchToMixed returns true, the dialogue coroutine starts after 0.4 s; otherwise
            // it starts at once.
            if (_phaseBlend.SwitchToMixed())
            {
                WithDelay(0.4f,
                    () =>
                        StartCoroutine(
                            PreFinalDialogue(catheoryIdx => { result = () => catheoryIdx; })));
            }
            else
            {
                StartCoroutine(PreFinalDialogue(catheoryIdx => { result = () => catheoryIdx; }));
            }
        }

        #endregion

        #region Tutorial Sequences

        /// <summary>
        /// Coroutine: sets IsPlaying and hides the HUD, waits 1 s, fades the eye in over about 1 s,
        /// waits 1 s, then plays the pre-finale dialogue and waits for it to end. It then fades the
        /// eye down, waits 1 s, restores the HUD, stores the played flag and reports the category.
        /// </summary>
        private IEnumerator PreFinalDialogue(Action<int> onDone)
        {
            IsPlaying = true;
            _inGameHud.SetActive(false);
            yield return new WaitForSeconds(1f);

            // First -> Effect
            var color = _mightyEyeMaterial.color;
            const float duration = 1f;
            var t = 0f;
            const float hPi = Mathf.PI/2f;
            while (t < duration)
            {
                t += Time.deltaTime;
                var progress = t/duration;
                if (progress > duration)
                    progress = 1f;
                // Alpha follows 1 - cos(p·π/2), so the fade starts slowly and speeds up: p 0.5
                // gives about 0.29 and p 1 gives 1.
                color.a = 1.0f - Mathf.Cos(progress*hPi); // hard
                _mightyEyeMaterial.color = color;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(1f);

            // Second -> Dialogue
            var dialogueDone = false;
            // The handler removes itself, so it is declared as null first to let the lambda refer
            // to it. Other dialogues that end are ignored.
            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "PreFinaleDialoque.0.0")
                    return;

                dialogueDone = true;
                DialogueSystem.Instance.DialogEnd -= onEnd;
            };

            DialogueSystem.Instance.DialogEnd += onEnd;
            // A null callback is passed; completion is detected only through DialogEnd.
            DialogueSystem.Instance.Play("PreFinaleDialoque.0.0", null);
            yield return new WaitUntil(() => dialogueDone);

            // Last -> Transition back
            t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                var progress = t/duration;
                if (progress > duration)
                    progress = 1f;
                // Alpha follows cos(p·π/2) but never drops below 0.2: p 0.5 gives about 0.71, and
                // from about p 0.87 on it stays at 0.2, so the eye remains faintly visible.
                color.a = Mathf.Max(Mathf.Cos(progress*hPi), 0.2f); // soft
                _mightyEyeMaterial.color = color;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(1f);
            _inGameHud.SetActive(true);
            IsPlaying = false;
            // The flag is written only after the whole sequence has run.
            UserManager.ActiveUser.SetInt("pre_final_dialogue_played", 1);
            onDone(_finalLevelGroupSpotButton.CategoryIdx);
        }

        /// <summary>
        /// Cancels the running tutorial only when a cleanup exists and the playing dialogue id
        /// contains "Tutorial". The intro, part 8.0, the pre-finale and the finale store no
        /// cleanup, so a right-click leaves them running.
        /// </summary>
        private void Skip()
        {
            if (_cleanUpAction == null)
                return;
            var diaId = DialogueSystem.Instance.PlayingDialogueId;
            if (string.IsNullOrEmpty(diaId) || !diaId.Contains("Tutorial"))
                return;

            // Stopping every coroutine also ends pending WithDelay and IfReturnsTrue waits, so
            // delayed steps never run. Cleanups such as those of 3.0 and 3.2 restore hidden state
            // themselves.
            this.StopAllCoroutines();
            DialogueSystem.Instance.Cancel();
            _cleanUpAction();
            TutorialCanceled();
        }

        /// <summary>
        /// Maps the current level's TutorialId to a sequence. It returns null for -1, for ids
        /// without a case, and, when nullIfAlreadyPlayed is set, for ids where played_tuts contains
        /// "." followed by the id. Part 3.1 and the map parts have no case here; they start from
        /// chain and map events.
        /// </summary>
        private Action GetTutorial(bool nullIfAlreadyPlayed = true)
        {
            var tutId = LevelManager.Instance.CurrentLevel.TutorialId;
            if (tutId == -1)
                return null; // No tutorial for this level

            if (nullIfAlreadyPlayed && UserManager.ActiveUser.HasKey("played_tuts") &&
                UserManager.ActiveUser.GetString("played_tuts", null).Contains("." + tutId))
                return null; // Tutorial already played

            switch (tutId)
            {
                case 0:
                    return Tutorial_0_0;
                case 10:
                    return Tutorial_1_0;
                case 20:
                    return Tutorial_2_0;
                case 30:
                    return Tutorial_3_0;
                case 32:
                    return Tutorial_3_2;
                case 40:
                    return Tutorial_4_0;
                case 50:
                    return Tutorial_5_0;
                case 60:
                    return Tutorial_6_0;
                case 70:
                    return Tutorial_7_0;
                case 90:
                    return Tutorial_9_0;
                case 91:
                    return Tutorial_9_1;
                case 100:
                    return Tutorial_10_0;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when no level is loaded.
        /// </summary>
        private void MarkCurrentTutorialAsPlayed()
        {
            if (LevelManager.Instance.CurrentLevel != null)
                MarkTutorialAsPlayed(LevelManager.Instance.CurrentLevel.TutorialId);
        }

        /// <summary>
        /// Appends "." and the id to played_tuts unless that text is already present; -1 is
        /// ignored. For example, an empty record becomes ".0" after id 0 and ".0.10" after id 10.
        /// </summary>
        private void MarkTutorialAsPlayed(int id)
        {
            if (id == -1)
                return;

            var played = string.Empty;
            if (UserManager.ActiveUser.HasKey("played_tuts"))
            {
                played = UserManager.ActiveUser.GetString("played_tuts", null);
                if (played.Contains("." + id))
                {
                    return;
                }
            }
            UserManager.ActiveUser.SetString("played_tuts", played + "." + id);
        }

        /// <summary>
        /// Removes every occurrence of "." and the id from played_tuts. Nothing changes when the
        /// key is missing or the id is absent; for example, ".0.30.31" with 31 becomes ".0.30".
        /// </summary>
        private void RemoveMark(int id)
        {
            if (id == -1)
                return;
            string played;
            if (!UserManager.ActiveUser.HasKey("played_tuts") ||
                !(played = UserManager.ActiveUser.GetString("played_tuts", null)).Contains("." + id))
            {
                return;
            }
            UserManager.ActiveUser.SetString("played_tuts", played.Replace("." + id, string.Empty));
        }

        #region Tutorial 9

        /// <summary>
        /// Dialogue-only tutorial: just the end handler is attached. The $$2 placeholder is filled
        /// only while this dialogue plays, and the cleanup restores input, records the level's
        /// tutorial id and detaches the handler.
        /// </summary>
        private void Tutorial_10_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onEnd = null;
            // Declared as null first so the cleanup lambda can unsubscribe it. A cleanup already
            // run or skipped leaves _cleanUpAction null, which the check covers.
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.10.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            DialogueSystem.Instance.Play("Tutorial.10.0", null);
        }

        // Tutorial.9.1
        private void Tutorial_9_1()
        {
            // Same dialogue-only pattern as 10.0, for dialogue 9.1.
            IsPlaying = true;

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.9.1")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            DialogueSystem.Instance.Play("Tutorial.9.1", null);
        }

        private void Tutorial_9_0()
        {
            // Same pattern; this dialogue's $$1 placeholder is filled by OnReplaceKeyWithText.
            IsPlaying = true;

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.9.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            DialogueSystem.Instance.Play("Tutorial.9.0", null);
        }

        #endregion

        #region Tutorial 8

        /// <summary>
        /// Map tutorial part two, started from OnAfterMapShow; IsPlaying remains as part 8.0 set
        /// it. Each shown line places hint markers on map spots, and every hidden line returns all
        /// markers to the pool.
        /// </summary>
        private void Tutorial_8_1()
        {
            Action<IDialogueEntity> onNpcShow = entity =>
            {
                var textEntity = entity as DialogueText;
                if (textEntity == null)
                {
                    Debug.Log("entity should be a DialogueText!");
                    return;
                }

                // The opening line marks all sets: the first set, each second set, the first set
                // again and each last set, so the first set carries two markers.
                if (entity.Id == "tut_8.1.00")
                {
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _firstSet.transform.position;
                    }
                    for (var i = 0; i < _secondSets.Length; i++)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _secondSets[i].transform.position;
                    }
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _firstSet.transform.position;
                    }
                    for (var i = 0; i < _lastSets.Length; i++)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _lastSets[i].transform.position;
                    }
                }
                else if (entity.Id == "tut_8.1.01")
                {
                    var hintHolder = _tutorialHintsPool.Get().transform;
                    hintHolder.position = _firstSet.transform.position;
                }
                else if (entity.Id == "tut_8.1.02")
                {
                    for (var i = 0; i < _secondSets.Length; i++)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _secondSets[i].transform.position;
                    }
                }
                else if (entity.Id == "tut_8.1.03")
                {
                    for (var i = 0; i < _lastSets.Length; i++)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _lastSets[i].transform.position;
                    }
                }
                else if (entity.Id == "tut_8.1.05")
                {
                    var hintHolder = _tutorialHintsPool.Get().transform;
                    hintHolder.position = _coulCounterCenter.position;
                }
                else if (entity.Id == "tut_8.1.06")
                {
                    for (var i = 0; i < _secondSets.Length; i++)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _secondSets[i].transform.position;

                        // catId is captured per iteration. The listener acts once: it needs
                        // WaitingForUserInput, and after the first valid click the state becomes
                        // SetChoosen and catId becomes -1, so other buttons no longer react.
                        var catId = _secondSets[i].GetComponent<LevelGroupSpotButton>().CategoryIdx;
                        UnityAction onClick = () =>
                        {
                            if (catId != -1 && _tutorial8State == Tutorial8State.WaitingForUserInput)
                            {
                                _tutorial8State = Tutorial8State.SetChoosen;

                                // Hiding the cursor before Map.Show pairs with the hide performed
                                // in OnAfterMapShow while the tutorial is active.
                                CursorState.State = CursorStateValue.Hidden;
                                Map.Map.Instance.Show(catId);
                                catId = -1;
                            }
                        };
                        _secondSets[i].GetComponent<Button>().onClick.AddListener(onClick);
                    }
                    // Switches to menu mode so the spot buttons can be clicked, then waits for the
                    // user.
                    CursorState.State = CursorStateValue.MenueMode;
                    _tutorial8State = Tutorial8State.WaitingForUserInput;
                    // The confirmation predicate turns true only after a spot click has moved the
                    // state to SetChoosen.
                    textEntity.AddConfirmation(DialogueTextState.Show, () => _tutorial8State == Tutorial8State.SetChoosen);
                }
                else if (entity.Id == "tut_8.1.08")
                {
                    _nextLevelMarker.SetActive(true);
                }
            };
            // Every hidden line returns all markers, so the markers of one line never carry over
            // to the next.
            Action<IDialogueEntity> onNpcHide = entity => { _tutorialHintsPool.StoreAll(); };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.8.1")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            // Beyond the default cleanup, the marker stays active and map_tut_played is stored.
            // The cursor goes to menu mode after DefaultCleanUp set in-game mode, and the state
            // becomes Finished so map events stop triggering part 8.
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                _nextLevelMarker.SetActive(true);
                UserManager.ActiveUser.SetInt("map_tut_played", 1);
                CursorState.State = CursorStateValue.MenueMode;
                _tutorial8State = Tutorial8State.Finished;

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            DialogueSystem.Instance.Play("Tutorial.8.1", null);
        }

        /// <summary>
        /// First map tutorial part, started from OnBeforeMapShow. The check pushed onto funcs reads
        /// done, which becomes true only when this dialogue ends. No cleanup is stored, so Skip
        /// ignores it and IsPlaying is not reset here.
        /// </summary>
        private void Tutorial_8_0(Stack<Func<bool>> funcs)
        {
            var done = false;
            funcs.Push(() => done);

            IsPlaying = true;

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.8.0")
                    return;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                done = true;
            };

            DialogueSystem.Instance.DialogEnd += onEnd;
            // The dialogue starts 0.5 s after the end handler is attached.
            WithDelay(0.5f, () => DialogueSystem.Instance.Play("Tutorial.8.0", null));
        }

        #endregion

        #region Tutorial 7

        /// <summary>
        /// Shows the demonstration cursor. Line tut_7.0.00 places markers on both score anchors and
        /// removes them when it hides.
        /// </summary>
        private void Tutorial_7_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_7.0.00")
                {
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _score0Position.position;
                    }
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = _score1Position.position;
                    }
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_7.0.00")
                    _tutorialHintsPool.StoreAll();
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.7.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                _cursorDummy.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.7.0", null);
        }

        #endregion

        #region Tutorial 6

        /// <summary>
        /// Shows the demonstration cursor. Line tut_6.0.03 marks every move position until it
        /// hides.
        /// </summary>
        private void Tutorial_6_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_6.0.03")
                {
                    foreach (var move in _movesPos)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = move.position;
                    }
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_6.0.03")
                    _tutorialHintsPool.StoreAll();
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.6.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                _cursorDummy.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.6.0", null);
        }

        #endregion

        #region Tutorial 5

        /// <summary>
        /// Places the hint-button copy at the hint button's position and activates it with the
        /// demonstration cursor. Line tut_5.0.00 adds a marker there, and the cleanup deactivates
        /// both objects.
        /// </summary>
        private void Tutorial_5_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_5.0.00")
                {
                    var hintHolder = _tutorialHintsPool.Get().transform;
                    hintHolder.position = _hintButtonCenter.position;
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_5.0.00")
                    _tutorialHintsPool.StoreAll();
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.5.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                _cursorDummy.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _hintDummyButton.gameObject.SetActive(false);
                _cleanUpAction = null;
            };

            _hintDummyButton.transform.position = _hintButtonCenter.position;
            _hintDummyButton.gameObject.SetActive(true);
            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.5.0", null);
        }

        #endregion

        #region Tutorial 4

        /// <summary>
        /// Shows the demonstration cursor. Line tut_4.0.01 marks each tile whose Number is above 1.
        /// </summary>
        private void Tutorial_4_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_4.0.01")
                {
                    foreach (var tile in PuzzleTilesContainer.Instance.PuzzleTiles)
                    {
                        // the count down does not matter yet.
                        if (tile.Number > 1)
                        {
                            var hintHolder = _tutorialHintsPool.Get().transform;
                            hintHolder.position = tile.Transform.position;
                        }
                    }
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_4.0.01")
                    _tutorialHintsPool.StoreAll();
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.4.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();
                _cursorDummy.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.4.0", null);
        }

        #endregion

        #region Tutorial 3

        private void Tutorial_3_2()
        {
            IsPlaying = true;
            // Tracks whether the level is currently hidden so the cleanup can restore it when the
            // tutorial is skipped in between.
            var levelHidden = false;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_3.2.00")
                {
                    var textEntity = entity as DialogueText;
                    if (textEntity != null)
                    {
                        var done = false;
                        WithDelay(1f,
                            () =>
                            {
                                _lensDirtServiece.Clear();
                                LevelManager.Instance.CurrentLevel.gameObject.SetActive(false);
                                _cursorDummy.Show(true);
                                levelHidden = true;
                                done = true;
                            });
                        textEntity.AddConfirmation(DialogueTextState.Hidden, () => done);
                    }
                }
                else if (entity.Id == "tut_3.2.01")
                {
                    _cursorDummy.SetColor(PuzzleTileColor.Red);
                }
                else if (entity.Id == "tut_3.2.02")
                {
                    _cursorDummy.SetColor(PuzzleTileColor.Yellow);
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_3.2.02")
                {
                    _cursorDummy.Hide();
                    var textEntity = entity as DialogueText;
                    if (textEntity != null)
                    {
                        var done = false;
                        WithDelay(0.2f,
                            () =>
                            {
                                _lensDirtServiece.Show(LevelManager.Instance.CurrentLevel);
                                LevelManager.Instance.CurrentLevel.gameObject.SetActive(true);
                                levelHidden = false;
                                done = true;
                            });
                        textEntity.AddConfirmation(DialogueTextState.Hidden, () => done);
                    }
                }
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.3.2")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();

                // Deactivation waits until the end of the frame, after Cancel has been called on
                // the cursor.
                if (levelHidden)
                {
                    _cursorDummy.Cancel();
                    AtTheEndOfFrame(() => _cursorDummy.gameObject.SetActive(false));
                    _lensDirtServiece.Show(LevelManager.Instance.CurrentLevel);
                    LevelManager.Instance.CurrentLevel.gameObject.SetActive(true);
                    levelHidden = false;
                }

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.3.2", null);
        }

        /// <summary>
        /// Started only from OnIncludedToLinearChain. Each shown line first returns all markers, so
        /// at most one of the sum and multiplier hints is visible.
        /// </summary>
        private void Tutorial_3_1()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                // rapit fire
                _tutorialHintsPool.StoreAll();

                if (entity.Id == "tut_3.1.04")
                {
                    var hintHolder = _tutorialHintsPool.Get().transform;
                    hintHolder.position = _rawScoreSumPos.position;
                }
                else if (entity.Id == "tut_3.1.05")
                {
                    var hintHolder = _tutorialHintsPool.Get().transform;
                    hintHolder.position = _rawScoreMultiplierPos.position;
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                // NoOp
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.3.1")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                // Mark 31 as done
                MarkTutorialAsPlayed(31);

                DefaultCleanUp();
                _cursorDummy.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.3.1", null);
        }

        private void Tutorial_3_0()
        {
            IsPlaying = true;
            var levelHidden = false;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_3.0.03")
                {
                    var textEntity = entity as DialogueText;
                    if (textEntity != null)
                    {
                        _lensDirtServiece.Clear();
                        LevelManager.Instance.CurrentLevel.gameObject.SetActive(false);

                        WithDelay(0.5f, () => { _cursorDummy.Show(false); });
                        levelHidden = true;
                    }
                }
                else if (entity.Id == "tut_3.0.05")
                {
                    var textEntity = entity as DialogueText;
                    if (textEntity != null)
                    {
                        _cursorDummy.ProgressBriefing();
                    }
                }
                else if (entity.Id == "tut_3.0.06")
                {
                    var textEntity = entity as DialogueText;
                    if (textEntity != null)
                    {
                        _cursorDummy.StartChargeBriefing();
                    }
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_3.0.06")
                {
                    var textEntity = entity as DialogueText;
                    if (textEntity != null)
                    {
                        // The confirmation returns true once the charge briefing is done; it then
                        // hides the cursor and restores the level 0.5 s later.
                        textEntity.AddConfirmation(DialogueTextState.Hidden, () =>
                        {
                            if (_cursorDummy.IsChargeBriefingDone)
                            {
                                WithDelay(0.5f,
                                    () =>
                                    {
                                        _lensDirtServiece.Show(LevelManager.Instance.CurrentLevel);
                                        LevelManager.Instance.CurrentLevel.gameObject.SetActive(true);
                                        levelHidden = false;
                                    });
                                _cursorDummy.Hide();
                                return true;
                            }
                            return false;
                        });
                    }
                }
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.3.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                // Mark 31 as not done
                RemoveMark(31);

                DefaultCleanUp();

                if (levelHidden)
                {
                    _cursorDummy.Cancel();
                    AtTheEndOfFrame(() => _cursorDummy.gameObject.SetActive(false));
                    _lensDirtServiece.Show(LevelManager.Instance.CurrentLevel);
                    LevelManager.Instance.CurrentLevel.gameObject.SetActive(true);
                    levelHidden = false;
                }

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            _cursorDummy.gameObject.SetActive(true);
            DialogueSystem.Instance.Play("Tutorial.3.0", null);
        }

        #endregion

        #region Tutorial 2

        /// <summary>
        /// Dialogue-only tutorial. The end handler is attached after the cleanup is assigned, so a
        /// skip can find a cleanup before the dialogue starts.
        /// </summary>
        private void Tutorial_2_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.2")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            _cleanUpAction = () =>
            {
                DefaultCleanUp();

                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };
            DialogueSystem.Instance.DialogEnd += onEnd;
            DialogueSystem.Instance.Play("Tutorial.2", null);
        }

        #endregion

        #region Tutorial 1

        /// <summary>
        /// Shows the repeat-button copy and a marker on it while line tut_1.00 is visible; the
        /// cleanup hides the copy if the tutorial is skipped during that line.
        /// </summary>
        private void Tutorial_1_0()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                if (entity.Id == "tut_1.00")
                {
                    _tutorialRepeatButtonButton.transform.position = _tutorialRepeatButtonCenter.position;
                    _tutorialRepeatButtonButton.gameObject.SetActive(true);

                    var hintHolder = _tutorialHintsPool.Get().transform;
                    hintHolder.position = _tutorialRepeatButtonCenter.position;
                }
            };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "tut_1.00")
                {
                    _tutorialRepeatButtonButton.gameObject.SetActive(false);
                    _tutorialHintsPool.StoreAll();
                }
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.1")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            _cleanUpAction = () =>
            {
                DefaultCleanUp();

                _tutorialRepeatButtonButton.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            DialogueSystem.Instance.Play("Tutorial.1", null);
        }

        #endregion

        #region Tutorial 0

        /// <summary>
        /// First gameplay tutorial: it guides the cursor to tile 0, builds a chain to tile 2 and
        /// closes it, enabling input channels one step at a time. Each step's confirmation
        /// predicate turns true only after the required player action.
        /// </summary>
        private void Tutorial_0_0()
        {
            IsPlaying = true;
            // Declared here so the cleanup can detach whichever handlers the lines assigned.
            // Removing a null or unattached delegate from a standard C# event has no effect.
            Action<PuzzleTile> onSelected = null, onIncludedToLinearChain = null;
            Action onBeginClosing = null;

            Action<IDialogueEntity> onNpcShow = entity =>
            {
                var textEntity = entity as DialogueText;
                if (textEntity == null)
                {
                    Debug.Log("entity should be a DialogueText!");
                    return;
                }

                // Every shown line first returns all markers, so hints never outlive their line.
                _tutorialHintsPool.StoreAll();
                if (entity.Id == "tut_0.00")
                {
                    // Score Hint
                    WithDelay(0.25f,
                        () =>
                        {
                            var hintHolder = _tutorialHintsPool.Get().transform;
                            hintHolder.position = _score0Position.position;
                        });
                }
                else if (entity.Id == "tut_0.01")
                {
                    // Signs hints
                    foreach (var tile in PuzzleTilesContainer.Instance.PuzzleTiles)
                    {
                        var hintHolder = _tutorialHintsPool.Get().transform;
                        hintHolder.position = tile.Transform.position;
                    }
                }
                else if (entity.Id == "tut_0.03")
                {
                    // Get Cursor over tile and wait for selection
                    var avg = 0f;
                    var near = Vector3.zero;
                    foreach (var tile in PuzzleTilesContainer.Instance.PuzzleTiles)
                    {
                        near += tile.Transform.position;
                        if (tile.Id == 0)
                        {
                            var hintHolder = _tutorialHintsPool.Get().transform;
                            hintHolder.position = tile.Transform.position;
                        }
                        avg++;
                    }
                    near /= avg;
                    var neartoneartooneart = near - new Vector3(0f, 0f, 10f);
                    {
                        neartoneartooneart.y = Cursor.Instance.Transform.position.y;
                        Cursor.Instance.Transform.position = neartoneartooneart;
                    }

                    var selected = false;
                    // Once tile 0 is selected, the handler detaches and movement is locked so the
                    // cursor stays there. Input is enabled while the primary and secondary buttons
                    // stay off.
                    onSelected = tile =>
                    {
                        selected = (tile != null) && (tile.Id == 0);
                        if (selected)
                        {
                            Cursor.Instance.SelectedPuzleTileChanged -= onSelected;
                            UserInput.PrimaryDirectionEnabled = false;
                        }
                    };
                    Cursor.Instance.SelectedPuzleTileChanged += onSelected;
                    textEntity.AddConfirmation(DialogueTextState.Show, () => selected);
                    UserInput.PrimaryButtonEnabled = false;
                    UserInput.SecondaryButtonEnabled = false;
                    UserInput.Enabled = true;
                    CursorState.State = CursorStateValue.InGameMode;
                }
                else if (entity.Id == "tut_0.04")
                {
                    // Get cursor and click / touch
                    onSelected = tile =>
                    {
                        UserInput.PrimaryButtonEnabled = (tile != null) && (tile.Id == 0);
                    };
                    Cursor.Instance.SelectedPuzleTileChanged += onSelected;

                    var included = false;
                    onIncludedToLinearChain = tile =>
                    {
                        included = tile.Id == 0;
                        if (included)
                        {
                            Cursor.Instance.SelectedPuzleTileChanged -= onSelected;
                            LinearChain.Instance.IncludedToLinearChain -= onIncludedToLinearChain;
                            UserInput.PrimaryButtonEnabled = false;
                        }
                    };
                    LinearChain.Instance.IncludedToLinearChain += onIncludedToLinearChain;
                    textEntity.AddConfirmation(DialogueTextState.Show, () => included);
                }
                else if (entity.Id == "tut_0.05")
                {
                    // Get cursor to last (while switching just back to first) and click / touch
                    textEntity.AddConfirmation(DialogueTextState.Show, () =>
                    {
                        // Movement is re-enabled after the confirmation is added. The line
                        // completes when the chain runs from tile 0 to tile 2, and movement is
                        // then locked again.
                        var done = (LinearChain.Instance.First.Id == 0) && (LinearChain.Instance.Last.Id == 2);
                        if (done)
                        {
                            UserInput.PrimaryDirectionEnabled = false;
                        }
                        return done;
                    });
                    UserInput.PrimaryDirectionEnabled = true;
                }
                else if (entity.Id == "tut_0.06")
                {
                    // Score Hint
                    WithDelay(0.25f,
                        () =>
                        {
                            var hintHolder = _tutorialHintsPool.Get().transform;
                            hintHolder.position = _score0Position.position;
                        });
                }
                else if (entity.Id == "tut_0.07")
                {
                    var closing = false;

                    // The last step enables the primary button and completes when the chain begins
                    // closing. Input is disabled and IsPlaying set to false at that moment, before
                    // the dialogue end runs the cleanup.
                    onBeginClosing = () =>
                    {
                        UserInput.Enabled = false;
                        LinearChain.Instance.BeginClosing -= onBeginClosing;
                        IsPlaying = false;
                        closing = true;
                    };
                    LinearChain.Instance.BeginClosing += onBeginClosing;
                    textEntity.AddConfirmation(DialogueTextState.Show, () => closing);
                    UserInput.PrimaryButtonEnabled = true;
                }
            };
            Action<IDialogueEntity> onNpcHide = entity => { };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Tutorial.0")
                    return;
                if (_cleanUpAction != null)
                    _cleanUpAction();
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            _cleanUpAction = () =>
            {
                DefaultCleanUp();

                Cursor.Instance.SelectedPuzleTileChanged -= onSelected;
                LinearChain.Instance.IncludedToLinearChain -= onIncludedToLinearChain;
                LinearChain.Instance.BeginClosing -= onBeginClosing;
                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                _cleanUpAction = null;
            };

            // The dialogue starts 0.5 s after all handlers are attached.
            WithDelay(0.5f, () => DialogueSystem.Instance.Play("Tutorial.0", null));
        }

        #endregion

        #region Intro

        /// <summary>
        /// Plays the intro 0.3 s after subscribing; no cleanup is stored, so Skip ignores it.
        /// Hiding intro_1.00 emits the appear effect and shows the shard 0.05 s later. The dialogue
        /// end dissolves the shard, detaches the handlers and, 0.5 s later, loads the first group's
        /// level at the soul count index, as PlayIntroduction does.
        /// </summary>
        private void Intro()
        {
            IsPlaying = true;

            Action<IDialogueEntity> onNpcShow = entity => { };
            Action<IDialogueEntity> onNpcHide = entity =>
            {
                if (entity.Id == "intro_1.00")
                {
                    EffectsCollection.Instance.SoulAppear.Emit(_whiteSoulShard.transform.position, Color.white, 1);
                    WithDelay(0.05f, () => _whiteSoulShard.gameObject.SetActive(true));
                }
            };

            Action<IDialogueEntity> onEnd = null;
            onEnd = dialogue =>
            {
                if (dialogue.Id != "Intro.1.0")
                    return;
                EffectsCollection.Instance.SoulDissolve.Emit(_whiteSoulShard.transform.position, Color.white, 1);
                _whiteSoulShard.gameObject.SetActive(false);

                DialogueSystem.Instance.NpcTextShow -= onNpcShow;
                DialogueSystem.Instance.NpcTextHide -= onNpcHide;
                DialogueSystem.Instance.DialogEnd -= onEnd;
                IsPlaying = false;
                WithDelay(0.5f,
                    () =>
                    {
                        var introGroup = Map.Map.Instance.GeneralOverview.Groups[0];
                        var levelName = introGroup.Levels[UserManager.ActiveUser.OverallSouls];
                        GlobalControl.Instance.SwitchToLevel(levelName);
                    });
            };

            DialogueSystem.Instance.NpcTextShow += onNpcShow;
            DialogueSystem.Instance.NpcTextHide += onNpcHide;
            DialogueSystem.Instance.DialogEnd += onEnd;
            WithDelay(0.3f, () => DialogueSystem.Instance.Play("Intro.1.0", null));
        }

        #endregion Intro

        #region Tutroial Helper Methods

        /// <summary>
        /// Shared reset inside every per-level cleanup: it ends playing, returns all markers, hides
        /// the skip marker and re-enables every input channel. The cursor is put in in-game mode,
        /// overriding the hidden state that IsPlaying = false just set, and the current level's
        /// tutorial id is recorded.
        /// </summary>
        private void DefaultCleanUp()
        {
            IsPlaying = false;
            _tutorialHintsPool.StoreAll();
            _skipTutorialMarker.gameObject.SetActive(false);
            UserInput.Enabled = true;
            UserInput.PrimaryButtonEnabled = true;
            UserInput.PrimaryDirectionEnabled = true;
            UserInput.SecondaryButtonEnabled = true;
            UserInput.SecondaryDirectionEnabled = true;
            CursorState.State = CursorStateValue.InGameMode;
            MarkCurrentTutorialAsPlayed();
        }

        /// <summary>
        /// Starts a coroutine that runs the action once the frame's rendering has completed. Skip's
        /// StopAllCoroutines cancels it.
        /// </summary>
        private void AtTheEndOfFrame(Action action)
        {
            StartCoroutine(ExecuteAtTheEndOfTheNextFrame(action));
        }

        /// <summary>
        /// The delay is measured in scaled Time.time, so it stretches with Time.timeScale and does
        /// not elapse while timeScale is zero.
        /// </summary>
        private void WithDelay(float delay, Action action)
        {
            StartCoroutine(ExecuteWithDelay(delay, action));
        }

        /// <summary>
        /// Polls func once per frame and runs the action on the first frame it returns true; if
        /// func never does, the coroutine waits until stopped.
        /// </summary>
        private void IfReturnsTrue(Func<bool> func, Action action)
        {
            StartCoroutine(ExecuteIfReturnsTrue(func, action));
        }

        /// <summary>
        /// Switches level and finishes on the first Level.LevelLoaded event, whichever level raised
        /// it, and then detaches the handler.
        /// </summary>
        private IEnumerator LoadAndWaitUntilIsLoaded(string levelName)
        {
            var levelLoaded = false;
            Action<Level> onLevelLoaded = level => { levelLoaded = true; };
            Level.LevelLoaded += onLevelLoaded;
            GlobalControl.Instance.SwitchToLevel(levelName);
            yield return new WaitUntil(() => levelLoaded);
            Level.LevelLoaded -= onLevelLoaded;
        }

        private IEnumerator ExecuteAtTheEndOfTheNextFrame(Action onDone)
        {
            yield return new WaitForEndOfFrame();
            onDone();
        }

        private IEnumerator ExecuteWithDelay(float delay, Action onDone)
        {
            // The deadline is fixed at start: with Time.time at 10.0 and a delay of 0.5, the
            // action runs on the first frame at or after 10.5.
            var t = Time.time + delay;
            yield return new WaitUntil(() => Time.time >= t);
            onDone();
        }

        private IEnumerator ExecuteIfReturnsTrue(Func<bool> func, Action onDone)
        {
            // WaitUntil evaluates func each frame until it returns true.
            yield return new WaitUntil(func);
            onDone();
        }

        #endregion

        #endregion
    }
}
