using System.Xml;

/// <summary>
/// Builds the nodes, results and requirements of loot tables from their XML, and finds tables by name.
/// </summary>
public interface ILootTableManager<ContextType, ResultType> : IRequirementManager<ContextType> where ResultType : class
{
    FLootNode<ContextType, ResultType> GetRootNode(string name);
    FLootNode<ContextType, ResultType> AllocateNodeForXmlElement(XmlElement xmlNode);
    ResultType GetResultForXmlElement(XmlElement xmlNode);
}
