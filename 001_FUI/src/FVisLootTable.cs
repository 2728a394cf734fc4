/*
 * Loads named loot tables from XML whose results are plain strings and keeps them by name in
 * FVisLootTableManager. Each table is an And node whose children are built through the manager's
 * ILootTableManager callbacks. String elements become result nodes carrying their Name attribute,
 * other elements go to the generic node allocator, and requirements are never created. Evaluate
 * runs a table's root against a world and appends the result strings to a list the caller
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public abstract class FVisLootNode : FLootNode<FWorld, string>
{
	private FVisLootNode(FVisLootTableManager manager)
		: base(manager)
	{}
}


public class FVisLootTable
{
	public string Name;
	/// <summary>
	/// Every table root is an And node tied to the app's shared manager, and LoadXml fills its
	/// children from the table element.
	/// </summary>
	public FLootNode<FWorld, string> Root = new FLootNodeAnd<FWorld, string>(FApp.VisLootTableManager);

	public FVisLootTable()
	{}

	public void Evaluate(FWorld visWorld, List<string> resultItems, FRandom random)
	{
		Root.Evaluate(visWorld, resultItems, random);
	}

	public bool LoadXml(XmlElement xmlRoot)
	{
		Name = xmlRoot.GetAttribute("Name");
		bool result = Root.LoadXml(xmlRoot);
		return result;
	}
}


public class FVisLootTableManager : ILootTableManager<FWorld, string>, IRequirementManager<FWorld>
{
	protected Dictionary<string, FVisLootTable> mLootTables = new Dictionary<string, FVisLootTable>();


	public FVisLootTableManager()
	{}

	public Dictionary<string, FVisLootTable> LootTables { get { return mLootTables; } }

	public bool AddLootTables(string filename)
	{
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
			return false;

		// LoadXml clears the dictionary, so the earlier tables are saved here and copied back
		// afterwards; where a name exists in both, the earlier table wins.
		Dictionary<string, FVisLootTable> previous = new Dictionary<string, FVisLootTable>(mLootTables);
		bool result = LoadXml(root);
		foreach (KeyValuePair<string, FVisLootTable> pair in previous)
			mLootTables[pair.Key] = pair.Value;
		return result;
	}

	public bool LoadXml(XmlElement root)
	{
		bool result = true;
		mLootTables.Clear();
		foreach (XmlNode node in root.ChildNodes)
		{
            if (node.NodeType != XmlNodeType.Element)
                continue;
            
            FVisLootTable lt = new FVisLootTable();
            bool success = lt.LoadXml(node as XmlElement);
            // A failed table makes the whole load report false, but the remaining tables still
            // load. For a duplicate name the first table is kept.
            if (success)
			{
				if (mLootTables.ContainsKey(lt.Name))
					continue;

				mLootTables.Add(lt.Name, lt);
			}
			else
			{
				result = false;
			}
		}

		return result;
	}

	public FVisLootTable GetLootTable(string name)
	{
		FVisLootTable result = null;
		if (mLootTables.TryGetValue(name, out result))
			return result;
		return null;
	}

	public void Clear()
	{
		mLootTables.Clear();
	}


	// ILootTableManager
	public FLootNode<FWorld, string> GetRootNode(string name)
	{
		FVisLootTable lt = GetLootTable(name);
		if (lt == null)
			return null;
		return lt.Root;
	}

	public FLootNode<FWorld, string> AllocateNodeForXmlElement(XmlElement xmlNode)
	{
		if (xmlNode.Name == "String")
			return new FLootNodeResult<FWorld, string>(this);

		return FLootNode<FWorld, string>.AllocateNodeForXmlElement(xmlNode, this);
	}

	public string GetResultForXmlElement(XmlElement xmlNode)
	{
		return xmlNode.GetAttrib("Name");
	}

	public FRequirement<FWorld> AllocateRequirementForXmlElement(XmlElement element)
	{
		// Returns null for every element, so these tables carry no requirements.
		return null;
	}
}
