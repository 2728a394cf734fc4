/*
 * Gathers input from Unity into one queue per event kind, then in Update sorts the registered root
 * handlers by priority and offers each queued event to them in turn until one marks it consumed.
 * OnGUI feeds key, text and scroll-wheel events, while Update itself adds touches, shift-key
 * events and joystick state, then decides whether pointer or gamepad events are dropped for the
 * frame. ProcessSingleTouch lets one handler claim the primary touch and keeps that claim in
 * mTheSingleTouchable until the touch ends or is canceled. IsColliderTouchable walks the scene
 * graph from Futile.Root to check whether another collider covers the mouse before the given one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FInputManager : MonoBehaviour
{
	/// <summary>
	/// Shared dead-zone radius for analog sticks, in the same 0..1 range that RadialDeadzoneFilter
	/// expects.
	/// </summary>
	public const float cAnalogAxisDeadzone = 0.25f;

	/// <summary>
	/// Set in Awake, so it holds the most recently awakened manager.
	/// </summary>
	public static FInputManager Instance;

	/// <summary>
	/// The handler that owns the primary touch; set when its HandleSingleTouchBegan accepts a touch
	/// and cleared when that touch ends or is canceled.
	/// </summary>
	private FSingleTouchableInterface mTheSingleTouchable;
	public FSingleTouchableInterface TheSingleTouchable
	{
		get { return mTheSingleTouchable; }
		set { mTheSingleTouchable = value; }
	}

	/// <summary>
	/// Set whenever the handler list changes; the sort it requests waits until the start of the
	/// next Update, so the list is not reordered during dispatch.
	/// </summary>
	private bool mInputHandlersDirty;

	/// <summary>
	/// Events wait here from the moment they are produced until Update dispatches them, so anything
	/// OnGUI queues after Update has run is delivered on the following frame.
	/// </summary>
	private Queue<FTouch> mPendingTouchEvents = new Queue<FTouch>();
	private Queue<FKeyEvent> mPendingKeyEvents = new Queue<FKeyEvent>();
	private Queue<FTextEntryEvent> mPendingTextEntryEvents = new Queue<FTextEntryEvent>();
	private Queue<FScrollWheelEvent> mPendingScrollWheelEvents = new Queue<FScrollWheelEvent>();
	private Queue<FGamepadEvent> mPendingGamepadEvents = new Queue<FGamepadEvent>();
	
	/// <summary>
	/// One bit per KeyCode value, true while OnGUI last saw that key down; comparing against it
	/// tells a first press from an auto-repeat.
	/// </summary>
	private BitArray mKeyDownStatus = new BitArray((from KeyCode keycode in Enum.GetValues(typeof(KeyCode)) select (int)keycode).Max()); //default size, all false
	
	private List<FRootInputHandlerInterface> mInputHandlers = new List<FRootInputHandlerInterface>();
	
	/// <summary>
	/// Raised after the primary touch ends or is canceled and its owner has been told.
	/// </summary>
	private event Action<FTouch> mSingleTouchEndedAction;
	/// <summary>
	/// Decides which queues ClearEventsForWrongMode empties each frame: true drops touch and scroll
	/// events, false drops gamepad events.
	/// </summary>
	public static bool GamepadMode { get; protected set; }
	public static event Action<bool> OnInputModeChanged;
	public static event Action OnPromptArtChanged;

	/// <summary>
	/// Priorities are read only when sorting, so a handler whose priority changes takes its new
	/// place only after this is called and the next Update runs.
	/// </summary>
	public void MarkInputHandlersDirty()
	{
		mInputHandlersDirty = true;
	}
	
	protected void Awake()
	{
		Instance = this;
		// Makes the first Update settle the mode and raise OnInputModeChanged.
		InputModeDirty = true;
		Input.multiTouchEnabled = true;
		GamepadMode = false;
	}

	/// <summary>
	/// Unity can call this several times per frame, once per GUI event; each call only queues, and
	/// Update does the dispatch.
	/// </summary>
	public void OnGUI()
	{
		Event e = Event.current;

		if (e.isKey)
		{
			// Key events with no keyCode carry a typed character instead and become text entry
			// events.
			if (e.keyCode != KeyCode.None)
			{
				int ikey = (int)e.keyCode;
				bool prevDown = mKeyDownStatus.Get(ikey);
				bool nowDown = (e.type == EventType.KeyDown);
				
				// A held key repeats KeyDown events: the first sets the bit and is initial, later
				// repeats see prevDown true and are not, and the KeyUp after them is initial
				// again.
				bool initial = nowDown != prevDown;
				FKeyEvent keyEvent = FKeyEvent.CreateKeyEvent(e, nowDown, initial);
				
				mPendingKeyEvents.Enqueue(keyEvent);
				
				mKeyDownStatus.Set(ikey, nowDown);
			}
			else
			{
				FTextEntryEvent textEntryEvent = FTextEntryEvent.CreateTextEntryEvent(e);
				if (textEntryEvent != null)
				{
					mPendingTextEntryEvents.Enqueue(textEntryEvent);
				}
			}
		}
		else if (e.isScrollWheel)
		{
			FScrollWheelEvent scrollEvent = FScrollWheelEvent.CreateScrollWheelEvent(e);
			if (scrollEvent != null)
			{
				mPendingScrollWheelEvents.Enqueue(scrollEvent);
			}
		}
		else if (e.isMouse)
		{
		}
	}

	/// <summary>
	/// Returns the same file name for every actionID.
	/// </summary>
	public string GetGlyph(int actionID)
	{
		return "BlackSquare.png";
	}

	/// <summary>
	/// Filter to return normalized XY input from radial dead zone.
	/// </summary>
	/// <returns></returns>
	/// <param name="xy">Raw XY input.</param>
	/// <param name="deadzone">Deadzone in the 0..1 range.</param>
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone)
	{
		// Shifts the magnitude so the dead-zone edge maps to 0 and full deflection to 1: with
		// deadzone 0.25, (0.3, 0.4) of length 0.5 becomes length (0.5 - 0.25) / 0.75 = 0.333,
		// giving (0.2, 0.267), while any input of length 0.25 or less becomes zero.
		Vector2 result = xy.magnitude <= deadzone ? Vector2.zero : xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		if (FUtil.Approximately(result, Vector2.zero))
		{
			return Vector2.zero;
		}

		// Rebuilding the vector from its angle and clamped length caps the output at length 1, so
		// a raw length of 1.25, which maps to 1.333, comes out at length 1 in the same direction.
		float norm = Mathf.Clamp01(Mathf.Sqrt(result.x * result.x + result.y * result.y));
		float ang = Mathf.Atan2(result.y, result.x); // in radians 
		result.x = norm * Mathf.Cos(ang);
		result.y = norm * Mathf.Sin(ang);

		return result;
	}

	/// <summary>
	/// Filter to return normalized XY input from radial dead zone.
	/// </summary>
	/// <returns></returns>
	/// <param name="xy">Raw XY input.</param>
	/// <param name="deadzone">Deadzone in the 0..1 range.</param>
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone, out float outMag)
	{
		// Same mapping as the two-argument overload, also reporting the clamped length through
		// outMag, which is 0 whenever the result is zero.
		Vector2 result = xy.magnitude <= deadzone ? Vector2.zero : xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		if (FUtil.Approximately(result, Vector2.zero))
		{
			outMag = 0f;
			return Vector2.zero;
		}
		
		float norm = Mathf.Clamp01(Mathf.Sqrt(result.x * result.x + result.y * result.y));
		float ang = Mathf.Atan2(result.y, result.x); // in radians 
		result.x = norm * Mathf.Cos(ang);
		result.y = norm * Mathf.Sin(ang);
		outMag = norm;
		
		return result;
	}

	/// <summary>
	/// Filter to return normalized XY input from radial dead zone.
	/// </summary>
	/// <returns></returns>
	/// <param name="xy">Raw XY input.</param>
	/// <param name="deadzone">Deadzone in the 0..1 range.</param>
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone, out float outMag, out float outAngle)
	{
		// Same mapping again, also reporting the Atan2 angle in radians, measured from +x in the
		// range -π..π; both outputs are 0 inside the dead zone.
		Vector2 result = xy.magnitude <= deadzone ? Vector2.zero : xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		if (FUtil.Approximately(result, Vector2.zero))
		{
			outMag = 0f;
			outAngle = 0f;
			return Vector2.zero;
		}
		
		float norm = Mathf.Clamp01(Mathf.Sqrt(result.x * result.x + result.y * result.y));
		float ang = Mathf.Atan2(result.y, result.x); // in radians 
		result.x = norm * Mathf.Cos(ang);
		result.y = norm * Mathf.Sin(ang);
		outMag = norm;
		outAngle = ang;

		return result;
	}
	
	public void AddSingleTouchEndedAction(Action<FTouch> action)
	{
		// Removing first keeps a delegate from being subscribed twice, so repeated calls still
		// invoke it once per ended touch.
		mSingleTouchEndedAction -= action;
		mSingleTouchEndedAction += action;
	}
	public void RemoveSingleTouchEndedAction(Action<FTouch> action)
	{
		mSingleTouchEndedAction -= action;
	}
	
	public void RegisterInputHandler(FRootInputHandlerInterface handler)
	{
		if (handler == null)
		{
			return;
		}
		
		// Re-registering moves the handler to the end of the list instead of adding a second
		// entry; null handlers are ignored.
		mInputHandlers.Remove(handler);
		mInputHandlers.Add(handler);
		MarkInputHandlersDirty();
	}
	
	public void UnregisterInputHandler(FRootInputHandlerInterface handler)
	{
		if (handler == null)
		{
			return;
		}
		
		mInputHandlers.Remove(handler);
		MarkInputHandlersDirty();
	}
	
	/// <summary>
	/// Sorts higher priorities first: with priorities 5 and 2, a = 5 returns -1, so that handler is
	/// offered events first. List.Sort is not stable, so handlers with equal priority keep no
	/// guaranteed order.
	/// </summary>
	private int CompareRootInputHandlers(FRootInputHandlerInterface a, FRootInputHandlerInterface b)
	{
		int aPriority = a.GetRootInputHandlerPriority();
		int bPriority = b.GetRootInputHandlerPriority();

		if (aPriority < bPriority)
		{
			return 1;
		}
		else if (aPriority > bPriority)
		{
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// Walks handlers in sorted order and stops at the first one that sets Consumed, so the
	/// handlers after it never see the event; the text, scroll, touch and gamepad routers below
	/// follow the same rule.
	/// </summary>
	private void RouteKeyEventToRootHandlers(float deltaTime, FKeyEvent e)
	{
		// The count is read once, so a handler appended during dispatch is not offered this event.
		int count = mInputHandlers.Count;

		for (int index = 0; index < count; index++)
		{
			mInputHandlers[index].HandleKeyEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	private void RouteTextEntryEventToRootHandlers(float deltaTime, FTextEntryEvent e)
	{
		int count = mInputHandlers.Count;
		
		for (int index = 0; index < count; index++)
		{
			mInputHandlers[index].HandleTextEntryEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}
	
	private void RouteScrollWheelEventToRootHandlers(float deltaTime, FScrollWheelEvent e)
	{
		int count = mInputHandlers.Count;
		
		for (int index = 0; index < count; index++)
		{
			mInputHandlers[index].HandleScrollWheelEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	private void RouteTouchEventToRootHandlers(float deltaTime, FTouch t)
	{
		int count = mInputHandlers.Count;
		
		for (int i = 0; i < count; ++i)
		{
			mInputHandlers[i].HandleTouchEvent(deltaTime, t);
			if (t.Consumed)
			{
				break;
			}
		}
	}
	
	private void RouteGamepadEventToRootHandlers(float deltaTime, FGamepadEvent e)
	{
		int count = mInputHandlers.Count;
		for (int i = 0; i < count; i++)
		{
			mInputHandlers[i].HandleGamepadEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	// This nightmare thanks to Unity not reporting some key events on certain platforms
	private void InjectMissingKeyEventsThanksUnity()
	{
		// Each frame queues at most one event per shift key: an initial up on release, an initial
		// down on press, otherwise a non-initial down while held. These bypass mKeyDownStatus and
		// carry no modifiers.
		if (Input.GetKeyUp(KeyCode.LeftShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.LeftShift, EventModifiers.None, false, true));
		}
		else if (Input.GetKeyDown(KeyCode.LeftShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.LeftShift, EventModifiers.None, true, true));
		}
		else if (Input.GetKey(KeyCode.LeftShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.LeftShift, EventModifiers.None, true, false));
		}
		
		if (Input.GetKeyUp(KeyCode.RightShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.RightShift, EventModifiers.None, false, true));
		}
		else if (Input.GetKeyDown(KeyCode.RightShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.RightShift, EventModifiers.None, true, true));
		}
		else if (Input.GetKey(KeyCode.RightShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.RightShift, EventModifiers.None, true, false));
		}
	}
	
	private void GenerateTouchesFromInputSystem()
	{
		// No touches are produced until Futile's screen exists, because the origin and pixel size
		// come from it.
		if (Futile.Screen == null)
		{
			return;
		}

		// x and y hold the negated origin in pixels and z the inverse display scale; with OriginX
		// 0.5, PixelWidth 1024 and DisplayScale 2, a touch at x = 612 lands at (612 - 512) * 0.5 =
		// 50.
		Vector3 offsetAndScale;
		offsetAndScale.x = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
		offsetAndScale.y = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
		offsetAndScale.z = 1f / Futile.DisplayScale;
		
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			
			FTouch theTouch = FTouch.CreateTouchEvent(touch, offsetAndScale);
			
			if (theTouch != null)
			{
				mPendingTouchEvents.Enqueue(theTouch);
			}
		}
	}
	
	
	/// <summary>
	/// Which controller family the prompt art shows; OnJoystickGuidChanged keeps exactly one of the
	/// two true.
	/// </summary>
	public static bool Xbox { get; protected set; }
	public static bool PS4 { get; protected set; }
	
	/// <summary>
	/// The joystick GUIDs that OnJoystickGuidChanged treats as Xbox controllers.
	/// </summary>
	private readonly Guid cXbox360ControllerGuid = new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115");
	private readonly Guid cXboxOneControllerGuid = new Guid("19002688-7406-4f4a-8340-8d25335406c8");

	/// <summary> Updates joysticks </summary>
	private void UpdateJoysticks()
	{
		Guid guid = Guid.Empty;
	
		// Reacts only when the GUID differs from the last one seen, so prompt art and mode are
		// recalculated once per change rather than every frame.
		if (guid != prevJoystickGuid)
		{
			prevJoystickGuid = guid;
			OnJoystickGuidChanged(guid);
		}
	}
	
	private Guid prevJoystickGuid = new Guid();
	
	private void OnJoystickGuidChanged(Guid newGuid)
	{
		// Any controller change makes the next CalculateGamepadMode reset to pointer mode and
		// announce it.
		InputModeDirty = true;

		// An empty or unrecognised GUID falls back to PS4 prompts, and only the two Xbox GUIDs
		// select Xbox; OnPromptArtChanged is raised in every branch.
		if (newGuid == Guid.Empty)
		{
			Xbox = false;
			PS4 = true;
			
			if (OnPromptArtChanged != null)
			{
				OnPromptArtChanged();
			}
		}
		else if (newGuid == cXbox360ControllerGuid || newGuid == cXboxOneControllerGuid)
		{
			Xbox = true;
			PS4 = false;
			
			if (OnPromptArtChanged != null)
			{
				OnPromptArtChanged();
			}
		}
		else
		{
			Xbox = false;
			PS4 = true;
			
			if (OnPromptArtChanged != null)
			{
				OnPromptArtChanged();
			}
		}
	}

    /// <summary> Generates gamepad input events </summary>
    private void GenerateGamepadEvents()
	{
    }

    /// <summary> Update from unity's main thread. </summary>
    void Update()
	{
		// Unscaled time keeps input timing independent of Time.timeScale.
		float deltaTime = Time.unscaledDeltaTime;

		// Order matters: handlers are sorted before dispatch, all sources are queued before the
		// mode is computed, and the mode is computed before ClearEventsForWrongMode drops the
		// events it excludes.
		SortDirtyRootInputHandlers();
		InjectMissingKeyEventsThanksUnity();
		UpdateJoysticks();
		GenerateGamepadEvents();
		GenerateTouchesFromInputSystem();
		CalculateGamepadMode();
		ClearEventsForWrongMode();
		
		// Event kinds go out in a fixed order (keys, text, scroll, gamepad, touches), so within
		// one frame a handler sees every key event before any touch.
		while (mPendingKeyEvents.Count > 0)
		{
			FKeyEvent nextKeyEvent = mPendingKeyEvents.Dequeue();
			
			RouteKeyEventToRootHandlers(deltaTime, nextKeyEvent);
		}

		while (mPendingTextEntryEvents.Count > 0)
		{
			FTextEntryEvent nextTextEntryEvent = mPendingTextEntryEvents.Dequeue();
			
			RouteTextEntryEventToRootHandlers(deltaTime, nextTextEntryEvent);
		}

		while (mPendingScrollWheelEvents.Count > 0)
		{
			FScrollWheelEvent nextScrollEvent = mPendingScrollWheelEvents.Dequeue();
			
			RouteScrollWheelEventToRootHandlers(deltaTime, nextScrollEvent);
		}
		
		while (mPendingGamepadEvents.Count > 0)
		{
			FGamepadEvent nextGamepadEvent = mPendingGamepadEvents.Dequeue();
			
			RouteGamepadEventToRootHandlers(deltaTime, nextGamepadEvent);
		}
		
		while (mPendingTouchEvents.Count > 0)
		{
			FTouch nextTouch = mPendingTouchEvents.Dequeue();
			
			RouteTouchEventToRootHandlers(deltaTime, nextTouch);
		}
	}
	
	private void ClearEventsForWrongMode()
	{
		if (GamepadMode)
		{
			mPendingScrollWheelEvents.Clear();
			mPendingTouchEvents.Clear();
		}
		else
		{
			mPendingGamepadEvents.Clear();
		}
	}
	
	private void SortDirtyRootInputHandlers()
	{
		if (mInputHandlersDirty)
		{
			mInputHandlers.Sort(CompareRootInputHandlers);
			mInputHandlersDirty = false;
		}
	}

	/// <summary>
	/// Static, so it is shared by all instances and starts true.
	/// </summary>
	private static bool InputModeDirty = true;

	private void CalculateGamepadMode()
	{
		// When dirty, the mode is reset to pointer and OnInputModeChanged is raised even if the
		// mode did not change.
		if (InputModeDirty)
		{
			InputModeDirty = false;
			GamepadMode = false;

			if (OnInputModeChanged != null)
			{
				OnInputModeChanged(GamepadMode);
			}
		}
		// stay out of gamepad mode when we dabble with our scroll wheel or touchscreen
		else if (mPendingTouchEvents.Count > 0
		 || mPendingScrollWheelEvents.Count > 0)
		{
			// The event fires only when the mode actually flips.
			if (GamepadMode)
			{
				GamepadMode = false;

				if (OnInputModeChanged != null)
				{
					OnInputModeChanged(GamepadMode);
				}
			}
		}
	}

	/// <summary>
	/// Runs the single-touch rules for one touch against one candidate. A Began touch is offered to
	/// singleTouchableToProcess, which becomes the owner if it accepts. Later Moved, Ended and
	/// Canceled touches go to the current owner, whatever candidate is passed. inProgressTouchable
	/// reports the handler working on the touch after the call, or null. ignoreMe never gets the
	/// touch, and requiredAncestor limits Began to candidates under that node.
	/// </summary>
	public void ProcessSingleTouch(FTouch touch, FSingleTouchableInterface singleTouchableToProcess, 
		ref FSingleTouchableInterface inProgressTouchable,
		FSingleTouchableInterface ignoreMe = null, FNode requiredAncestor = null, bool setSingleTouchable = true)
	{
		// Other fingers reach the owner only if it wants extra touches, and they are consumed
		// either way, so lower-priority handlers never see them.
		if (touch.FingerID != 0)
		{ //not the mouse...
			if (mTheSingleTouchable != null && mTheSingleTouchable.WantAdditionalTouches)
			{
				mTheSingleTouchable.HandleAdditionalTouch(touch);
				inProgressTouchable = mTheSingleTouchable;
			}
			else
			{
				inProgressTouchable = null;
			}
			touch.Consume(mTheSingleTouchable);
			return;
		}
		
		// A Began touch that the filters exclude or the candidate rejects returns unconsumed, so
		// the routing loop can offer it to the next handler.
		if (touch.Phase == TouchPhase.Began)
		{
			FSingleTouchableInterface interfaceToTouch = singleTouchableToProcess;
			if (interfaceToTouch == null)
			{
				return;
			}
			if (interfaceToTouch == ignoreMe)
			{
				return;
			}
			if (requiredAncestor != null)
			{
				if (interfaceToTouch.SingleTouchableNode == null)
				{
					return;
				}
				else
				{
					bool hasAncestor = interfaceToTouch.SingleTouchableNode.HasParentInHierarchy(requiredAncestor);
					if (!hasAncestor)
					{
						return;
					}
				}
			}

			if (interfaceToTouch.HandleSingleTouchBegan(touch, ignoreMe))
			{
				// With setSingleTouchable false, the candidate handles the touch without becoming
				// the owner, and the touch is consumed under whatever owner was already set.
				if (setSingleTouchable)
				{
					mTheSingleTouchable = interfaceToTouch;
				}
				
				inProgressTouchable = interfaceToTouch;
				touch.Consume(mTheSingleTouchable);
			}
		}
		
		else if (touch.Phase == TouchPhase.Ended)
		{
			// Ending clears the owner even when it is ignoreMe, skipping only its callback;
			// because the owner is cleared first, the touch is recorded as consumed by "null".
			if (mTheSingleTouchable != null && mTheSingleTouchable != ignoreMe)
			{
				mTheSingleTouchable.HandleSingleTouchEnded(touch);
				
				if (mSingleTouchEndedAction != null)
				{
					mSingleTouchEndedAction(touch);
				}
			}
			
			mTheSingleTouchable = null;
			inProgressTouchable = null;
			touch.Consume(mTheSingleTouchable);
		}
		else if (touch.Phase == TouchPhase.Canceled)
		{
			// Mirrors Ended but calls HandleSingleTouchCanceled; the ended action still fires.
			if (mTheSingleTouchable != null && mTheSingleTouchable != ignoreMe)
			{
				mTheSingleTouchable.HandleSingleTouchCanceled(touch);
				
				if (mSingleTouchEndedAction != null)
				{
					mSingleTouchEndedAction(touch);
				}
			}
			
			mTheSingleTouchable = null;
			inProgressTouchable = null;
			touch.Consume(mTheSingleTouchable);
		}
		else
		{
			// Moved and Stationary phases reach the owner as moves, and with no owner the touch is
			// still consumed.
			if (mTheSingleTouchable != null && mTheSingleTouchable != ignoreMe)
			{
				mTheSingleTouchable.HandleSingleTouchMoved(touch);
			}
			
			inProgressTouchable = mTheSingleTouchable;
			touch.Consume(mTheSingleTouchable);
		}
	}

	/// <summary>
	/// True only when a mouse is present, the collider is enabled and contains the mouse point, and
	/// the scene walk reaches this collider before any blocker; a walk that decides nothing counts
	/// as not touchable.
	/// </summary>
	public bool IsColliderTouchable(FUICollider collider, bool childrenCanBlock)
	{
		if (collider == null)
		{
			return false;
		}

		if (!Input.mousePresent)
		{
			return false;
		}
	
		if (!collider.Enabled)
		{
			return false;
		}

		Vector2 mousePos = Futile.GetMousePosition();

		if (!collider.ContainsPoint(mousePos, null))
		{
			return false;
		}
		
		System.Nullable<bool> touchableResults = RecurseTestCollidersProcessTouch(Futile.Root, collider, mousePos, childrenCanBlock);
		if (touchableResults.HasValue && touchableResults.Value == true)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// checks if the given collider would be touchable
	/// </summary>
	/// <param name="n">n is the Node currently being tested</param>
	/// <param name="collider">Collider.</param>
	/// <param name="mousePos"> mousePos is the position to test, and is an argument to avoid continual recalculation</param>
	/// <param name="childrenCanBlock">If <c>true</c> children can block.</param>
	private System.Nullable<bool> RecurseTestCollidersProcessTouch(FNode n, FUICollider collider, Vector2 mousePos, bool childrenCanBlock)
	{
		// Returns true when the target collider is reached first, false when another enabled,
		// non-pass-through collider under the mouse is found first, and null when this subtree
		// decides nothing. Children are tested from last to first and before the node itself, and
		// the first decided result ends the walk.
		if (n == null)
		{
			return false;
		}

		if (collider == null)
		{
			return false;
		}

		int count = n.GetChildCount();

		for (int i = count - 1; i >= 0; i--)
		{
			System.Nullable<bool> result = RecurseTestCollidersProcessTouch(n.GetChildAt(i), collider, mousePos, childrenCanBlock);
			if (result.HasValue)
			{
				return result.Value;
			}
		}

		FUICollider n2 = n as FUICollider;
		if (n2 == null)
		{
			return null;
		}

		if (n2 == collider)
		{
			//returned value true includes itself in this list of order-independent colliders
			return true;
		}

		if (!n2.Enabled)
		{
			//null includes the disabled collider in this list of colliders
			return null;
		}

		if (n2.PassThrough)
		{
			//null includes the passedThroutg collider in this list of colliders 
			return null;
		}

		// A covering collider blocks, unless childrenCanBlock is false and it lies under the
		// target's parent, such as a sibling of the target or anything nested beneath one.
		bool containsPoint = n2.ContainsPoint(mousePos, null);
		if (containsPoint)
		{
			if (!childrenCanBlock && n2.HasParentInHierarchy(collider.Parent))
			{
				return null;
			}
			return false;
		}

		return null;
	}
}
