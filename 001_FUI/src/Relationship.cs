/// <summary>
/// Whose item a GO tree enumeration item stands for.
/// </summary>
public enum Relationship
{
    Player,
}
