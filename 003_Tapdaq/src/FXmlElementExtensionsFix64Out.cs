/*
 * The out form of reading a Fix64 attribute (FAnimTag.LoadXml): true when the attribute holds a
 * Fix64, otherwise the result is the default and false is returned.
 */
using System.Xml;

public static class FXmlElementExtensionsFix64Out
{
    public static bool GetAttrib(this XmlElement element, string attribName, out Fix64 result, Fix64 defaultResult = default(Fix64))
    {
        return FParseCoreUtilTypes.TryParseFix64(element.GetAttribute(attribName), out result, defaultResult);
    }
}
