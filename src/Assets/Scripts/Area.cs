/*
 * Keeps one scene-wide Area that exposes a serialized 2D extent and draws it in the editor as a
 * flat cyan box on the XZ plane. Instance falls back to a scene search when Awake has not
 * registered one yet.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Puzzle.Scripts.Visual
{
    public class Area : MonoBehaviour
    {
        private static Area _area;
        
        [SerializeField] private Vector2 _range;

        [CanBeNull]
        public static Area Instance
        {
            get
            {
                // The search result is cached, so later reads skip it until OnDestroy clears the
                // field.
                return _area ??= FindObjectOfType<Area>();
            }
        }

        public Vector2 Range => _range;
        
        private void Awake()
        {
            // A second Area destroys its whole GameObject, so the first one registered stays the
            // instance.
            if (_area != null && _area != this)
            {
                Destroy(gameObject);
                return;
            }

            _area = this;
        }
        
        private void OnDestroy()
        {
            if (_area == this)
            {
                _area = null;
            }
        }
        
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            
            // Range.x spans world X and Range.y spans world Z, with zero height.
            Gizmos.DrawWireCube(transform.position, new Vector3(_range.x, 0, _range.y));
        }
    }
}
