/*
 * Builds a typed delegate to a method found by name: a static method of a type
 * (GetStaticDelegate) or an instance method bound to an object (GetDelegate). The method may be
 * public or not, and is chosen by the delegate's parameter types. Returns null when there is no
 * such method.
 */
using System;
using System.Reflection;

public static class FReflectionExtensions
{
    private const BindingFlags cAnyAccess = BindingFlags.Public | BindingFlags.NonPublic;

    public static T GetStaticDelegate<T>(this Type type, string methodName) where T : Delegate
    {
        MethodInfo method = FindMethod(type, methodName, BindingFlags.Static, typeof(T));
        return method == null ? null : (T)Delegate.CreateDelegate(typeof(T), method, false);
    }

    public static T GetDelegate<T>(this object obj, string methodName) where T : Delegate
    {
        MethodInfo method = FindMethod(obj.GetType(), methodName, BindingFlags.Instance, typeof(T));
        return method == null ? null : (T)Delegate.CreateDelegate(typeof(T), obj, method, false);
    }

    // Searches the type and its bases (private methods of a base are not visible from the derived type).
    private static MethodInfo FindMethod(Type type, string methodName, BindingFlags flags, Type delegateType)
    {
        ParameterInfo[] parameters = delegateType.GetMethod("Invoke").GetParameters();
        Type[] parameterTypes = new Type[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            parameterTypes[i] = parameters[i].ParameterType;
        }

        for (Type t = type; t != null; t = t.BaseType)
        {
            MethodInfo method = t.GetMethod(methodName, flags | cAnyAccess | BindingFlags.DeclaredOnly, null, parameterTypes, null);
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }
}
