using System.Xml;

/// <summary>
/// A value that writes itself under a named child of an XML element and reads itself back from it
/// (FXmlJsonValueConverter stores such values as XML text).
/// </summary>
public interface IXmlSerializableIXTENOR
{
    void SerializeXml(XmlElement root, string name);
    void LoadXml(XmlElement root, string name);
}
