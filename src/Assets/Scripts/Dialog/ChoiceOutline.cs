/*
 * Relays four hide and show stages to public Action fields, so another component can react
 * whenever the matching stage method is called. A stage with no subscriber does nothing.
 */
using System;
using UnityEngine;

namespace Puzzle.Scripts.Visual.Dialog
{
    public class ChoiceOutline : MonoBehaviour
    {
        public Action OnBeginHide;
        public Action OnHideComplete;
        public Action OnPermanentHidden;
        public Action OnShowComplete;
        
        
        public void BeginHide()
        {
            OnBeginHide?.Invoke();
        }
        
        public void HideComplete()
        {
            OnHideComplete?.Invoke();
        }
        
        public void PermanentHidden()
        {
            OnPermanentHidden?.Invoke();
        }
        
        public void ShowComplete()
        {
            OnShowComplete?.Invoke();
        }
    }
}
