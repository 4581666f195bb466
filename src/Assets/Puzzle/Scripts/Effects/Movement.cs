/*
 * Moves a Transform's local position from a start point to an end point over a set duration on an
 * ease-out curve, reporting progress through an event. Nothing drives it on its own: the owner
 * must call Update every frame after Move, MoveTo or Reset.
 */
using System;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Effects
{
    public class Movement
    {
        private readonly Transform _target;
        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private float _duration;
        private float _time;
        private bool _done;

        public event Action<float> Progress = value => { };

        public Movement(Transform target)
        {
            _target = target;
            _done = true;
        }
        
        public bool Done
        {
            get { return _done; }
        }

        /// <summary>
        /// Restarts the timing with the previous endpoints and duration.
        /// </summary>
        public void Reset()
        {
            _time = 0;
            _done = false;
        }

        public void Move(Vector3 fromPosition, Vector3 toPosition, float duration)
        {
            _startPosition = fromPosition;
            _endPosition = toPosition;
            _duration = duration;
            _time = 0;
            _done = false;

            Progress(0f);
        }

        public void MoveTo(Vector3 position, float duration)
        {
            _startPosition = _target.localPosition;
            _endPosition = position;
            _duration = duration;
            _time = 0;
            _done = false;

            Progress(0f);
        }

        public void Update()
        {
            if (_done)
            {
                return;
            }

            _time += Time.deltaTime;

            if (_time >= _duration)
            {
                Progress(1f);
                _target.localPosition = _endPosition;
                _done = true;
                return;
            }

            // sin(t·π/(2·duration)) rises from 0 to 1, quickly at first and then slowly; at half
            // the duration it is about 0.71. Progress receives this eased value, and exactly 1 on
            // the final step.
            var value = Mathf.Sin(_time * Mathf.PI / (_duration * 2));
            _target.localPosition = Vector3.Lerp(_startPosition, _endPosition, value);
            Progress(value);
        }
    }
}
