/// <summary>
/// Game type of a campaign or map, read by name from the campaign XML; None is not a valid type.
/// </summary>
public enum FSalsaGameType
{
    None,
    Drop,
    Hook,
}
