/*
 * Extends the XML element helpers to the fixed-point types Fix64, FixVector2, FixVector3 and
 * FPoint2. Reading follows the same overload shapes as the base helpers, parsing attribute text
 * through FParseCoreUtilTypes. Writing converts each value to text and hands it to
 * FXmlElementExtensions' AddChild and AddAttribute, so namespace and attribute handling stay in
 * one place.
 */
using System.Xml;
using System.Collections.Generic;

public static class FXmlElementExtensionsCoreUtilTypes {
    #region Attribs

    /// <summary>
    /// result is replaced only when TryParseFix64 succeeds; otherwise it keeps the caller's value
    /// and false is returned. The vector and point overloads below follow the same pattern.
    /// </summary>
    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref Fix64 result) { Fix64 val; if (FParseCoreUtilTypes.TryParseFix64(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref Fix64 result, Fix64 defaultResult) { return FParseCoreUtilTypes.TryParseFix64(element.GetAttribute(attribName), out result, defaultResult); }
    public static Fix64 GetAttrib(this System.Xml.XmlElement element, string attribName, Fix64 defaultResult) { return FParseCoreUtilTypes.ParseFix64(element.GetAttribute(attribName), defaultResult); }

    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref FixVector3 result) { FixVector3 val; if (FParseCoreUtilTypes.TryParseFixVector3(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }

    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref FixVector3 result, FixVector3 defaultResult) { return FParseCoreUtilTypes.TryParseFixVector3(element.GetAttribute(attribName), out result, defaultResult); }
    public static FixVector3 GetAttrib(this System.Xml.XmlElement element, string attribName, FixVector3 defaultResult) { return FParseCoreUtilTypes.ParseFixVector3(element.GetAttribute(attribName), defaultResult); }

    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref FixVector2 result) { FixVector2 val; if (FParseCoreUtilTypes.TryParseFixVector2(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref FixVector2 result, FixVector2 defaultResult) { return FParseCoreUtilTypes.TryParseFixVector2(element.GetAttribute(attribName), out result, defaultResult); }
    public static FixVector2 GetAttrib(this System.Xml.XmlElement element, string attribName, FixVector2 defaultResult) { return FParseCoreUtilTypes.ParseFixVector2(element.GetAttribute(attribName), defaultResult); }

    /// <summary>
    /// GetAttribute gives an empty string for a missing attribute, so FParseCoreUtilTypes decides
    /// whether that counts as a failure.
    /// </summary>
    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref FPoint2 result) {
        FPoint2 val;
        if (FParseCoreUtilTypes.TryParseFPoint2(element.GetAttribute(attribName), out val)) {
            result = val;
            return true;
        }
        return false;
    }
    public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref FPoint2 result, FPoint2 defaultResult) { return FParseCoreUtilTypes.TryParseFPoint2(element.GetAttribute(attribName), out result, defaultResult); }
    public static FPoint2 GetAttrib(this System.Xml.XmlElement element, string attribName, FPoint2 defaultResult) { return FParseCoreUtilTypes.ParseFPoint2(element.GetAttribute(attribName), defaultResult); }
    #endregion Attribs



    public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, Fix64 childValue, params object[] attributePairs) {
        // Fix64 is written via its own ToString; whether that text parses back through ParseFix64
        // depends on the two unshown methods agreeing.
        return FXmlElementExtensions.AddChild(element, childName, childValue.ToString(), attributePairs);
    }

    /// <summary>
    /// The call names FXmlElementExtensions, so it goes straight to the string overload there
    /// rather than back into this object overload; a null childValue throws at ToString.
    /// </summary>
    public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, object childValue, params object[] attributePairs) {
        return FXmlElementExtensions.AddChild(element, childName, childValue.ToString(), attributePairs);
    }

    public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, Fix64> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry") {
        XmlElement child = FXmlElementExtensions.AddChild(element, childName);
        foreach (KeyValuePair<string, Fix64> pair in dict)
            FXmlElementExtensions.AddChild(child, entryName, null, keyName, pair.Key, valueName, pair.Value);
        return child;
    }

    public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, Fix64 attribValue) {
        return FXmlElementExtensions.AddAttribute(element, attribName, attribValue.ToString());
    }

    public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, FPoint2 attribValue) {
        // FPoint2 is written with ToStringSimple and the vectors with ToString(""); reading them
        // back relies on the matching FParseCoreUtilTypes parsers accepting those formats.
        return FXmlElementExtensions.AddAttribute(element, attribName, attribValue.ToStringSimple());
    }

    public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, FixVector2 attribValue) {
        return FXmlElementExtensions.AddAttribute(element, attribName, attribValue.ToString(""));
    }

    public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, FixVector3 attribValue) {
        return FXmlElementExtensions.AddAttribute(element, attribName, attribValue.ToString(""));
    }
}
