/*
 * Gives scene code one shared set of soul effects through Instance, which returns the registered
 * object or else searches the scene for one.
 */
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
    public class EffectsCollection : MonoBehaviour
    {
        public SoulEffect SoulSparcleAppear;
        public SoulEffect SoulSparcleDissolve;
        public SoulEffect SoulAppear;
        public SoulEffect SoulDissolve;

        private static EffectsCollection _effectsCollection;

        public static EffectsCollection Instance
        {
            get
            {
                if (_effectsCollection != null)
                {
                    return _effectsCollection;
                }

                return _effectsCollection = FindObjectOfType<EffectsCollection>();
            }
        }

        private void Awake()
        {
            // When a second instance wakes, the earlier registered instance's GameObject is
            // destroyed and this one does not register. The old one's OnDestroy then clears the
            // field, so the next Instance call searches the scene again.
            if (_effectsCollection != null && _effectsCollection != this)
            {
                Destroy(_effectsCollection.gameObject);
                return;
            }

            _effectsCollection = this;
        }

        private void OnDestroy()
        {
            if (_effectsCollection == this)
            {
                _effectsCollection = null;
            }
        }
    }
}
