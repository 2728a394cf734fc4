/// <summary>
/// Defines the contract for an object that follows one touch from began through moved to ended or
/// canceled, receives extra touches when WantAdditionalTouches is set, and exposes its node.
/// </summary>
public interface FSingleTouchableInterface {
	bool HandleSingleTouchBegan( FTouch touch, FSingleTouchableInterface ignoreTouchable=null );
	void HandleSingleTouchMoved( FTouch touch );
	void HandleSingleTouchEnded( FTouch touch );
	void HandleSingleTouchCanceled( FTouch touch );
	void HandleAdditionalTouch( FTouch touch );
	
	string LogName { get; }
	FNode SingleTouchableNode { get; }
	bool WantAdditionalTouches { get; }
}
