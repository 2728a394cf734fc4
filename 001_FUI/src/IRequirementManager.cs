using System.Xml;

/// <summary>
/// Builds a requirement from its XML element.
/// </summary>
public interface IRequirementManager<ContextType>
{
    FRequirement<ContextType> AllocateRequirementForXmlElement(XmlElement element);
}
