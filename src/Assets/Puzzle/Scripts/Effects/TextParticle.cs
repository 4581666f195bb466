/*
 * Floating text effect drawn from a pool. Init stores the handle used to return it, and Text,
 * Color and Distance are set before assigning StartAt, which places the object and starts a
 * Movement that raises it by Distance. Each progress callback fades the TextMesh alpha. Each
 * FixedUpdate advances the movement and turns the text toward the main camera. When the movement
 * is done, the handler is removed and the object goes back through Store.
 */
using System;
using Assets.Puzzle.Scripts.Utility;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Effects
{
    public class TextParticle : MonoBehaviour, IPoolableGameObject
    {
        private IStorable _storable;

        public float Distance { get; set; }

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        /// <summary>
        /// Distance must be set before this, because the end point is computed from it here. The
        /// handler is added on every assignment and removed only when the movement finishes.
        /// </summary>
        public Vector3 StartAt
        {
            set
            {
                transform.position = value;

                _movement.Progress += MovementOnProgress;
                _movement.Move(transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y + Distance, transform.localPosition.z), 1);
            }
        }

        /// <summary>
        /// Only alpha changes and the current RGB is kept, so a colour set beforehand survives. For
        /// example, progress 0.25 gives alpha 0.75.
        /// </summary>
        private void MovementOnProgress(float progress)
        {
            var color = GetComponent<TextMesh>().color;
            color.a = 1 - progress;
            
            GetComponent<TextMesh>().color = color;
        }

        public string Text
        {
            set { GetComponent<TextMesh>().text = value;}
        }

        public Color Color
        {
            set { GetComponent<TextMesh>().color = value;}
        }

        private Movement _movement;
        
        protected virtual void Awake()
        {
            _movement = new Movement(transform);
        }

        protected virtual void FixedUpdate()

        {
            _movement.Update();
            
            // The text is pointed away from the camera and then its forward is flipped, so the
            // mesh reads correctly from the camera.
            transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
            transform.forward = -transform.forward;
            
            
            // Init must have run before this point, since the object is returned through the
            // stored handle.
            if (_movement.Done)
            {
                _movement.Progress -= MovementOnProgress;
                
                _storable.Store();
            }
        }
    }
}
