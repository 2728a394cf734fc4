/// <summary>
/// Lists tween states; Running is 0, so an unset value reads as Running.
/// </summary>
public enum GoTweenState
{
    Running,
    Paused,
    Complete,
    Destroyed
}
