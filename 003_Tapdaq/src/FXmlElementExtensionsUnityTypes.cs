/*
 * XmlElement extensions that read an attribute as a Vector2, Vector3 or Vector4 through
 * FParseUnityTypes, in three forms per type. The ref form without a default changes result only on
 * a successful parse. The ref form with a default hands result to the TryParse call as its out
 * target. The value form returns the parsed vector or the supplied default.
 */
using System.Xml;
using UnityEngine;

public static class FXmlElementExtensionsUnityTypes
{
    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector2 result)
    {
        Vector2 parsed;
        // Parsing into a local keeps the caller's value intact when the attribute is missing or
        // malformed; only success overwrites result.
        if (FParseUnityTypes.TryParseVector2(element.GetAttribute(attribName), out parsed, default(Vector2)))
        {
            result = parsed;
            return true;
        }
        return false;
    }

    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector2 result, Vector2 defaultResult)
    {
        // Result is passed as out, so TryParseVector2 always assigns it, unlike the overload
        // above, which leaves it untouched on failure.
        return FParseUnityTypes.TryParseVector2(element.GetAttribute(attribName), out result, defaultResult);
    }

    public static Vector2 GetAttrib(this XmlElement element, string attribName, Vector2 defaultResult)
    {
        // There is no success flag, so callers cannot tell a parsed value equal to the default
        // from a failed parse.
        return FParseUnityTypes.ParseVector2(element.GetAttribute(attribName), defaultResult);
    }

    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector3 result)
    {
        Vector3 parsed;
        if (FParseUnityTypes.TryParseVector3(element.GetAttribute(attribName), out parsed, default(Vector3)))
        {
            result = parsed;
            return true;
        }
        return false;
    }

    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector3 result, Vector3 defaultResult)
    {
        return FParseUnityTypes.TryParseVector3(element.GetAttribute(attribName), out result, defaultResult);
    }

    public static Vector3 GetAttrib(this XmlElement element, string attribName, Vector3 defaultResult)
    {
        return FParseUnityTypes.ParseVector3(element.GetAttribute(attribName), defaultResult);
    }

    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector4 result)
    {
        Vector4 parsed;
        if (FParseUnityTypes.TryParseVector4(element.GetAttribute(attribName), out parsed, default(Vector4)))
        {
            result = parsed;
            return true;
        }
        return false;
    }

    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector4 result, Vector4 defaultResult)
    {
        return FParseUnityTypes.TryParseVector4(element.GetAttribute(attribName), out result, defaultResult);
    }

    public static Vector4 GetAttrib(this XmlElement element, string attribName, Vector4 defaultResult)
    {
        return FParseUnityTypes.ParseVector4(element.GetAttribute(attribName), defaultResult);
    }
}
