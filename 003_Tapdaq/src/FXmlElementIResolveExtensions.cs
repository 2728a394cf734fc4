/*
 * Attribute readers that first pass the raw attribute text through an IResolveDefines resolver and
 * then return or parse the resolved string as a string, float, bool or Unity vector. They mirror
 * the plain vector readers: ref forms without a default change result only when parsing succeeds.
 * Forms with a default leave that choice to FParse or FParseUnityTypes.
 */
using System.Xml;
using UnityEngine;

public static class FXmlElementIResolveExtensions
{
    public static string GetAttribStr(this XmlElement element, string attribName, IResolveDefines resolver)
    {
        // A missing attribute reaches the resolver as an empty string, since
        // XmlElement.GetAttribute returns empty rather than null.
        return resolver.ResolveDefines(element.GetAttribute(attribName));
    }

    public static string GetAttribStr(this XmlElement element, string attribName, IResolveDefines resolver, string defaultResult)
    {
        // HasAttribute separates an absent attribute, which returns defaultResult without
        // resolving it, from a present but empty one, which is still resolved.
        if (!element.HasAttribute(attribName)) { return defaultResult; }
        return resolver.ResolveDefines(element.GetAttribute(attribName));
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref float result)
    {
        float parsed;
        string resolved = resolver.ResolveDefines(element.GetAttribute(attribName));
        if (FParse.TryParseFloat(resolved, out parsed, 0f))
        {
            result = parsed;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike the float reader, this gives no success flag, and result keeps its old value when the
    /// resolved text does not parse as a bool.
    /// </summary>
    public static void GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref bool result)
    {
        bool parsed;
        if (FParse.TryParseBool(resolver.ResolveDefines(element.GetAttribute(attribName)), out parsed, false))
        {
            result = parsed;
        }
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref Vector2 result, Vector2 defaultResult)
    {
        return FParseUnityTypes.TryParseVector2(resolver.ResolveDefines(element.GetAttribute(attribName)), out result, defaultResult);
    }

    public static Vector2 GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, Vector2 defaultResult)
    {
        return FParseUnityTypes.ParseVector2(resolver.ResolveDefines(element.GetAttribute(attribName)), defaultResult);
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref Vector3 result)
    {
        Vector3 parsed;
        if (FParseUnityTypes.TryParseVector3(resolver.ResolveDefines(element.GetAttribute(attribName)), out parsed, default(Vector3)))
        {
            result = parsed;
            return true;
        }
        return false;
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref Vector3 result, Vector3 defaultResult)
    {
        return FParseUnityTypes.TryParseVector3(resolver.ResolveDefines(element.GetAttribute(attribName)), out result, defaultResult);
    }

    public static Vector3 GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, Vector3 defaultResult)
    {
        return FParseUnityTypes.ParseVector3(resolver.ResolveDefines(element.GetAttribute(attribName)), defaultResult);
    }
}
