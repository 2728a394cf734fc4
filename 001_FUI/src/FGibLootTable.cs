/*
 * Loads named gib loot tables from XML and evaluates them into prefab lists. The manager builds
 * one FGibLootTable per element child of the XML root, and each table parses its subtree into a
 * root node. Loot nodes call back into the manager to allocate child nodes. Prefab elements become
 * result nodes whose GameObject is fetched by name from asset bundles, and no requirements are
 * allocated.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//-------------------------------------------------------------------
public abstract class FGibLootNode:FLootNode<FPlayer,GameObject>
{
	private FGibLootNode(FGibLootTableManager manager)
		:base(manager)
	{
	}
}

//-------------------------------------------------------------------
public class FGibLootTable
{
	public string Name;
	public FLootNode<FPlayer,GameObject> Root=new FLootNodeAnd<FPlayer,GameObject>(FApp.GibLootTableManager);
	
	//-------------------------------------------------------------------
	public void Evaluate(FPlayer visWorld,List<GameObject> resultItems,FRandom random)
	{
		Root.Evaluate(visWorld,resultItems,random);
	}
	
	//-------------------------------------------------------------------
	public bool LoadXml(XmlElement xmlRoot)
	{
		// The Name attribute becomes this table's key in the manager's dictionary.
		Name=xmlRoot.GetAttribute("Name");

		bool result=Root.LoadXml(xmlRoot);

		return(result);
	}
}

//-------------------------------------------------------------------
public class FGibLootTableManager:ILootTableManager<FPlayer,GameObject>,IRequirementManager<FPlayer>
{
	public Dictionary<string,FGibLootTable> LootTables {get{return(mLootTables);}}
	protected Dictionary<string,FGibLootTable> mLootTables=new Dictionary<string,FGibLootTable>();
	
	//-------------------------------------------------------------------
	public bool AddLootTables(string filename)
	{
		XmlElement root=FUtil.LoadXmlAsset(filename);
		if(root==null){return(false);}
		
		// LoadXml clears the dictionary, so earlier tables are copied first and written back
		// afterward. A name present both before and in the new file keeps its earlier table.
		Dictionary<string,FGibLootTable> previous=new Dictionary<string,FGibLootTable>(mLootTables);
		bool result=LoadXml(root);
		foreach(KeyValuePair<string,FGibLootTable> pair in previous){mLootTables[pair.Key]=pair.Value;}
		return(result);
	}
	
	//-------------------------------------------------------------------
	public bool LoadXml(XmlElement root)
	{
		bool result=true;

		mLootTables.Clear();
		foreach(XmlNode childNode in root.ChildNodes)
		{
			// Text and comment nodes are skipped; each element child is one table.
			if(childNode.NodeType!=XmlNodeType.Element){continue;}

			FGibLootTable table=new FGibLootTable();
			bool success=table.LoadXml(childNode as XmlElement);
			if(success)
			{
				// A duplicate name keeps the first table loaded and is not counted as a failure.
				if(mLootTables.ContainsKey(table.Name)){continue;}
				mLootTables.Add(table.Name,table);
			}
			else
			{
				// A failed table is dropped, but the remaining ones still load; the caller only
				// learns that at least one failed.
				result=false;
			}
		}
		
		return(result);
	}
	
	//-------------------------------------------------------------------
	public FGibLootTable GetLootTable(string name)
	{
		FGibLootTable table;
		if(mLootTables.TryGetValue(name,out table))
		{
			return(table);
		}
		return(null);
	}
	
	//-------------------------------------------------------------------
	public void Clear()
	{
		mLootTables.Clear();
	}
	
	//-------------------------------------------------------------------
	public FLootNode<FPlayer,GameObject> GetRootNode(string name)
	{
		FGibLootTable table=GetLootTable(name);
		if(table==null){return(null);}
		return(table.Root);
	}

	//-------------------------------------------------------------------
	public FLootNode<FPlayer,GameObject> AllocateNodeForXmlElement(XmlElement xmlNode)
	{
		// Prefab elements become leaf result nodes; other element names go to the shared loot-node
		// factory along with this manager.
		if(xmlNode.Name=="Prefab")
		{
			return(new FLootNodeResult<FPlayer,GameObject>(this));
		}
		return(FLootNode<FPlayer,GameObject>.AllocateNodeForXmlElement(xmlNode,this));
	}
		
	//-------------------------------------------------------------------
	public GameObject GetResultForXmlElement(XmlElement xmlNode)
	{
		string name=xmlNode.GetAttrib("Name");
		// The Name attribute is an asset name, looked up as a GameObject.
		return(FAssetBundleManager.Get<GameObject>(name));
	}
	
	//-------------------------------------------------------------------
	public FRequirement<FPlayer> AllocateRequirementForXmlElement(XmlElement element)
	{
		return(null);
	}
}
