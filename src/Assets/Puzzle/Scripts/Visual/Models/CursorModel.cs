/*
 * Drives the on-screen puzzle cursor. Each LateUpdate it points a direction marker along the
 * cursor's movement, keeps one pooled triangle aimed at each selectable or highlighted tile, and
 * places a radial progress image over the tile being selected. Linear-chain events drive a ring of
 * six slots and a counter of color changes, animated by staggered coroutines that share _fraction,
 * _fractionImage and _color. The cursor state and the input type decide, through UpdateVisibility
 * and ShowFullView, which of the full view, mouse pointer and mouse cursor objects are active.
 * Start's handlers depend on the lists, pool and transforms that Awake creates.
 */
namespace Puzzle.Scripts.Visual.Models
{
    using Assets.Puzzle.Scripts.Utility;
    using Puzzle.Scripts.Logic;
    using Puzzle.Scripts.Utility.Pool;
    using Puzzle.Scripts.Utility.UserInput;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Cursor = Puzzle.Scripts.Logic.Cursor;

    /// <summary>
    /// Model for showing the cursor eyes (mouse pointer).
    /// </summary>
    public class CursorModel : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// The fraction image.
        /// </summary>
        [Header("Elements")]
        [SerializeField]
        private Image _fractionImage;

        /// <summary>
        /// The move direction image.
        /// </summary>
        [SerializeField]
        private Image _movementDirectionImage;

        /// <summary>
        /// The text for showing the number of color changes.
        /// </summary>
        [SerializeField]
        private Text _numberOfChnagesText;

        /// <summary>
        /// The selection progress image.
        /// </summary>
        [SerializeField]
        private Image _selectionProgressImage;

        /// <summary>
        /// The mouse cursor.
        /// </summary>
        [SerializeField]
        private GameObject _mouseCursor;

        /// <summary>
        /// The mouse pointer.
        /// </summary>
        [SerializeField]
        private GameObject _mousePointer;

        /// <summary>
        /// The full view.
        /// </summary>
        [SerializeField]
        private GameObject _fullView;

        /// <summary>
        /// The fraction charge effect.
        /// </summary>
        [Header("Effects")]
        [SerializeField]
        private ParticleSystem _fractionChargeEffect;

        /// <summary>
        /// The energy loose effect.
        /// </summary>
        [SerializeField]
        private ParticleSystem _energyLooseEffect;

        /// <summary>
        /// The sparcle.
        /// </summary>
        [SerializeField]
        private Image _sparcle;

        /// <summary>
        /// The ring.
        /// </summary>
        [SerializeField]
        private Image _ring;

        /// <summary>
        /// The selectable puzzle tile cursor pool.
        /// </summary>
        private GameObjectsPool _selectablePuzzleTileCursorPool;

        /// <summary>
        /// The move direction triangles.
        /// </summary>
        private List<GameObject> _moveDirectionTriangles;

        /// <summary>
        /// The images.
        /// </summary>
        private Image[] _images;

        /// <summary>
        /// The fraction.
        /// </summary>
        private Fraction _fraction;

        /// <summary>
        /// The color.
        /// </summary>
        private Color _color;

        /// <summary>
        /// The full view active.
        /// </summary>
        private bool _fullViewActive;

        /// <summary>
        /// The previous state of the cursor.
        /// </summary>
        private CursorStateValue _previousCursorState;

        /// <summary>
        /// The selected puzzle tiles.
        /// </summary>
        private List<PuzzleTile> _selectedPuzzleTiles;

        /// <summary>
        /// The mouse pointer image.
        /// </summary>
        private Image _mousePointerImage;

        /// <summary>
        /// The enable mouse cursor coroutine.
        /// </summary>
        private Coroutine _enableMouseCursorCoroutine;

        // --- Cached Transforms ---

        /// <summary>
        /// The move direction image transform.
        /// </summary>
        private Transform _movementDirectionImageTransform;

        /// <summary>
        /// The number of chnages text transform.
        /// </summary>
        private Transform _numberOfChnagesTextTransform;

        /// <summary>
        /// The selection progress image transform.
        /// </summary>
        private Transform _selectionProgressImageTransform;

        /// <summary>
        /// The mouse cursor transform.
        /// </summary>
        private Transform _mouseCursorTransform;

