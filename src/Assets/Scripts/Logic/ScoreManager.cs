using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Visual;
using UnityEngine;

namespace Puzzle.Scripts.Logic
{
    public class ScoreManager : MonoBehaviour
    {
        private static ScoreManager _scoreManager;
        [SerializeField]
        private ParticleSystem _lastEnergySparcle;
        [SerializeField]
        private GameObject _progressDisplayGameObject;
        private Transform _lastEnergySparcleTransform;

        private IProgressDsplay _progressDisplay;
        private int _score;
        private int _minScore;
        private int _maxScore;
        private int _multiplier;
        private int _previewNumberSum;


        public static ScoreManager Instance
        {
            get
            {
                if(_scoreManager != null)
                    return _scoreManager;
                var manager = FindObjectOfType<ScoreManager>() ?? new GameObject(typeof(ScoreManager).Name + " (Singleton)").AddComponent<ScoreManager>();
                return _scoreManager ?? (_scoreManager = manager);
            }
        }

        public int Score
        {
            get { return _score; }
            set
            {
                _score = value;
                ProgressDisplay.FixScore = value;
            }
        }
        public int MinScore
        {
            get { return _minScore; }
            set
            {
                _minScore = value;
                ProgressDisplay.MinScore = value;
            }
        }
        public int MaxScore
        {
            get { return _maxScore; }
            set
            {
                _maxScore = value;
                ProgressDisplay.MaxScore = value;
            }
        }
        public int Multiplier
        {
            get { return _multiplier; }
            set
            {
                if (value < 1)
                {
                    value = 1;
                    Debug.LogWarning("Multiplayer was lower than 1.Reset to 1.");
                }
                _multiplier = value;
                ProgressDisplay.Multiplier = value;
            }
        }
        public int PreviewNumberSum
        {
            get { return _previewNumberSum; }
            set
            {
                _previewNumberSum = value;
                ProgressDisplay.ScorePreview = _previewNumberSum;
            }
        }

        private IProgressDsplay ProgressDisplay
        {
            get
            {
                return _progressDisplay ?? (_progressDisplay = _progressDisplayGameObject.GetComponent<IProgressDsplay>());
            }
        }

        public void Switched(PuzzleTile puzzleTile)
        {
            IncreaseScoreOf(puzzleTile);

            _lastEnergySparcleTransform.position = puzzleTile.Transform.position;
            _lastEnergySparcle.Emit(1);
        }

        public void Clear()
        {
            Multiplier = 1;
            _score = 0;
            _previewNumberSum = 0;
            ProgressDisplay.FixScore = 0;
            ProgressDisplay.ScorePreview = 0;
        }

        private void Awake()
        {
            #if UNITY_EDITOR
            if (!Application.isPlaying)
                return;
            #endif
            if (_scoreManager == null)
                _scoreManager = this;

            _lastEnergySparcleTransform = _lastEnergySparcle.transform;
            PulseWaveManager.Instance.WaveFinishedBy += OnWaveFinishedBy;
            Clear();
        }

        private int IncreaseScoreOf(PuzzleTile puzzleTile)
        {
            var score = puzzleTile.Number*_multiplier;
            _score += score;
            return score;
        }

        private void OnWaveFinishedBy(int id, PuzzleTile puzzleTile)
        {
            ProgressDisplay.FixScore = _score;
            _previewNumberSum = 0;
            ProgressDisplay.ScorePreview = 0;
            Multiplier = 1;
        }
    }
}
