/*
 * Creates an instance of a concrete class derived from (or equal to) T, chosen by the name given
 * in XML (Type="..."). The name may be the class name or the short name below T's own name
 * (FTypeUtils.StripBaseTypeName), compared without case: for T = FEffect<X>, "Damage" and
 * "FEffectDamage" both give FEffectDamage. A generic class is closed with T's type arguments.
 * Returns null when no such class exists or the name is empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class FDerivedTypeFactory<T> where T : class
{
    private static Dictionary<string, Type> mTypesByName;

    public static T Create(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return null;
        }

        Dictionary<string, Type> types = GetTypesByName();
        Type type;
        if (!types.TryGetValue(typeName, out type) &&
            !types.TryGetValue(FTypeUtils.StripBaseTypeName(typeName, typeof(T)), out type))
        {
            return null;
        }
        return (T)Activator.CreateInstance(type, true);
    }

    // Every constructible class assignable to T, under its full name and its short name.
    private static Dictionary<string, Type> GetTypesByName()
    {
        lock (typeof(FDerivedTypeFactory<T>))
        {
            if (mTypesByName != null)
            {
                return mTypesByName;
            }

            Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            Type baseType = typeof(T);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] asmTypes;
                try
                {
                    asmTypes = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    asmTypes = e.Types;
                }

                foreach (Type candidate in asmTypes)
                {
                    Type type = Close(candidate, baseType);
                    if (type == null || type.IsAbstract || type.IsInterface || !baseType.IsAssignableFrom(type))
                    {
                        continue;
                    }
                    if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    {
                        continue;
                    }

                    string name = FTypeUtils.StripGenericArity(type.Name);
                    types[name] = type;
                    types[FTypeUtils.StripBaseTypeName(name, baseType)] = type;
                }
            }

            mTypesByName = types;
            return mTypesByName;
        }
    }

    // A generic class definition is closed with the base's type arguments when the counts match.
    private static Type Close(Type candidate, Type baseType)
    {
        if (candidate == null)
        {
            return null;
        }
        if (!candidate.IsGenericTypeDefinition)
        {
            return candidate;
        }

        Type[] args = baseType.IsGenericType ? baseType.GetGenericArguments() : Type.EmptyTypes;
        if (args.Length == 0 || candidate.GetGenericArguments().Length != args.Length)
        {
            return null;
        }
        try
        {
            return candidate.MakeGenericType(args);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