        /// <summary>
        /// The mouse pointer transform.
        /// </summary>
        private Transform _mousePointerTransform;

        /// <summary>
        /// The fraction charge effect transform.
        /// </summary>
        private Transform _fractionChargeEffectTransform;

        /// <summary>
        /// The energy loose effect transform.
        /// </summary>
        private Transform _energyLooseEffectTransform;

        #endregion

        #region Methods

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            // Transforms are cached once for the per-frame code and the coroutines, and every
            // serialized reference must be assigned in the Inspector or these lines throw.
            _movementDirectionImageTransform = _movementDirectionImage.transform;
            _numberOfChnagesTextTransform = _numberOfChnagesText.transform;
            _selectionProgressImageTransform = _selectionProgressImage.transform;
            _mouseCursorTransform = _mouseCursor.transform;
            _mousePointerTransform = _mousePointer.transform;
            _fractionChargeEffectTransform = _fractionChargeEffect.transform;
            _energyLooseEffectTransform = _energyLooseEffect.transform;

            // This runs before ShowFullView and Hide deactivate anything, so children active in
            // the prefab at this point are collected for SetColor; the default overload skips
            // children that are already inactive.
            _images = GetComponentsInChildren<Image>();
            // The pool is looked up by name, so PoolManager.Instance must already exist when this
            // Awake runs.
            _selectablePuzzleTileCursorPool = PoolManager.Instance["Selectable PuzzleTile Cursor"];

            _moveDirectionTriangles = new List<GameObject>();
            // The 6 matches the six 60-degree slots that ShowFraction rotates through.
            _fraction = new Fraction(6);
            // Capacity 80 is reserved up front so refilling the list every frame does not
            // reallocate for up to 80 tiles.
            _selectedPuzzleTiles = new List<PuzzleTile>(80);

            _mousePointerImage = _mousePointer.GetComponent<Image>();
            // The pointer image starts hidden; only EnableMousePointer turns it on, and only after
            // its delay.
            _mousePointerImage.enabled = false;

            // ShowFullView reads Cursor.Instance.Snapped, so the Cursor singleton must exist
            // before this component wakes. Hide then turns off all three objects whatever the
            // snapped state.
            ShowFullView(false);
            Hide();
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        private void Start()
        {
            // The counter, fill and stored fraction return to zero when a level loads and whenever
            // a chain is closed or cancelled.
            Level.LevelLoaded += level => Reset();
            LinearChain.Instance.IncludedToLinearChain += OnIncludedToLinearChain;
            LinearChain.Instance.RemovedFromLinearChain += OnRemovedFromLinearChain;
            LinearChain.Instance.Closed += () => Reset();
            LinearChain.Instance.Cancelled += () => Reset();
            (Cursor.Instance).SelectedPuzleTileChanged += puzzleTile =>
            {
                // A null tile resets the tint to white.
                if (puzzleTile != null)
                {
                    // Undefined and Universal tiles leave the tint unchanged, so the cursor keeps
                    // the color of the last ordinary tile. The color table is indexed by the
                    // enum's integer value.
                    if (puzzleTile.TileColor != PuzzleTileColor.Undefined && puzzleTile.TileColor != PuzzleTileColor.Universal)
                    {
                        SetColor(PuzzleTileColors.Colors[(int)puzzleTile.TileColor]);
                    }
                }
                else
                {
                    SetColor(Color.white);
                }
            };

            // This runs once so visibility is right before the first LateUpdate, and the previous
            // state is seeded to the current one.
            UpdateVisibility();
            _previousCursorState = CursorState.State;
        }

