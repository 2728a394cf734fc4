/// <summary>
/// Picks which Unity update loop drives the work, or a loop that ignores time scale.
/// </summary>
public enum GoUpdateType
{
    Update,
    LateUpdate,
    FixedUpdate,
    TimeScaleIndependentUpdate
}
