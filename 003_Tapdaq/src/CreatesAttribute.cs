using System;

/// <summary>
/// Put on an enum value: names the class that value creates (read back with GetEnumAttrib).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CreatesAttribute : Attribute
{
    public CreatesAttribute(Type createsType)
    {
        CreatesType = createsType;
    }

    public Type CreatesType { get; private set; }
}
