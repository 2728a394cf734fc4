/// <summary>
/// Tracks an entity action's lifecycle; NotStarted is 0, so an unset value reads as not started.
/// </summary>
public enum FEntityActionState {
	NotStarted,
	Running,
	Stopped
}