        /// <summary>
        /// Lates the update.
        /// </summary>
        private void LateUpdate()
        {
            // Work is skipped only when the cursor was outside game mode on both this frame and
            // the last. The one extra frame after leaving game mode lets UpdateVisibility reach
            // Hide.
            if (CursorState.State != CursorStateValue.InGameMode && _previousCursorState != CursorStateValue.InGameMode)
            {
                return;
            }

            var cursor = Cursor.Instance;
            // A zero direction hides the marker, and SetActive is called only when the active
            // state actually has to change.
            if (cursor.Direction.sqrMagnitude > 0)
            {
                OrientatteByDirection(_movementDirectionImageTransform, cursor, cursor.Direction.normalized, 0);
                if (!_movementDirectionImage.gameObject.activeInHierarchy)
                {
                    _movementDirectionImage.gameObject.SetActive(true);
                }
            }
            else if (_movementDirectionImage.gameObject.activeInHierarchy)
            {
                _movementDirectionImage.gameObject.SetActive(false);
            }

            // --- Selectable PuzzleTile Cursor ---

            _selectedPuzzleTiles.Clear();
            PuzzleTile highlightedPuzzleTile;
            // The cursor fills the cleared list by ref with selectable tiles and reports a
            // highlighted tile separately. That tile is appended so it also gets a triangle.
            cursor.SelectedPuzzleTiles(ref _selectedPuzzleTiles, out highlightedPuzzleTile);

            if (highlightedPuzzleTile != null)
            {
                _selectedPuzzleTiles.Add(highlightedPuzzleTile);
            }

            // When no tile qualifies, the triangles go back through the pool's StoreAll in one
            // call instead of one by one, and the local list is emptied to match.
            if (_selectedPuzzleTiles == null || _selectedPuzzleTiles.Count == 0)
            {
                if (_moveDirectionTriangles.Count > 0)
                {
                    _selectablePuzzleTileCursorPool.StoreAll();
                    _moveDirectionTriangles.Clear();
                }
            }
            else
            {
                // Surplus triangles are stored from the front of the list, then missing ones are
                // taken from the pool, so triangle i serves tile i. For example, 5 triangles and 3
                // tiles stores two, and 1 triangle with 3 tiles fetches two.
                while (_moveDirectionTriangles.Count > _selectedPuzzleTiles.Count)
                {
                    _moveDirectionTriangles[0].GetComponent<IStorable>().Store();
                    _moveDirectionTriangles.RemoveAt(0);
                }

                while (_moveDirectionTriangles.Count < _selectedPuzzleTiles.Count)
                {
                    _moveDirectionTriangles.Add(_selectablePuzzleTileCursorPool.Get());
                }

                for (var i = 0; i < _selectedPuzzleTiles.Count; i++)
                {
                    // Each triangle lies on the line from the cursor toward its tile. The
                    // direction is normalized so OrientatteByDirection places every triangle at
                    // the same 3.5 distance.
                    var direction = (_selectedPuzzleTiles[i].Transform.position - cursor.Transform.position).normalized;
                    OrientatteByDirection(_moveDirectionTriangles[i].transform, cursor, direction, 0);
                }
            }

            // --- Selection Progress Circle ---

            PuzzleTile selectedPuzzleTile;
            float fillAmount;
            // SelectionProgress reports the tile being selected and its progress, which becomes
            // the radial fill placed over that tile.
            cursor.SelectionProgress(out selectedPuzzleTile, out fillAmount);

            if (selectedPuzzleTile != null)
            {
                _selectionProgressImage.fillAmount = fillAmount;
                _selectionProgressImageTransform.position = selectedPuzzleTile.Transform.position;

                if (!_selectionProgressImage.gameObject.activeInHierarchy)
                {
                    _selectionProgressImage.gameObject.SetActive(true);
                }
            }
            else if (_selectionProgressImage.gameObject.activeInHierarchy)
            {
                // The fill is zeroed before hiding, so the image starts empty the next time it
                // appears.
                _selectionProgressImage.fillAmount = 0;
                _selectionProgressImage.gameObject.SetActive(false);
            }

            // Visibility is rechecked every frame, and the state is stored for the next frame's
            // early-exit test.
            UpdateVisibility();
            _previousCursorState = CursorState.State;
        }

