/*
 * Type name helpers for the classes built by name from XML (see FDerivedTypeFactory): a derived
 * class is named after its base plus a short name, e.g. "FRequirementHasItem" for the short name
 * "HasItem" of FRequirement<T>. Generic arity suffixes ("`1") are not part of these names.
 */
using System;

public static class FTypeUtils
{
    // "Name`1" -> "Name"
    public static string StripGenericArity(string typeName)
    {
        int tick = typeName.IndexOf('`');
        return tick >= 0 ? typeName.Substring(0, tick) : typeName;
    }

    // The short name of typeName below baseType: StripBaseTypeName("FEffectDamage", typeof(FEffect<X>))
    // is "Damage". A name that does not start with the base name, or is the base name itself, is
    // returned without its arity suffix.
    public static string StripBaseTypeName(string typeName, Type baseType)
    {
        string name = StripGenericArity(typeName);
        string baseName = StripGenericArity(baseType.Name);
        if (name.Length > baseName.Length && name.StartsWith(baseName, StringComparison.Ordinal))
        {
            return name.Substring(baseName.Length);
        }
        return name;
    }
}
