/// <summary>
/// How a delta entry changes a value. Marked [SaveEnum] so saved entries load back under their own
/// operation (an enum without it reads back as the default).
/// </summary>
[SaveEnum]
public enum DeltaOps
{
    None,
    Set,
    Add,
    Multiply,
    Divide,
}
