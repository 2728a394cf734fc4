/*
 * Extension helpers that let input handlers classify Unity GUI events and claim FBaseInputEvent
 * subclasses only when they match what the handler wants. Each ConsumeMatching method checks every
 * criterion first and only then calls Consume. A mismatched event therefore stays available to
 * later handlers, and the return value says whether this handler took it.
 */
using UnityEngine;

public static class FInputExtensions
{
		public static bool IsValidKeyEvent(this Event e) 
		{
				return e != null && e.isKey && (e.type == EventType.KeyUp || e.type == EventType.KeyDown);
		}

		/// <summary>
		/// Accepts exactly the same events as IsValidKeyEvent: any non-null key-up or key-down.
		/// </summary>
		public static bool IsValidTextEntryEvent(this Event e)
		{
				return e != null && e.isKey && (e.type == EventType.KeyUp || e.type == EventType.KeyDown);
		}

		public static bool IsValidScrollWheelEvent(this Event e)
		{
				return e != null && e.isScrollWheel;
		}

		public static bool IsValidMouseEvent(this Event e) 
		{
				return e != null && e.isMouse;
		}

		public static bool ConsumeMatchingScrollWheelEvent(this FScrollWheelEvent scrollWheelEvent, FInputHandlerInterface handler, FScrollWheelEvent.Dir dir)
		{
				if (scrollWheelEvent.IsMatchingScrollWheelEvent(handler, dir)) { return scrollWheelEvent.Consume(handler); }
				return false;
		}

		public static bool IsMatchingScrollWheelEvent(this FScrollWheelEvent scrollWheelEvent, FInputHandlerInterface handler, FScrollWheelEvent.Dir dir)
		{
				// An already consumed event never matches, so ConsumeMatchingScrollWheelEvent
				// reports false for it before reaching Consume.
				if (scrollWheelEvent == null || scrollWheelEvent.Consumed) { return false; }

				// Only the flag for the requested direction is tested; if an event reports both Up
				// and Right, it matches either Dir.Up or Dir.Right.
				bool scrollUp = (dir == FScrollWheelEvent.Dir.Up && scrollWheelEvent.Up);
				bool scrollDown = (dir == FScrollWheelEvent.Dir.Down && scrollWheelEvent.Down);
				bool scrollLeft = (dir == FScrollWheelEvent.Dir.Left && scrollWheelEvent.Left);
				bool scrollRight = (dir == FScrollWheelEvent.Dir.Right && scrollWheelEvent.Right);
				return scrollUp || scrollDown || scrollLeft || scrollRight; 
		}

		public static bool ConsumeMatchingKeyEvent(this FKeyEvent keyEvent, FInputHandlerInterface handler, KeyCode keyCode, EventModifiers mods = EventModifiers.None, bool down = true, bool initialOnly = true)
		{
				if (keyEvent == null) { return false; }
				if (keyEvent.KeyCode != keyCode) { return false; }
				if (!keyEvent.ModsMatch(mods)) { return false; }
				if (down != keyEvent.Down) { return false; }
				// With the defaults, only a key-down event marked Initial matches; pass
				// initialOnly false to accept non-initial events too.
				if (initialOnly && !keyEvent.Initial) { return false; }

				bool consumed = keyEvent.Consume(handler);
				return consumed;
		}

  public static bool ConsumeMatchingGamepadEvent(this FGamepadEvent gamepadEvent, FInputHandlerInterface handler, int actionID, bool down, bool initialOnly)
  {
    if ( gamepadEvent == null ) { return false; }
    if ( gamepadEvent.ActionID != actionID ) { return false; }
    if ( gamepadEvent.Down != down ) { return false; }
    if ( gamepadEvent.Initial == false && initialOnly ) { return false; }

    bool consumed = gamepadEvent.Consume( handler );
    return consumed;
  }

  public static bool ConsumeMatchingGamepadEvent(this FGamepadEvent gamepadEvent, FInputHandlerInterface handler, int[] actionIDs, bool down, bool initialOnly)
  {
    if ( gamepadEvent == null ) { return false; }
    if ( gamepadEvent.Down != down ) { return false; }
    if ( gamepadEvent.Initial == false && initialOnly ) { return false; }

    // The ID list is scanned last, after the cheaper down and initial checks.
    if ( actionIDs.Contains( gamepadEvent.ActionID ) == false ) { return false; }

    bool consumed = gamepadEvent.Consume( handler );
    return consumed;
  }
}
