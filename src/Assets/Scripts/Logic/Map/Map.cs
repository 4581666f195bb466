/*
 * Loads the level map description (categories, level groups and links between groups) from a JSON
 * resource and drives the animated map screen built from it. Show and Hide start coroutines that
 * pass a stack of predicates to the Before/Map events. Each coroutine waits until every pushed
 * predicate returns true before it goes on, and it unwinds them in last-in, first-out order.
 * Within the selected group, a level unlocks once the level before it is finished. The first
 * locked level marks the next level to play, which limits what SelectLevelSpot accepts. Input and
 * the markers stay off during transitions and while a tutorial plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Puzzle.Scripts.Data;
using Puzzle.Scripts.Effects;
using Puzzle.Scripts.Menue;
using UnityEngine;
using UnityEngine.UI;
using IEnumerator = System.Collections.IEnumerator;
using WaitUntil = UnityEngine.WaitUntil;

namespace Puzzle.Scripts.Logic.Map
{
   [DisallowMultipleComponent]
   public class Map : MonoBehaviour
   {
      /// <summary>
      /// Connects one level of group A to one level of group B. The level indices are not
      /// serialized and are only filled in by Load when update is set.
      /// </summary>
      [Serializable]
      public class GroupLink
      {
         [NonSerialized]
         public int LevelIdxA;
         [NonSerialized]
         public int LevelIdxB;

         public string LevelA;
         public string LevelB;

         public string GroupIdA;
         public string GroupIdB;
      }

      [Serializable]
      public class LevelGroup
      {
         public string Cathegory;
         public string Id;
         public List<string> Levels;
         public List<string> RequiredGroups;
         public int RequiredSouls;
         public bool OnlyOnPerfect;

         public Color Color;

         [NonSerialized]
         public LevelGroupSpotButton LevelGroupSpotButton;

         /// <summary>
         /// Returns true for an empty Levels list. Otherwise every level needs recorded progress
         /// that is finished and, when perfect is requested, also has BestResult.
         /// </summary>
         public bool AllLevelsFinished(bool perfect = false)
         {
            var finished = true;

            foreach (var levelId in Levels)
            {
               var levelProgress = UserManager.ActiveUser.GetProgressForLevel(levelId);
               finished = finished && ((levelProgress != null) && levelProgress.Finished && (!perfect || levelProgress.BestResult));
            }

            return finished;
         }

         /// <summary>
         /// A group with no required groups is unlocked. Each required group that exists must be
         /// fully finished and itself unlocked, and the player must have RequiredSouls souls.
         /// </summary>
         public bool IsUnlocked()
         {
            var overview = Instance.GeneralOverview;

            if ((RequiredGroups == null) || (RequiredGroups.Count == 0))
            {
               return true;
            }

            var unlocked = true;
            foreach (var requiredGroupId in RequiredGroups)
            {
               // Required ids that match no group are skipped, so a group whose requirements all
               // fail to match counts as unlocked.
               var requiredLevelGroup = overview.Groups.Find(group => group.Id == requiredGroupId);

               if (requiredLevelGroup != null)
               {
                  unlocked &= requiredLevelGroup.AllLevelsFinished() && (RequiredSouls <= UserManager.ActiveUser.OverallSouls) && requiredLevelGroup.IsUnlocked();
               }
            }

            return unlocked;
         }

         /// <summary>
         /// True when no level of the group is finished, including when Levels is empty.
         /// </summary>
         public bool NotPlayedYet()
         {
            var notFinished = true;

            foreach (var levelId in Levels)
            {
               var levelProgress = UserManager.ActiveUser.GetProgressForLevel(levelId);
               notFinished = notFinished && ((levelProgress == null) || !levelProgress.Finished);
            }

            return notFinished;
         }
      }

      [Serializable]
      public class Overview
      {
         public List<string> Cathegories;
         public List<LevelGroup> Groups;
         public List<GroupLink> Links;
      }

      /// <summary>
      /// A Resources path without extension; Save adds the Resources folder and ".json" to write
      /// the same asset.
      /// </summary>
      private static string _mapFilePath = "LevelData/map";
      private static Map _instance;

      /// <summary>
      /// Subscribers may push predicates onto the stack; the showing and hiding coroutines wait on
      /// each one before moving to the next phase.
      /// </summary>
      public event Action<Stack<Func<bool>>> BeforeMapShow = stack => { };
      public event Action<Stack<Func<bool>>> BeforeMapHide = stack => { };

      public event Action<Stack<Func<bool>>> MapShow = stack => { };
      public event Action<Stack<Func<bool>>> MapHide = stack => { };

      public event Action AfterMapShow = () => { };
      public event Action AfterMapHide = () => { };

      public static Map Instance { get { return _instance ?? (_instance = FindObjectOfType<Map>()); } }

      [SerializeField]
      private GameObject _levelGroupsRoot;
      [SerializeField]
      private GameObject _levelsRoot;
      [SerializeField]
      private FluffyUnderware.Curvy.CurvyUISpline _levelsSpline;
      [SerializeField]
      private PhaseBlend _phaseBlend;
      [SerializeField]
      private GameObject _selectedCathegoryMarker;
      [SerializeField]
      private Animator _selectCathegoryMarker;
      [SerializeField]
      private Animator _selectedLevelMarker;
      [SerializeField]
      private GameObject _nextLevelToPlayMarker;
      [SerializeField]
      private Material _mightyEyeMaterial;

      private Overview _overview;
      private LevelGroup _selectedLevelGroup;
      private Queue<LevelSpotButton> _activeLevelSpotButtons;

      private int _selectedLevelGroupIdx;
      private int _nextLevelToPlay;
      private bool _visible;
      private bool _showNextLevelToPlayMarker;
      private bool _inputEnabled;
      private bool _markerState;

      public Overview GeneralOverview { get { return _overview; } }

      public GameObject LevelGroupsRoot { get { return _levelGroupsRoot; } }
      public GameObject LevelsRoot { get { return _levelsRoot; } }
      public FluffyUnderware.Curvy.CurvyUISpline LevelsSpline { get { return _levelsSpline; } }

      /// <summary>
      /// Reports false while a tutorial plays, whatever value was last set.
      /// </summary>
      public bool InputEnabled { get { return _inputEnabled && !Tutorials.Instance.IsPlaying; } private set { _inputEnabled = value; } }


      private Vector3 _selectedCathegoryMarkerStartPosition;

      /// <summary>
      /// Stores the requested state so OnTutorialEnded can reapply it, but a playing tutorial
      /// forces both markers off.
      /// </summary>
      private bool EnableMarker
      {
         set
         {
            _markerState = value;
            value = value && !Tutorials.Instance.IsPlaying;
            _nextLevelToPlayMarker.SetActive(value && _showNextLevelToPlayMarker);
            _selectedCathegoryMarker.SetActive(value);

            if (!value && _selectCathegoryMarker.gameObject.activeInHierarchy)
            {
               _selectCathegoryMarker.SetBool("Visible", false);
            }
         }
      }

      /// <summary>
      /// A missing or empty asset gives an Overview with an empty Groups list and null Categories
      /// and Links.
      /// </summary>
      public static Overview Load(bool update = false)
      {
         var mapAsset = Resources.Load<TextAsset>(_mapFilePath);
         // With update set, the links are rebuilt against the current groups and then written back
         // with Save.
         var overview = ((mapAsset != null) && !string.IsNullOrEmpty(mapAsset.text)) ? JsonUtility.FromJson<Overview>(mapAsset.text) : new Overview {Groups = new List<LevelGroup>()};

         if (update)
         {
            foreach (var levelGroupA in overview.Groups)
            {
               // For each requirement pair that both exist, an existing link gets its level
               // indices refreshed. A missing link is created between the first levels of both
               // groups, but only if both have levels.
               foreach (var levelGroupBId in levelGroupA.RequiredGroups)
               {
                  var levelGroupB = overview.Groups.Find(group => group.Id == levelGroupBId);
                  if (levelGroupB == null)
                  {
                     continue;
                  }
                  var link = overview.Links.Find(l => ((l.GroupIdA == levelGroupA.Id) && (l.GroupIdB == levelGroupBId)));
                  if (link == null)
                  {
                     if ((levelGroupA.Levels.Count > 0) && (levelGroupB.Levels.Count > 0))
                     {
                        link = new GroupLink {GroupIdA        = levelGroupA.Id, GroupIdB = levelGroupBId, LevelA                 = levelGroupA.Levels[0],
                                              LevelB          = levelGroupB.Levels[0], LevelIdxA = 0, LevelIdxB            = 0};
                        overview.Links.Add(link);
                     }
                  }
                  else
                  {
                     // IndexOf gives -1 when the linked level is no longer in its group; the pass
                     // below removes such links.
                     link.LevelIdxA = levelGroupA.Levels.IndexOf(link.LevelA);
                     link.LevelIdxB = levelGroupB.Levels.IndexOf(link.LevelB);
                  }
               }
            }

            // Walks backwards so that RemoveAt does not shift links that have not been checked
            // yet.
            for (var i = overview.Links.Count - 1; i >= 0; i--)
            {
               var link = overview.Links[i];

               var groupA = overview.Groups.Find(group => group.Id == link.GroupIdA);
               var groupB = overview.Groups.Find(group => group.Id == link.GroupIdB);
               if ((groupA == null) || (groupB == null))
               {
                  overview.Links.RemoveAt(i);
               }
               else if (!groupA.Levels.Contains(link.LevelA) || !groupB.Levels.Contains(link.LevelB))
               {
                  overview.Links.RemoveAt(i);
               }
            }

            Save(overview);
         }

         return overview;
      }

      public static void Save(Overview overview)
      {
         File.WriteAllText("Assets/Puzzle/Resources/" + _mapFilePath + ".json", JsonUtility.ToJson(overview));
      }

      /// <summary>
      /// An idx of -1 means showing the group selected last. A call for the group already on
      /// screen, or on a map without groups, is ignored.
      /// </summary>
      public void Show(int idx, Action onDone = null)
      {
         Init();
         if ((_visible && (_selectedLevelGroupIdx == idx)) || ((_overview.Groups == null) || (_overview.Groups.Count < 1)))
         {
            return;
         }

         if (idx == -1)
         {
            idx = _selectedLevelGroupIdx;
         }
         else
         {
            _selectedLevelGroupIdx = idx;
         }

         // On a first show, every group spot is switched off before the object activates;
         // BeginToShow switches them on again.
         if (!_visible)
         {
            var rootTransform = _levelGroupsRoot.transform;
            for (var i = 0; i < rootTransform.childCount; i++)
            {
               rootTransform.GetChild(i).gameObject.SetActive(false);
            }

            gameObject.SetActive(true);
         }

         // Input and markers stay off until SwitchToLevelGroup finishes the transition.
         InputEnabled = false;
         EnableMarker = false;


         StartCoroutine(BeginToShow(idx, onDone));
      }

      /// <summary>
      /// When the map is visible, onDone runs after the hide animation. Otherwise the object is
      /// deactivated and onDone runs at once.
      /// </summary>
      public void Hide(Action onDone)
      {
         Init();
         if (_visible)
         {
            EnableMarker = false;
            _selectCathegoryMarker.SetBool("Visible", false);
            _selectedLevelMarker.SetBool("Visible", false);
            _selectedCathegoryMarker.SetActive(false);
            StartCoroutine(HideMap(onDone));
            return;
         }

         gameObject.SetActive(false);
         if (onDone != null)
         {
            onDone();
         }
      }

      /// <summary>
      /// Unity also calls Reset in the editor, so the isPlaying check keeps this from touching
      /// state outside play mode.
      /// </summary>
      public void Reset()
      {
         if (!Application.isPlaying)
         {
            return;
         }
         Init();

         _selectedLevelGroupIdx = -1;
         _selectedCathegoryMarker.transform.position = _selectedCathegoryMarkerStartPosition;
      }

      /// <summary>
      /// Runs the before-hide handshake, turns off the group spots, runs the map-hide handshake,
      /// then hides the level buttons. It waits half a second before AfterMapHide and deactivation.
      /// </summary>
      private IEnumerator HideMap(Action onDone)
      {
         var stack = new Stack<Func<bool>>();
         BeforeMapHide(stack);
         while (stack.Count > 0)
         {
            yield return new WaitUntil(() => stack.Peek()());
            stack.Pop();
         }

         yield return new WaitForEndOfFrame();

         var rootTransform = _levelGroupsRoot.transform;
         for (var i = 0; i < rootTransform.childCount; i++)
         {
            _levelGroupsRoot.transform.GetChild(i).gameObject.SetActive(false);
         }

         // Reuses the stack, which is empty here because the first loop popped every predicate.
         MapHide(stack);
         while (stack.Count > 0)
         {
            yield return new WaitUntil(() => stack.Peek()());
            stack.Pop();
         }

         foreach (var levelSpotButton in _activeLevelSpotButtons)
         {
            levelSpotButton.Hide(0f);
         }

         yield return new WaitForSeconds(0.5f);
         AfterMapHide();
         gameObject.SetActive(false);
         _visible = false;

         if (onDone != null)
         {
            onDone();
         }
      }

      /// <summary>
      /// Hides the buttons of the group shown so far and deactivates it half a second later, then
      /// continues with nextRoutine.
      /// </summary>
      private IEnumerator CleanUpPreviousMapView(IEnumerator nextRoutine)
      {
         if (_selectedLevelGroup != null)
         {
            // Each group's levels live under a child of _levelsRoot named after the group's Id.
            var lgGo = _levelsRoot.transform.Find(_selectedLevelGroup.Id).gameObject;
            var lgTransform = lgGo.transform;
            for (var i = 0; i < lgTransform.childCount; i++)
            {
               lgTransform.GetChild(i).GetComponent<LevelSpotButton>().Hide(0f);
            }

            yield return new WaitForSeconds(0.5f);
            lgGo.SetActive(false);
         }

         yield return nextRoutine;
      }

      /// <summary>
      /// Runs the before-show handshake, then refreshes every group spot and places the category
      /// marker. It opens the new group either directly on a first show or after cleaning up the
      /// previous one.
      /// </summary>
      private IEnumerator BeginToShow(int idx, Action onDone)
      {
         var stack = new Stack<Func<bool>>();
         BeforeMapShow(stack);
         while (stack.Count > 0)
         {
            yield return new WaitUntil(() => stack.Peek()());
            stack.Pop();
         }

         var rootTransform = _levelGroupsRoot.transform;
         for (var i = 0; i < rootTransform.childCount; i++)
         {
            var g = rootTransform.GetChild(i);
            g.gameObject.SetActive(true);
            // Child i is paired with Groups[i], so the group spots must follow the order of the
            // groups in the map data.
            g.GetComponent<LevelGroupSpotButton>().UpdateState(_overview.Groups[i]);

            if (idx == i)
            {
               _selectedCathegoryMarker.transform.position = g.position;
            }
         }

         if (!_visible)
         {
            rootTransform = _levelsRoot.transform;
            for (var i = 0; i < rootTransform.childCount; i++)
            {
               rootTransform.GetChild(i).gameObject.SetActive(false);
            }

            _selectedCathegoryMarker.SetActive(true);

            yield return IitializeNewMapView(idx, onDone);
         }
         else
         {
            yield return CleanUpPreviousMapView(IitializeNewMapView(idx, onDone));
         }

         ApplyColorToTheFinalBackground();
      }

      /// <summary>
      /// Sets up the buttons of the chosen group, finds the next level to play and, on a first show
      /// only, runs the map-show handshake.
      /// </summary>
      private IEnumerator IitializeNewMapView(int idx, Action onDone)
      {
         // Out-of-range indices are clamped; with 5 groups, an idx of 9 shows group 4.
         _selectedLevelGroup = _overview.Groups[Mathf.Clamp(idx, 0, _overview.Groups.Count - 1)];
         var levelGroup = _levelsRoot.transform.Find(_selectedLevelGroup.Id).gameObject;

         ILevelProgress previousLevelProgress = null;
         LevelSpotButton previousButton = null;
         var previousLockState = false;
         var allUnlocked = true;
         _nextLevelToPlay = -1;
         _showNextLevelToPlayMarker = false;
         _activeLevelSpotButtons = _activeLevelSpotButtons ?? new Queue<LevelSpotButton>();
         _activeLevelSpotButtons.Clear();

         var levelGroupTransform = levelGroup.transform;
         for (var i = 0; i < levelGroupTransform.childCount; i++)
         {
            var button = levelGroupTransform.GetChild(i).GetComponent<LevelSpotButton>();
            var levelProgress = UserManager.ActiveUser.GetProgressForLevel(button.LevelName);

            // Only the first level and levels whose previous level is finished are unlocked.
            var unlocked = (i == 0) || ((previousLevelProgress != null) && previousLevelProgress.Finished);
            allUnlocked = allUnlocked && unlocked;

            button.GetComponent<Button>().interactable = unlocked;
            button.UpdateState(levelProgress);

            previousLevelProgress = levelProgress;

            // The first locked level after an unlocked one puts the marker on that unlocked level.
            // With A finished and B not, C is locked, the marker goes to B and _nextLevelToPlay
            // becomes 1. If every level is unlocked, no marker shows and the value stays -1.
            if ((previousButton != null) && !unlocked && previousLockState)
            {
               _nextLevelToPlayMarker.transform.position = previousButton.transform.position;
               _showNextLevelToPlayMarker = true;
               _nextLevelToPlay = i - 1;
            }

            previousButton = button;
            previousLockState = unlocked;

            _activeLevelSpotButtons.Enqueue(button);
         }

         if (!_visible)
         {
            yield return new WaitForEndOfFrame();

            var stack = new Stack<Func<bool>>();
            MapShow(stack);
            while (stack.Count > 0)
            {
               yield return new WaitUntil(() => stack.Peek()());
               stack.Pop();
            }
         }

         yield return SwitchToLevelGroup(levelGroup, onDone);
      }

      private IEnumerator SwitchToLevelGroup(GameObject levelGroup, Action onDone)
      {
         // Waits for the category blend only when SwitchTo reports a change.
         if (_phaseBlend.SwitchTo(_selectedLevelGroup.Cathegory))
         {
            yield return new WaitForSeconds(0.5f);
         }

         levelGroup.SetActive(true);

         var i = 0f;
         foreach (var levelSpotButton in _activeLevelSpotButtons)
         {
            // On a first show all buttons appear at once. Afterwards they are staggered by their
            // share of the count; four buttons get 0, 0.25, 0.5 and 0.75.
            levelSpotButton.Show(_visible ? i++ / _activeLevelSpotButtons.Count : 0f);
         }

         AfterMapShow();

         yield return new WaitForSeconds(0.5f);

         // A spot selected while input was off was ignored by SelectCategorySpot, so it is
         // replayed here once input is back.
         EnableMarker = true;
         InputEnabled = true;

         var levelGroupsRootTransform = _levelGroupsRoot.transform;
         for (var j = 0; j < levelGroupsRootTransform.childCount; j++)
         {
            var child = levelGroupsRootTransform.GetChild(j).GetComponent<LevelGroupSpotButton>();
            if (child.IsSelected)
            {
               SelectCategorySpot(child.CategoryIdx, child.transform);
            }
         }

         // _visible changes only at the end, so the staggering above and CleanUpPreviousMapView
         // still see the state from before this show.
         _visible = true;

         if (onDone != null)
         {
            onDone();
         }
      }

      /// <summary>
      /// Does nothing while input is off, for the group already shown, or for a locked group.
      /// </summary>
      public void SelectCategorySpot(int idx, Transform categorySpotTransform)
      {
         if (!InputEnabled)
         {
            return;
         }

         var levelGroup = _overview.Groups[Mathf.Clamp(idx, 0, _overview.Groups.Count - 1)];

         if ((_selectedLevelGroupIdx == idx) || (!levelGroup.IsUnlocked()))
         {
            return;
         }

         _selectCathegoryMarker.SetBool("Visible", true);

         _selectCathegoryMarker.transform.position = categorySpotTransform.position;
         SoundManager.Instance.Play(SoundManager.SoundEffectName.SelectOption);
      }

      public void DeselectCategorySpot(Transform categorySpotTransform)
      {
         if (!InputEnabled)
         {
            return;
         }


         // Hides the marker only if it still sits on this spot, so leaving one spot does not hide
         // a marker that has moved to another.
         if (_selectCathegoryMarker.transform.position == categorySpotTransform.position)
         {
            _selectCathegoryMarker.SetBool("Visible", false);
         }
      }

      public void SelectLevelSpot(int idx, Transform levelSpotTransform)
      {
         // Blocks levels past the next level to play; with _nextLevelToPlay 1, idx 2 is ignored,
         // while -1 sets no limit.
         if (!InputEnabled || ((_nextLevelToPlay >= 0) && (_nextLevelToPlay < idx)))
         {
            return;
         }

         _selectedLevelMarker.SetBool("Visible", true);

         _selectedLevelMarker.transform.position = levelSpotTransform.position;
         SoundManager.Instance.Play(SoundManager.SoundEffectName.SelectOption);
      }

      public void DeselectLevelSpot(Transform levelSpotTransform)
      {
         if (!InputEnabled)
         {
            return;
         }

         if (_selectedLevelMarker.transform.position == levelSpotTransform.position)
         {
            _selectedLevelMarker.SetBool("Visible", false);
         }
      }

      /// <summary>
      /// Keeps only the first Map, subscribes to the tutorial and phase-blend events, and records
      /// the marker's start position for Reset.
      /// </summary>
      private void Awake()
      {
         if ((_instance != null) && (_instance != this))
         {
            Destroy(gameObject);
            return;
         }
         _instance = this;

         Init();

         _selectedLevelGroupIdx = -1;
         GetComponentInParent<Canvas>().enabled = true;
         Tutorials.Instance.TutorialEnded += OnTutorialEnded;
         Tutorials.Instance.TutorialCanceled += OnTutorialEnded;
         _phaseBlend.HailTheDarkness += ApplyColorToTheFinalBackground;

         _selectedCathegoryMarkerStartPosition = _selectedCathegoryMarker.transform.position;
      }

      private void ApplyColorToTheFinalBackground()
      {
         var color = _mightyEyeMaterial.color;
         // Group indices below 7, including -1, leave the material fully transparent; the others
         // get an alpha of 0.2.
         color.a = _selectedLevelGroupIdx < 7 ? 0f : 0.2f;
         _mightyEyeMaterial.color = color;
      }

      private void OnTutorialEnded()
      {
         EnableMarker = _markerState;
      }

      /// <summary>
      /// Loads the map data once and without update, so no links are rebuilt and nothing is saved.
      /// </summary>
      private void Init()
      {
         if (_overview != null)
         {
            return;
         }

         _overview = Load();
      }
   }
}
