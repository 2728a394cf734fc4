/// <summary>
/// Receives animation tag callbacks keyed by an action ID: a fired tag, a loop, and an end.
/// </summary>
public interface IAnimTagResponder {
	void FireTag( FAnimTag tag, int actionID );
	void FireLoopTag( int actionID );
	void FireEndTag( int actionID );
}
