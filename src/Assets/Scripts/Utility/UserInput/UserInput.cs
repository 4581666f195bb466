/*
 * Acts as a static input hub. Its static constructor creates a persistent GameObject carrying a
 * MonoBehaviourProxy, whose Update polls a mouse state and copies it into the shared state
 * returned by State. When the mouse shows no activity, the proxy starts a timer that clears Active
 * after 1.5 times the cursor's selection duration, and new activity cancels that timer. The mouse
 * state projects the cursor onto a plane defined by Origin and derives button states, a direction
 * from the origin's screen position, and a horizontal drag while the secondary button is held. The
 * static Enabled flags gate each of these inputs.
 */
using UnityEngine;

namespace Puzzle.Scripts.Utility.UserInput
{
	public static class UserInput
	{
		private static readonly MonoBehaviourProxy _monoBehaviourProxy;
		private static readonly InputState _inputState;
		private static IOrigin _origin;
		
		/// <summary>
		/// Runs on the first access to any UserInput member, so the proxy object appears then and
		/// survives scene loads. Origin is assigned through its setter so the proxy receives the
		/// same instance.
		/// </summary>
		static UserInput()
		{
			_inputState = new InputState();
			_monoBehaviourProxy = new GameObject("UserInput").AddComponent<MonoBehaviourProxy>();
			Object.DontDestroyOnLoad(_monoBehaviourProxy.gameObject);
			_monoBehaviourProxy.InputState = _inputState;

			Origin = new XzOrigin();

			PrimaryButtonEnabled = true;
			PrimaryDirectionEnabled = true;
			
			SecondaryButtonEnabled = true;
			SecondaryDirectionEnabled = true;
		}

		/// <summary>
		/// This is a live view of the state the proxy overwrites on each active frame, not a
		/// snapshot.
		/// </summary>
		public static IInputState State => _inputState;

		public static IOrigin Origin
		{
			get => _origin;
			set
			{
				var proxy = _monoBehaviourProxy;
				// Null falls back to a default origin at zero facing up, so the proxy never
				// receives a null origin.
				var result = value ?? new XzOrigin();

				_origin = result;
				proxy.Origin = result;
			}
		}

		public static bool Enabled
		{
			get => _monoBehaviourProxy.enabled;
			// Disabling the proxy stops its Update polling, so State is no longer refreshed from
			// the mouse.
			set => _monoBehaviourProxy.enabled = value;
		}
		
		public static void ActivateProxy()
		{
			_monoBehaviourProxy.gameObject.SetActive(true);			
		}
		 
		public static void DeactivateProxy()
		{
			// Deactivating the object stops both Update and any coroutine running on the proxy.
			_monoBehaviourProxy.gameObject.SetActive(false);	
		}
		

		public static bool PrimaryButtonEnabled { get; set; }
		public static bool PrimaryDirectionEnabled { get; set; }

		public static bool SecondaryButtonEnabled { get; set; }
		public static bool SecondaryDirectionEnabled { get; set; }
		
		private class MonoBehaviourProxy : MonoBehaviour
		{
			/// <summary>
			/// The static constructor assigns this only after AddComponent has already run Awake;
			/// Update returns early while it is null.
			/// </summary>
			public InputState InputState;
			public IOrigin Origin;

			private InputState _gamePadInputState;
			private InputState _mouseInputState;

			/// <summary>
			/// Holds the pending inactivity timer. Update starts a new one only while this is null.
			/// </summary>
			private Coroutine _inactivateCoroutine;
			
			public MonoBehaviourProxy()
			{
			}
			
			private void Awake()
			{
				Debug.LogWarning("GamePad input disabled");
				_mouseInputState = new MouseInputState();
			}
			
			private void Update()
			{
				if (InputState == null)
				{
					return;
				}
				
				// Active mouse input copies the whole mouse state and cancels any pending timeout.
				_mouseInputState.Update(Origin);

				if (_mouseInputState.Active)
				{
					InputState.CopyFrom(_mouseInputState);
					if (_inactivateCoroutine != null)
					{
						StopCoroutine(_inactivateCoroutine);
						_inactivateCoroutine = null;
					}
					return;
				}
				
				// On inactive frames State keeps its last copied values, and at most one timeout
				// is started.
				if (_inactivateCoroutine == null)
				{
					_inactivateCoroutine = StartCoroutine(SetInactive());
				}
			}

