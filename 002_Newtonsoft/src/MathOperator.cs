/// <summary>
/// Comparison a requirement applies to a count; read by name from data. BET is inclusive between two
/// values and NBT outside them.
/// </summary>
public enum MathOperator
{
    None,
    EQ,
    NEQ,
    LT,
    LTE,
    GT,
    GTE,
    BET,
    NBT,
}
