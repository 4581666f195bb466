/*
 * Plays the game's music, two ambient sources and a fixed set of one-shot sound effects, and
 * stores the music and effects switches per user. Callers request an effect through Play, which
 * only records a count per effect name. LateUpdate then plays each requested effect once on the
 * shared effects source at its inspector volume and empties the record, so several requests for
 * the same effect in one frame give a single playback. Awake reads both switches from the active
 * user, defaulting to on, and applies them through the property setters, which also write them
 * back and save. While effects are off, Play, StartPulseTone and StartSoulBreating do nothing, but
 * the stop methods still act.
 */
using System.Collections.Generic;
using Puzzle.Scripts.Data;
using UnityEngine;

namespace Puzzle.Scripts.Logic
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Each name is paired with exactly one clip and one volume field in LateUpdate's switch.
        /// Adding a name without a matching case means requests for it are counted but never
        /// played.
        /// </summary>
        public enum SoundEffectName
        {
            Appear,
            Cancel,
            Collected,
            CursorMoved,
            Dissolve,
            GainColorswitchPoint,
            LevelGroupChanged,
            PuzzleTileSelected,
            SelectMenueIcon,
            SelectOption,
            SelectionToColorswitchPoint,
            SoulAppear,
            SoulAppeared,
            TakeOption,
            TargetReached
        }

        /// <summary>
        /// Controlled only through MusicEnabled, which toggles both this component and its
        /// GameObject.
        /// </summary>
        [SerializeField]
        private AudioSource _mainTheme;
        /// <summary>
        /// These two sources are driven by the start and stop methods. Their GameObjects are
        /// activated on start and deactivated on stop.
        /// </summary>
        [SerializeField]
        private AudioSource _pulseTone, _soulBreating;

        [Space]
        [SerializeField]
        private AudioClip _appear;
        [Space]
        [SerializeField]
        private AudioClip _cancel;
        [Space]
        [SerializeField]
        private AudioClip _collected;
        [Space]
        [SerializeField]
        private AudioClip _cursorMoved;
        [Space]
        [SerializeField]
        private AudioClip _dissolve;
        [Space]
        [SerializeField]
        private AudioClip _gainColorswitchPoint;
        [Space]
        [SerializeField]
        private AudioClip _levelGroupChanged;
        [Space]
        [SerializeField]
        private AudioClip _puzzleTileSelected;
        [Space]
        [SerializeField]
        private AudioClip _selectMenueIcon;
        [Space]
        [SerializeField]
        private AudioClip _selectOption;
        [Space]
        [SerializeField]
        private AudioClip _selectionToColorSwitchPoint;
        [Space]
        [SerializeField]
        private AudioClip _soulAppear;
        [Space]
        [SerializeField]
        private AudioClip _soulAppeared;

        [Space]
        [SerializeField]
        private AudioClip _takeOption;
        [Space]
        [SerializeField]
        private AudioClip _targetReached;

        /// <summary>
        /// Each volume in 0..1 is passed as PlayOneShot's volume scale, so it scales the effects
        /// source's own volume rather than replacing it.
        /// </summary>
        [SerializeField]
        [Range(0,1)]
        private float _appearVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _cancelVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _collectedVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _cursorMovedVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _dissolveVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _gainColorswitchPointVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _levelGroupChangedVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _puzzleTileSelectedVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _selectMenueIconVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _selectOptionVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _selectionToColorSwitchPointVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _soulAppearVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _soulAppearedVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _takeOptionVolume = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _targetReachedVolume = 1f;
        [Space]
        private static SoundManager _instance;

        /// <summary>
        /// Taken from the AudioSource on this same GameObject in Awake. All one-shots go through
        /// it, so disabling it through SfxEnabled silences them.
        /// </summary>
        private AudioSource _sfxSource;
        /// <summary>
        /// Pending requests for the current frame, keyed by effect. Created lazily by Play and
        /// emptied at the end of each LateUpdate.
        /// </summary>
        private Dictionary<SoundEffectName, int> _playCount;

        /// <summary>
        /// In-memory copies of the stored preferences. They are set only through the property
        /// setters, and Awake initialises them the same way.
        /// </summary>
        private bool _musicOn, _sfxOn;

        /// <summary>
        /// Finds an existing component in the loaded scenes and caches it. Nothing is created here,
        /// so the result is null if no SoundManager exists.
        /// </summary>
        public static SoundManager Instance
        {
            get { return _instance ?? (_instance = FindObjectOfType<SoundManager>()); }
        }
        public bool MusicEnabled
        {
            get { return _musicOn; }
            set
            {
                // Stored as 1 or 0 under "MusicOn" and saved immediately. Awake's initial
                // assignment therefore also writes and saves the loaded value.
                UserManager.ActiveUser.SetInt("MusicOn", value ? 1 :0);
                UserManager.SaveData();

                _musicOn = value;
                _mainTheme.enabled = value;
                // Deactivating the GameObject as well as disabling the source stops the theme
                // entirely, not just its playback component.
                _mainTheme.gameObject.SetActive(value);
            }
        }
        public bool SfxEnabled
        {
            get { return _sfxOn; }
            set
            {
                UserManager.ActiveUser.SetInt("SfxOn", value ? 1 : 0);
                UserManager.SaveData();

                _sfxOn = value;
                // Only the one-shot source is disabled here. The ambient sources are instead
                // blocked by the _sfxOn checks in their start methods.
                _sfxSource.enabled = value;
            }
        }

        public void StartPulseTone()
        {
            if(!_sfxOn)
                return;

            _pulseTone.gameObject.SetActive(true);
            // The isPlaying check keeps repeated calls from restarting the tone from the
            // beginning.
            if(!_pulseTone.isPlaying)
                _pulseTone.Play();
        }
        public void StopPulseTone()
        {
            if (_pulseTone.isPlaying)
                _pulseTone.Stop();
            _pulseTone.gameObject.SetActive(false);
        }
        public void StartSoulBreating()
        {
            if(!_sfxOn)
                return;

            _soulBreating.gameObject.SetActive(true);
            // Each start resets the volume to 0.8, the same ceiling that SetSoulBreatingVolume
            // clamps to.
            _soulBreating.volume = 0.8f;
            if (!_soulBreating.isPlaying)
                _soulBreating.Play();
        }
        /// <summary>
        /// Only has an effect while the sound is playing. The value is clamped to 0..0.8, so 1.2
        /// becomes 0.8 and -0.5 becomes 0.
        /// </summary>
        public void SetSoulBreatingVolume(float value)
        {
            if (_soulBreating.isPlaying)
                _soulBreating.volume = Mathf.Clamp(value, 0f, 0.8f);    
        }
        public void StopSoulBreating()
        {
            if (_soulBreating.isPlaying)
                _soulBreating.Stop();
            _soulBreating.gameObject.SetActive(false);
        }
        /// <summary>
        /// Nothing plays here. The request is counted and LateUpdate plays it at the end of the
        /// frame, merging duplicates.
        /// </summary>
        public void Play(SoundEffectName soundEffectName)
        {
            if(!_sfxOn)
                return;
            _playCount = _playCount ?? new Dictionary<SoundEffectName, int>();
            if(!_playCount.ContainsKey(soundEffectName))
                _playCount[soundEffectName] = 0;
            _playCount[soundEffectName]++;
        }


        private void Awake()
        {
            _sfxSource = gameObject.GetComponent<AudioSource>();

            // A missing key reads as 1, so music and effects start enabled for a user with no
            // stored choice.
            MusicEnabled = UserManager.ActiveUser.GetInt("MusicOn", 1) == 1;
            SfxEnabled = UserManager.ActiveUser.GetInt("SfxOn", 1) == 1;
        }

        private void LateUpdate()
        {
            if(_playCount == null || _playCount.Count == 0)
                return;

            // Plays one shot per requested effect regardless of its count. A count of 3 for
            // Collected still plays the clip once.
            foreach (var pair in _playCount)
            {
                if(pair.Value <= 0)
                    continue;
                switch (pair.Key)
                {
                    case SoundEffectName.Appear:
                        _sfxSource.PlayOneShot(_appear, _appearVolume);
                        break;
                    case SoundEffectName.Cancel:
                        _sfxSource.PlayOneShot(_cancel, _cancelVolume);
                        break;
                    case SoundEffectName.Collected:
                        _sfxSource.PlayOneShot(_collected, _collectedVolume);
                        break;
                    case SoundEffectName.CursorMoved:
                        _sfxSource.PlayOneShot(_cursorMoved, _cursorMovedVolume);
                        break;
                    case SoundEffectName.Dissolve:
                        _sfxSource.PlayOneShot(_dissolve, _dissolveVolume);
                        break;
                    case SoundEffectName.GainColorswitchPoint:
                        _sfxSource.PlayOneShot(_gainColorswitchPoint, _gainColorswitchPointVolume);
                        break;
                    case SoundEffectName.LevelGroupChanged:
                        _sfxSource.PlayOneShot(_levelGroupChanged, _levelGroupChangedVolume);
                        break;
                    case SoundEffectName.PuzzleTileSelected:
                        _sfxSource.PlayOneShot(_puzzleTileSelected, _puzzleTileSelectedVolume);
                        break;
                    case SoundEffectName.SelectOption:
                        _sfxSource.PlayOneShot(_selectOption, _selectOptionVolume);
                        break;
                    case SoundEffectName.SelectMenueIcon:
                        _sfxSource.PlayOneShot(_selectMenueIcon, _selectMenueIconVolume);
                        break;
                    case SoundEffectName.SelectionToColorswitchPoint:
                        _sfxSource.PlayOneShot(_selectionToColorSwitchPoint, _selectionToColorSwitchPointVolume);
                        break;
                    case SoundEffectName.SoulAppear:
                        _sfxSource.PlayOneShot(_soulAppear, _soulAppearVolume);
                        break;
                    case SoundEffectName.SoulAppeared:
                        _sfxSource.PlayOneShot(_soulAppeared, _soulAppearedVolume);
                        break;
                    case SoundEffectName.TakeOption:
                        _sfxSource.PlayOneShot(_takeOption, _takeOptionVolume);
                        break;
                    case SoundEffectName.TargetReached:
                        _sfxSource.PlayOneShot(_targetReached, _targetReachedVolume);
                        break;
                }
            }
            // The clear happens after the loop because changing a dictionary while a foreach
            // enumerates it throws.
            _playCount.Clear();
        }
    }
}
