/*
 * Animates a UI image as a spinning, pulsing glow. Each frame the RectTransform is tilted and
 * turned by an accumulated angle, and the alpha oscillates through Remap with the two inspector
 * limits.
 */
using Assets.Puzzle.Scripts.Utility.Types;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace Puzzle.Scripts.Effects
{
    [RequireComponent (typeof (RectTransform))]
    [RequireComponent (typeof (Image))]
    public class SoulLight : MonoBehaviour
    {
        [ SerializeField ] private float _speed;
        [ SerializeField ] [ Range (0, 1) ] private float _minAlpha;
        [ SerializeField ] [ Range (0, 1) ] private float _maxAlpha = 1;
        [ SerializeField ] [ UnityEngine.PostProcessing.Min (0) ] private float _alphaSwitchSpeed;

        private RectTransform _rectTransform;
        private Image _image;
        
        private float _angle;

        private Color _color;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();
            
            // Alpha is overwritten every frame and RGB stays white, whatever colour the Image had
            // in the inspector.
            _color = Color.white;
        }

        private void Update()
        {
            _angle += _speed * Time.deltaTime;
            
            // The image is first laid flat by 90° about X, then spun by _angle about its own Z
            // axis.
            _rectTransform.rotation = Quaternion.AngleAxis(90, Vector3.right) * Quaternion.AngleAxis(_angle, Vector3.forward);
            
            // The value 1 − |sin| runs 1 → 0 → 1 with period π / _alphaSwitchSpeed. When Time.time
            // × speed = π/2 it is 0, and with speed 0 it stays at 1.
            _color.a = (1f - Mathf.Abs(Mathf.Sin(Time.time * _alphaSwitchSpeed))).Remap(0, 1, _minAlpha, _maxAlpha);
            
            _image.color = _color;
        }
    }
}
