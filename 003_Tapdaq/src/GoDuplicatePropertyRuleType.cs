/// <summary>
/// Sets the rule for a duplicate property: do nothing, remove the running property, or skip the new
/// one.
/// </summary>
public enum GoDuplicatePropertyRuleType
{
    None,
    RemoveRunningProperty,
    DontAddCurrentProperty
}
