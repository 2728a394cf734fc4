/// <summary>
/// Orders log levels from None (0) up to Error (3) by rising severity.
/// </summary>
public enum GoLogLevel
{
    None,
    Info,
    Warn,
    Error
}
