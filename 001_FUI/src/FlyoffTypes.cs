/// <summary>
/// Kind of a flyoff string; Gold and Health flyoffs can merge with active ones of the same kind.
/// </summary>
public enum FlyoffTypes
{
    None,
    Gold,
    Health,
}
