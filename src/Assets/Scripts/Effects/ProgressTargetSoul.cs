/*
 * Shows or hides a soul marker on a UI canvas, emitting appear or dissolve particles at
 * _targetPosition through EffectsCollection.
 */
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
    public class ProgressTargetSoul : MonoBehaviour
    {
        [ SerializeField ] private Transform _targetPosition;

        public void Show(Vector2 position)
        {
            // When the marker is already visible, neither its position nor the particles are
            // updated.
            if (gameObject.activeInHierarchy) return;
		
            GetComponent<RectTransform>().anchoredPosition = position;		
            gameObject.SetActive(true);
            
            EffectsCollection.Instance.SoulAppear.Emit(_targetPosition.position, Color.white, 1);
        }
        
        public void Hide(bool withoutParticles = false)
        {
            // When it is already hidden nothing happens. Passing true for withoutParticles hides
            // it with no dissolve burst.
            if (!gameObject.activeInHierarchy) return;

            if (!withoutParticles)
                EffectsCollection.Instance.SoulDissolve.Emit(_targetPosition.position, Color.white, 1);
            
            gameObject.SetActive(false);
        }
    }
}