			private System.Collections.IEnumerator SetInactive()
			{
				// For a selection duration of 0.4 s, the state turns inactive 0.6 s after the last
				// active frame. The handle stays set afterwards, so no new timer starts until an
				// active frame clears it.
				yield return new WaitForSeconds(Puzzle.Scripts.Logic.Cursor.Instance.SelectionDuration * 1.5f);
				InputState.Active = false;
			}
		}
		
		public interface IInputCollection<out T>
		{
			T Primary { get; }
			T Secondary { get; }
		}

		public enum InputType
		{
			Undefined,
			GamePad,
			Mouse,
			Touch
		}
		
				/// <summary>
				/// Writable storage that the rest of UserInput sees only through the read-only
				/// interface.
				/// </summary>
				private class InputCollection<T> : IInputCollection<T>
		{
			public InputCollection()
			{
			}
		
			public T Primary { get; set; }
			public T Secondary { get; set; }
		
			public void CopyFrom(IInputCollection<T> source)
			{
				Primary = source.Primary;
				Secondary = source.Secondary;
			}
		}

		public enum ButtonState : int
		{
			Released = 0,
			Pressed = 1
		}

		private class InputState : IInputState
		{
			public InputState()
			{
				Active = false;
				Buttons = new InputCollection<ButtonState>();
				Directions = new InputCollection<Vector2>();
				PointingPosition = Vector3.zero;
			}
		
			/// <summary>
			/// Active is a plain settable property here; the mouse state recomputes it on each
			/// Update.
			/// </summary>
			public virtual bool Active { get; set; }
			public virtual InputType InputType { get; protected set; }
			public IInputCollection<ButtonState> Buttons { get; private set; }
			public IInputCollection<Vector2> Directions { get; private set; }
			public Vector3 PointingPosition { get; protected set; }

			public virtual void Update(IOrigin origin)
			{
				Debug.LogWarning("not implemented");
			}
			
			/// <summary>
			/// Copies values rather than the collection objects, so State keeps its own Buttons and
			/// Directions instances. The casts hold because only the constructor assigns these
			/// properties.
			/// </summary>
			public void CopyFrom(InputState source)
			{
				Active = source.Active;
				InputType = source.InputType;
				((InputCollection<ButtonState>) Buttons).CopyFrom(source.Buttons);
				((InputCollection<Vector2>) Directions).CopyFrom(source.Directions);
				PointingPosition = source.PointingPosition;
			}
		}

		private sealed class GamePadInputState : InputState
		{
			private Vector2 _primaryDirection;
			
			public GamePadInputState()
			{
				InputType = InputType.GamePad;
				_primaryDirection = Vector2.zero;
			}
			
			public override void Update(IOrigin origin)
			{
				if (Assets.Puzzle.Scripts.Logic.PuzzleTilesContainer.Instance.NumberOfPuzzleTiles == 0)
				{
					Active = false;
					return;
				}
			}
		}

		private sealed class MouseInputState : InputState
		{
			private Camera _camera;
			private Transform _cameraTransform;

			private Vector3 _mousePosition;
			private Vector2 _off;
			private bool _mouseIsMoving;

			public MouseInputState()
			{
				InputType = InputType.Mouse;
				_mousePosition = Input.mousePosition;
				_off = Vector2.zero;
			}
			
