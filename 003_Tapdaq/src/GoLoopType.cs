/// <summary>
/// Selects a loop mode, restarting from the beginning or ping-ponging; RestartFromBeginning is 0,
/// the default.
/// </summary>
public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}
