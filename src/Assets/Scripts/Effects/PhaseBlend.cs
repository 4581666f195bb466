/*
 * Switches the level-category background. Each switch call records a target category, fires the
 * animator's Play trigger and plays a sound. It returns false when that category is already the
 * selected one. Switch and EmitParticles have no caller in this class. Once Switch runs, the
 * Cathegory setter commits the target, activates only the matching background, clears the trigger
 * and raises HailTheDarkness.
 */
using System;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Effects
{
    public class PhaseBlend : MonoBehaviour
    {
        #region Inspector

        [ Header("Backgrounds") ] [SerializeField]
        private GameObject _basic;

        [ SerializeField ] private GameObject _universal;
        [ SerializeField ] private GameObject _undefined;
        [ SerializeField ] private GameObject _mixed;

        [ Header("Particles") ] [ SerializeField ] private ParticleSystem _blackPartciles;

        #endregion Inspector

        /// <summary>
        /// The empty initial handler lets the setter invoke the event without a null check.
        /// </summary>
        public event Action HailTheDarkness = () => { };

        private Animator _animator;
        
        /// <summary>
        /// The selected category is what is currently shown. The target stays pending until Switch
        /// applies it.
        /// </summary>
        private LevelCathegory _selectedCathegory;
        private LevelCathegory _targetCathegory;
        
        public bool SwitchToBasic()
        {
            // The check is against the selected category, not the target, so calling again during
            // a transition re-fires Play.
            if (_selectedCathegory == LevelCathegory.Basic) return false;
            
            _targetCathegory = LevelCathegory.Basic;
            _animator.SetTrigger("Play");
            
            SoundManager.Instance.Play(SoundManager.SoundEffectName.LevelGroupChanged);
            
            return true;
        }

        public bool SwitchToUniversal()
        {
            if (_selectedCathegory == LevelCathegory.Universal) return false;
            
            _targetCathegory = LevelCathegory.Universal;
            _animator.SetTrigger("Play");
            SoundManager.Instance.Play(SoundManager.SoundEffectName.LevelGroupChanged);
            return true;
        }
	    public bool SwitchToUndefined()
	    {
		    if (_selectedCathegory == LevelCathegory.Undefined) return false;
            
		    _targetCathegory = LevelCathegory.Undefined;
		    _animator.SetTrigger("Play");
            
		    SoundManager.Instance.Play(SoundManager.SoundEffectName.LevelGroupChanged);
            
		    return true;
	    }
	    
	    public bool SwitchToMixed()
	    {
		    if (_selectedCathegory == LevelCathegory.Mixed) return false;
            
		    _targetCathegory = LevelCathegory.Mixed;
		    _animator.SetTrigger("Play");
            
		    SoundManager.Instance.Play(SoundManager.SoundEffectName.LevelGroupChanged);
            
		    return true;
	    }

        /// <summary>
        /// The string "Basis" maps to Basic and "Mix" to Mixed. Any other unknown string stays
        /// None, and once applied, None deactivates all four backgrounds.
        /// </summary>
        public bool SwitchTo(string cathegory)
        {
            var cathegoryEnum = LevelCathegory.None;
            
            if(cathegory == "Basis")
                cathegoryEnum = LevelCathegory.Basic;
            else if(cathegory == "Universal")
                cathegoryEnum = LevelCathegory.Universal;
            else if(cathegory == "Undefined")
                cathegoryEnum = LevelCathegory.Undefined;
            else if(cathegory == "Mix")
                cathegoryEnum = LevelCathegory.Mixed;
	        
		    if (_selectedCathegory == cathegoryEnum) return false;
            
		    _targetCathegory = cathegoryEnum;
		    _animator.SetTrigger("Play");
            
		    SoundManager.Instance.Play(SoundManager.SoundEffectName.LevelGroupChanged);
            
		    return true;
        }


        private LevelCathegory Cathegory
        {
            set
            {
                // This is taken from the target rather than value. The two are equal when reached
                // through Switch.
                _selectedCathegory = _targetCathegory;
                
                _basic.SetActive(value == LevelCathegory.Basic);
                _universal.SetActive(value == LevelCathegory.Universal);
		        _undefined.SetActive(value == LevelCathegory.Undefined);
		        _mixed.SetActive(value == LevelCathegory.Mixed);

                // Any Play trigger set again while the transition was running is dropped here.
                _animator.ResetTrigger("Play");

                HailTheDarkness();
            }
        }

        private void Awake()
        {
            _animator = GetComponent<Animator>();

            // Starting on Basic means SwitchToBasic returns false until another category has been
            // applied.
            _selectedCathegory = _targetCathegory = LevelCathegory.Basic;
        }

        private void Switch()
        {
            Cathegory = _targetCathegory;
        }

        private void EmitParticles()
        {
            _blackPartciles.Play();
        }
    }
}
