/*
 * Merges mouse GUI events and Unity touches into one record holding both raw screen pixels and a
 * Futile-space Position, plus the phase that FInputManager's single-touch logic switches on. Mouse
 * events always use FingerID 0 and carry their button, while touches use ButtonID -1. Consume
 * records only the first consumer.
 */
using UnityEngine;


public class FTouch : FBaseInputEvent
{
	#region Static Unity hand-offs -- careful!
	public int FingerID;
	public int ButtonID;
	public Vector2 RawPosition;
	public Vector2 Position;
	public int TapCount;
	public TouchPhase Phase;
	#endregion

	private FTouch()
	{
	}

	// offsetAndScale is a Vector3 because the axes are reversed and one is the inverse of displayScale
	// x, y are the negated origins
	// z = 1f / Futile.displayScale
	private FTouch(Event e, Vector3 offsetAndScale)
	{
		float x = e.mousePosition.x;//Input.mousePosition.x doesn't track
		// GUI mouse positions count down from the top of the screen, so y is flipped to match
		// Touch positions: on a 768-pixel-high screen, a GUI y of 100 becomes 668.
		float y = Screen.height - e.mousePosition.y;//the Input version is reversed
		
		float originX = offsetAndScale.x;
		float originY = offsetAndScale.y;
		float displayScale = offsetAndScale.z;
		
		float offX = (x + originX) * displayScale;
		float offY = (y + originY) * displayScale;
		
		FingerID = 0;
		ButtonID = e.button;
		RawPosition.x = x;
		RawPosition.y = y;
		Position.x = offX;
		Position.y = offY; 
		TapCount = 1;

		// MouseUp maps to Ended; every event other than MouseDown and MouseUp, dragged or not, is
		// reported as Moved.
		if (e.type == EventType.MouseDown)
		{
			Phase = TouchPhase.Began;
		}
		else if (e.type == EventType.MouseUp)
		{
			Phase = TouchPhase.Ended;
		}
		else if (e.type == EventType.MouseDrag)
		{
			Phase = TouchPhase.Moved;
		}
		else
		{
			Phase = TouchPhase.Moved;
		}
	}

	private FTouch(Touch t, Vector3 offsetAndScale)
	{
		float x = t.position.x;
		float y = t.position.y;
		
		float originX = offsetAndScale.x;
		float originY = offsetAndScale.y;
		float displayScale = offsetAndScale.z;
		
		float offX = (x + originX) * displayScale;
		float offY = (y + originY) * displayScale;
		
		FingerID = t.fingerId;
		ButtonID = -1;
		RawPosition.x = x;
		RawPosition.y = y;
		Position.x = offX;
		Position.y = offY;
		TapCount = t.tapCount;
		Phase = t.phase;
	}
	
	public void Consume(FSingleTouchableInterface touchable)
	{
		// Later calls are ignored, so ConsumedBy names the first consumer; a null touchable, or
		// one without a LogName, is recorded as "null".
		if (Consumed)
		{
			return;
		}
		string name = "null";
		if (touchable != null && !string.IsNullOrEmpty(touchable.LogName))
		{
			name = touchable.LogName;
		}
		
		Consumed = true;
		ConsumedBy = name;
	}
	
	/// <summary>
	/// All fields keep their defaults: FingerID 0, zero positions, and Phase Began, the first
	/// TouchPhase value.
	/// </summary>
	public static FTouch CreateHackEmptyTouch()
	{
		return new FTouch();
	}
	
	public static FTouch CreateTouchEvent(Event e, Vector3 offsetAndScale)
	{
		if (e == null)
		{
			return null;
		}
		
		return new FTouch(e, offsetAndScale);
	}

	// offsetAndScale is a Vector3 because the axes are reversed and one is the inverse of displayScale
	// x, y are the negated origins
	// z = 1f / Futile.displayScale
	public static FTouch CreateTouchEvent(Touch t, Vector3 offsetAndScale)
	{
		return new FTouch(t, offsetAndScale);
	}

	public override string ToString()
	{
		return string.Format("TouchEvent -> FingerID:{0}, ButtonID:{1}, RawPosition:{2}, Position:{3}, TapCount:{4}, Phase:{5}",
		                     FingerID, ButtonID, RawPosition, Position, TapCount, Phase);
	}
}
