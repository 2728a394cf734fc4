/// <summary>
/// A value of type T made from a default value and a list of delta entries (set, add, multiply, divide).
/// </summary>
public interface IDeltaVariable<T>
{
}
