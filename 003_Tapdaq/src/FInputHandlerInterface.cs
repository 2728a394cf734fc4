/// <summary>
/// Defines the contract for an input handler, with one method per event kind that takes a time
/// delta and the event, plus a name for the handler.
/// </summary>
public interface FInputHandlerInterface {
	void HandleKeyEvent( float deltaTime, FKeyEvent e );
	void HandleScrollWheelEvent( float deltaTime, FScrollWheelEvent e );
	void HandleTextEntryEvent ( float deltaTime, FTextEntryEvent e );
	void HandleTouchEvent( float deltaTime, FTouch t );
	void HandleGamepadEvent( float deltaTime, FGamepadEvent e );

	string InputHandlerName { get; }
}
