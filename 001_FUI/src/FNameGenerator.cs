/*
 * Loads three pools of names from an XML asset and produces random names. LoadXml reads the root's
 * child elements WholeName, FirstName and LastName, keeps each Name attribute that passes Valid,
 * and appends it, so repeated loads add to the pools. GetName usually joins a random first and
 * last name and sometimes returns a whole name.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FNameGenerator
{	
	protected string mFilename;
	protected List<string> mFirstNames = new List<string>();
	protected List<string> mLastNames = new List<string>();
	protected List<string> mWholeNames = new List<string>();

	
	
	public static FNameGenerator CreateFromXmlFile(string filename)
	{
		FNameGenerator nameGenerator = new FNameGenerator();
		nameGenerator.LoadXml(filename);
		
		return nameGenerator;
	}

	public bool LoadXml(string filename)
	{
		mFilename = filename;
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null)
		{
			return false;
		}
	
		// Returns false only when the asset cannot be loaded; the element pass returns true
		// whatever the content.
		return LoadXml(root);
	}
	
	public bool LoadXml(XmlElement root)
	{
		bool is_ok = true;
		
		// Element names other than the three recognised ones are skipped without error.
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			
			XmlElement node_xml_element = node as XmlElement;
			
			if(node.Name == "WholeName")
			{
				string name = node_xml_element.GetAttrib("Name", string.Empty);
				if(name.Valid())
				{
					mWholeNames.Add(name);
				}
			}
			else if(node.Name == "FirstName")
			{
				string name = node_xml_element.GetAttrib("Name", string.Empty);
				if(name.Valid())
				{
					mFirstNames.Add(name);
				}
			}
			else if(node.Name == "LastName")
			{
				string name = node_xml_element.GetAttrib("Name", string.Empty);
				if(name.Valid())
				{
					mLastNames.Add(name);
				}
			}
		}
		
		return is_ok;
	}

	public string GetName()
	{
		return GetName(FRandom.Generic);
	}

	public string GetName(FRandom random)
	{
		// A whole name is chosen only when the roll is 0 and that pool is not empty; otherwise the
		// code falls through to first and last names.
		int num = random.RangeInt(0, 100);
		if(num == 0
		   &&
		   (mWholeNames.Count > 0))
		{
			int whole_name_index = random.RangeIntExclusive(0, mWholeNames.Count);
			return mWholeNames[whole_name_index];
		}
		
		if((mFirstNames.Count > 0)
		   &&
		   (mLastNames.Count > 0))
		{
			int first_name_index = random.RangeIntExclusive(0, mFirstNames.Count);
			int last_name_index = random.RangeIntExclusive(0, mLastNames.Count);
			
			return mFirstNames[first_name_index] + " " + mLastNames[last_name_index];
		}

		// Fallback when either the first-name or the last-name pool is empty.
		return "Jimmy McJimJim";
	}
}