			public override void Update(IOrigin origin)
			{
				// With no puzzle tiles, the state is marked inactive and nothing else is updated.
				if (Assets.Puzzle.Scripts.Logic.PuzzleTilesContainer.Instance.NumberOfPuzzleTiles == 0)
				{
					Active = false;
					return;
				}
				
				var buttons = (InputCollection<ButtonState>) Buttons;
				var directions = (InputCollection<Vector2>) Directions;

				// The previous button values are kept to detect press and release edges for Active
				// below.
				var primaryButton = buttons.Primary;
				buttons.Primary = UserInput.PrimaryButtonEnabled && Input.GetMouseButton(0) ?
					ButtonState.Pressed :
					ButtonState.Released;
				
				var secondaryButton = buttons.Secondary;
				buttons.Secondary = UserInput.SecondaryButtonEnabled && Input.GetMouseButton(1) ?
					ButtonState.Pressed :
					ButtonState.Released;
				
				if (_camera == null)
				{
					_camera = Camera.main;
					_cameraTransform = _camera.transform;
				}
				
				// The screen point is converted to world space at the camera-to-origin distance,
				// giving a point on the camera ray through the cursor.
				var mousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Vector3.Distance(_cameraTransform.position, origin.Position));
				mousePosition = _camera.ScreenToWorldPoint(mousePosition);
				
				// The cursor is projected onto the plane through origin.Position with normal
				// origin.Orientation by scaling the camera-to-point ray. Example: a camera at y
				// 10, a ground plane at y 0 with normal up, and a point at y 8 give scale -10 / -2
				// = 5, so the result lands at y 0.
				var cameraDistance = Vector3.Dot(origin.Orientation, origin.Position - _cameraTransform.position);
				var mouseDirectionDistance = Vector3.Dot(origin.Orientation, mousePosition - _cameraTransform.position);
				var scale = cameraDistance / mouseDirectionDistance;
				var result = _cameraTransform.position + (mousePosition - _cameraTransform.position) * scale;

				// Moving stays true after the mouse stops until a frame where the projected point
				// no longer changes, or it clears at once when primary direction is disabled.
				if (Input.mousePosition != _mousePosition)
				{
					_mouseIsMoving = true;
					_mousePosition = Input.mousePosition;
				}
				else if (!PrimaryDirectionEnabled || PointingPosition == result)
				{
					_mouseIsMoving = false;
				}
				
				if (PrimaryDirectionEnabled)
				{
					PointingPosition = result;
				}

				if (PrimaryDirectionEnabled && _mouseIsMoving)
				{
					// The primary direction is the cursor's screen offset from the origin's screen
					// position times 0.03, so 100 px to the right gives (3, 0). The z component is
					// dropped when the value is converted to Vector2.
					var delta = Input.mousePosition - _camera.WorldToScreenPoint(origin.Position);
					directions.Primary = delta * 0.03f;
				}

				// While the secondary button is held, the secondary direction is the horizontal
				// mouse movement since the last frame times -0.1, so 20 px to the right gives (-2,
				// 0). On the press frame _off is reset, so the first value is 0.
				if (SecondaryDirectionEnabled && buttons.Secondary == ButtonState.Pressed)
				{
					if (buttons.Secondary != secondaryButton)
					{
						_off = Input.mousePosition;
					}

					directions.Secondary = new Vector2(-(Input.mousePosition.x - _off.x) * 0.1f, 0.0f);
					_off = Input.mousePosition;
				}

				// The state is active on a press or release edge, while either button is held, or
				// while the mouse counts as moving. When it is inactive, both directions are reset
				// to zero.
				Active = buttons.Primary != primaryButton || buttons.Primary == ButtonState.Pressed ||
				         buttons.Secondary != secondaryButton || buttons.Secondary == ButtonState.Pressed || _mouseIsMoving;
				if (Active)
				{
					Debug.DrawLine(origin.Position, origin.Position + (result - origin.Position));
				}
				else
				{
					directions.Secondary = directions.Primary = Vector2.zero;
				}
			}
		}

		
		public interface IInputState
		{
			bool Active { get; }
			InputType InputType { get; }
			IInputCollection<ButtonState> Buttons { get; }
			IInputCollection<Vector2> Directions { get; }
			Vector3 PointingPosition { get; }
		}

		public interface IOrigin
		{
			Vector3 Position { get; }
			Vector3 Orientation { get; }
		}

		public class XzOrigin : IOrigin
		{
			/// <summary>
			/// The default origin is a horizontal plane through the world origin with its normal
			/// pointing up.
			/// </summary>
			public XzOrigin()
			{
				Position = Vector3.zero;
				Orientation = Vector3.up;
			}
			
			public Vector3 Position { get; set; }
			public Vector3 Orientation { get; set; }
		}
	}
}