        /// <summary>
        /// Raises the included to linear chain event.
        /// </summary>
        /// <param name="puzzleTile">Puzzle tile.</param>
        private void OnIncludedToLinearChain(PuzzleTile puzzleTile)
        {
            // The new chain fraction is compared with _fraction, the last one shown, to choose an
            // animation. Integer is the number on the counter text, and Mod is the count of filled
            // slots.
            var fraction = LinearChain.Instance.Fraction;

            if (fraction.Integer > _fraction.Integer)
            {
                // For a rising Integer, the delays step by 0.1 from 0. For example, with an old
                // Mod of 4 and a new Mod of 1, slots 4 and 5 start at 0 and 0.1,
                // IncreaseColorChange gets 0.3, and slot 0 starts at 0.3. The ring therefore fills
                // up, is cleared at 0.3, and refills slot 0 at 0.4.
                var delay = -0.1f;

                for (var i = _fraction.Mod; i < 6; i++)
                {
                    StartCoroutine(ShowFraction(i, delay += 0.1f, _color));
                }

                StartCoroutine(IncreaseColorChange((delay += 0.1f) + 0.1f));

                for (var i = 0; i < fraction.Mod; i++)
                {
                    StartCoroutine(ShowFraction(i, delay += 0.1f, _color));
                }
            }
            else if (fraction.Integer < _fraction.Integer)
            {
                // A lower Integer plays the loss burst at the counter and updates the text at
                // once. Slots are then animated only from the old Mod up to the new Mod, so
                // nothing fills when the new Mod is not larger.
                _energyLooseEffectTransform.position = _numberOfChnagesTextTransform.position;
                _energyLooseEffect.Emit(new ParticleSystem.EmitParams() { startColor = Color.white }, 100);
                _numberOfChnagesText.text = LinearChain.Instance.Fraction.Integer.ToString();

                for (var i = _fraction.Mod; i < fraction.Mod; i++)
                {
                    StartCoroutine(ShowFraction(i, (i - _fraction.Mod) * 0.1f, _color));
                }
            }
            else
            {
                // With the same Integer but a smaller Mod, the same wrap sequence plays as for a
                // rising Integer, including IncreaseColorChange.
                if (_fraction.Mod > fraction.Mod)
                {
                    var delay = -0.1f;

                    for (var i = _fraction.Mod; i < 6; i++)
                    {
                        StartCoroutine(ShowFraction(i, delay += 0.1f, _color));
                    }

                    StartCoroutine(IncreaseColorChange((delay += 0.1f) + 0.1f));

                    for (var i = 0; i < fraction.Mod; i++)
                    {
                        StartCoroutine(ShowFraction(i, delay += 0.1f, _color));
                    }
                }
                else
                {
                    // Each newly filled slot starts 0.1 seconds after the previous one. For
                    // example, Mod 2 to 4 starts slot 2 at once and slot 3 at 0.1 seconds, and
                    // each coroutine then waits its own extra 0.1 seconds.
                    for (var i = _fraction.Mod; i < fraction.Mod; i++)
                    {
                        StartCoroutine(ShowFraction(i, (i - _fraction.Mod) * 0.1f, _color));
                    }
                }
            }

            // This is assigned before any coroutine above resumes, so ShowFraction reads this
            // fraction's Denominator and the next event compares against it.
            _fraction = fraction;
        }

        /// <summary>
        /// Increases the color change.
        /// </summary>
        /// <returns>The color change.</returns>
        /// <param name="delay">Delay.</param>
        private IEnumerator IncreaseColorChange(float delay)
        {
            yield return new WaitForSeconds(delay);

            // The sequence plays two sounds 0.3 seconds apart, clears the ring, then runs a
            // sparkle followed by a fading ring.
            SoundManager.Instance.Play(SoundManager.SoundEffectName.SelectionToColorswitchPoint);
            FindObjectOfType<EnergyParticles>().Emit(30);
            
            // The fill is cleared at the moment of the wrap, and ShowFraction calls for the new
            // round refill it from slot 0.
            _fractionImage.fillAmount = 0f;

            yield return new WaitForSeconds(0.3f);

            SoundManager.Instance.Play(SoundManager.SoundEffectName.GainColorswitchPoint);
            _sparcle.rectTransform.sizeDelta = new Vector2(2f, 2f);
            _sparcle.gameObject.SetActive(true);
            // The counter changes only here, after the wait, and it reads LinearChain's current
            // value rather than the value when the coroutine began.
            _numberOfChnagesText.text = LinearChain.Instance.Fraction.Integer.ToString();

            var duration = 0.2f;
            var t = 0f;

            while (t < duration)
            {
                t += Time.deltaTime;
                // t is clamped so the last frame lands exactly on p = 1 and size 3. At a deltaTime
                // of 0.016, the 13th step reaches 0.208 and is cut to 0.2.
                if (t > duration)
                {
                    t = duration;
                }

                var p = t / duration;
                var size = Mathf.Lerp(2, 3, p);
                _sparcle.rectTransform.sizeDelta = new Vector2(size, size);

                // WaitForEndOfFrame resumes once per frame, so each step advances by that frame's
                // deltaTime.
                yield return new WaitForEndOfFrame();
            }

            _sparcle.gameObject.SetActive(false);
            _ring.rectTransform.sizeDelta = new Vector2(1f, 1f);
            _ring.color = Color.white;
            _ring.gameObject.SetActive(true);
            duration = 0.1f;
            t = 0f;

            while (t < duration)
            {
                t += Time.deltaTime;
                if (t > duration)
                {
                    t = duration;
                }

                var p = t / duration;
                var size = Mathf.Lerp(1, 2, p);
                _ring.rectTransform.sizeDelta = new Vector2(size, size);
                // The ring grows from 1 to 2 while its alpha falls from 1 to 0. At p = 0.5 the
                // size is 1.5 and the alpha is 0.5.
                _ring.color = new Color(1f, 1f, 1f, 1 - p);

                yield return new WaitForEndOfFrame();
            }

            _ring.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the fraction.
        /// </summary>
        /// <returns>The fraction.</returns>
        /// <param name="i">The index.</param>
        /// <param name="color">Color.</param>
        private IEnumerator ShowFraction(int i, float delay, Color color)
        {
            yield return new WaitForSeconds(delay);

            // This aims the charge effect at slot i. The first rotation tips it -90 degrees about
            // the left axis, and the second turns it i*60+30 degrees about the back axis, so slot
            // 0 sits at 30 degrees and slot 5 at 330, each in the middle of its 60-degree slice.
            _fractionChargeEffectTransform.rotation = Quaternion.AngleAxis(-90f, Vector3.left) * Quaternion.AngleAxis(i * 60f + 30, Vector3.back);
            _fractionChargeEffect.Emit(new ParticleSystem.EmitParams() { startColor = color }, 1);

            yield return new WaitForSeconds(0.1f);

            // After the emit, the fill covers slots 0 through i. For example, i = 2 over a
            // Denominator of 6 gives 0.5, and the clamp keeps the value within 0 to 1.
            _fractionImage.fillAmount = Mathf.Clamp01((float)(i + 1) / _fraction.Denominator);
        }

        /// <summary>
        /// Raises the removed from linear chain event.
        /// </summary>
        /// <param name="puzzleTile">Puzzle tile.</param>
        private void OnRemovedFromLinearChain(PuzzleTile puzzleTile)
        {
            // Removal skips the animations, so the counter and fill jump straight to the new
            // values; for example, Mod 4 over a Denominator of 6 fills 0.667.
            var fraction = LinearChain.Instance.Fraction;
            _numberOfChnagesText.text = LinearChain.Instance.Fraction.Integer.ToString();
            _fractionImage.fillAmount = Mathf.Clamp01((float)fraction.Mod / fraction.Denominator);
            _fraction = fraction;
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        private void Reset()
        {
            // Unity also calls a method named Reset in the editor when the component is reset.
            // Outside play mode Awake has not created the list, so the method returns.
            if (!Application.isPlaying)
            {
                return;
            }

            _selectedPuzzleTiles.Clear();

            // The stored fraction, counter and fill are reset together, so the next
            // OnIncludedToLinearChain compares against a fresh fraction.
            _fraction = new Fraction(6);
            _numberOfChnagesText.text = "0";
            _fractionImage.fillAmount = 0;
        }

        /// <summary>
        /// Shows the full view.
        /// </summary>
        /// <param name="value">If set to <c>true</c> value.</param>
        private void ShowFullView(bool value)
        {
            if (_fullView.activeInHierarchy != value)
            {
                _fullView.SetActive(value);
            }

            var snapped = Cursor.Instance.Snapped;
            // The pointer should be active only while the cursor is not snapped, so this is true
            // exactly when its current state is the wrong one and must flip.
            var mousePointerVisibilityChange = _mousePointer.activeInHierarchy == snapped;
            if (mousePointerVisibilityChange)
            {
                _mousePointer.SetActive(!snapped);

                // Showing the pointer starts EnableMousePointer at most once, so the image appears
                // 0.05 seconds later. Hiding stops any pending start and disables the image at
                // once, so no waiting coroutine turns it back on.
                if (_mousePointer.activeInHierarchy)
                {
                    if (_enableMouseCursorCoroutine == null)
                    {
                        _enableMouseCursorCoroutine = StartCoroutine(EnableMousePointer());
                    }
                }
                else
                {
                    if (_enableMouseCursorCoroutine != null)
                    {
                        StopCoroutine(_enableMouseCursorCoroutine);
                    }

                    _enableMouseCursorCoroutine = null;
                    _mousePointerImage.enabled = false;
                }
            }

            // The mouse cursor mirrors the pointer: it is active exactly while the cursor is
            // snapped.
            if (_mouseCursor.activeInHierarchy != snapped)
            {
                _mouseCursor.SetActive(snapped);
            }

            _fullViewActive = value;
        }

        /// <summary>
        /// Enables the mouse pointer.
        /// </summary>
        private IEnumerator EnableMousePointer()
        {
            yield return new WaitForSeconds(0.05f);
            _mousePointerImage.enabled = true;
            // Clearing the handle lets a later ShowFullView start the coroutine again.
            _enableMouseCursorCoroutine = null;
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        private void Hide()
        {
            // Unlike ShowFullView, this ignores the snapped flag and turns off all three objects
            // plus the pointer image.
            _fullView.SetActive(false);
            _mousePointer.SetActive(false);
            _mouseCursor.SetActive(false);
            _mousePointerImage.enabled = false;
        }

        /// <summary>
        /// Updates the visibility.
        /// </summary>
        private void UpdateVisibility()
        {
            if (CursorState.State == CursorStateValue.InGameMode)
            {
                bool showFullView;

                var cursor = Cursor.Instance;
                var userInput = UserInput.State;
                switch (userInput.InputType)
                {
                    // A gamepad recenters the mouse cursor on this model and always shows the full
                    // view.
                    case UserInput.InputType.GamePad:
                        _mouseCursorTransform.localPosition = Vector3.zero;
                        ShowFullView(true);
                        break;
                    // Touch input leaves every object as it was last set.
                    case UserInput.InputType.Touch:
                        break;
                    case UserInput.InputType.Mouse:
                        // With a mouse, the full view shows only while a chain is being built, and
                        // the mouse cursor then moves to the player's position.
                        if (cursor.BuildingChain)
                        {
                            _mouseCursorTransform.position = cursor.PlayersPosition;
                            showFullView = true;
                        }
                        else
                        {
                            showFullView = false;
                        }

                        ShowFullView(showFullView);

                        // The pointer follows the player's position while the primary direction is
                        // enabled; otherwise it is recentered on this model.
                        if (UserInput.PrimaryDirectionEnabled)
                        {
                            _mousePointerTransform.position = cursor.PlayersPosition;
                        }
                        else
                        {
                            _mousePointerTransform.localPosition = Vector3.zero;
                        }

                        break;
                }
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Orientatte by the direction.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="cursor">Cursor.</param>
        /// <param name="direction">Direction.</param>
        /// <param name="angle">Angle.</param>
        private void OrientatteByDirection(Transform target, Cursor cursor, Vector3 direction, float angle)
        {
            var position = cursor.Transform.position + direction * 3.5f;
            target.position = position;

            // The angle from forward only covers 0 to 180, and mirroring it when the direction
            // points right extends it to a full turn. For example, right gives 90 and then 270,
            // left stays 90, and forward stays 0.
            var targetAngle = Vector3.Angle(Vector3.forward, direction);

            if (Vector3.Dot(direction, Vector3.right) > 0)
            {
                targetAngle = 360 - targetAngle;
            }

            target.localRotation = Quaternion.Euler(0f, 0f, targetAngle + angle);
        }

        /// <summary>
        /// Sets the color.
        /// </summary>
        /// <param name="color">Color.</param>
        private void SetColor(Color color)
        {
            for (var i = 0; i < _images.Length; i++)
            {
                // Each image keeps its own alpha and takes only the new RGB, so _color ends with
                // the last image's alpha, or the argument's alpha when there are no images.
                color.a = _images[i].color.a;
                _images[i].color = color;
            }

            _color = color;
        }

        #endregion
    }
}
