/*
 * Loads named bucket definitions from an XML asset into a shared static table, then turns a raw
 * value into a bucket label by name. Init must run first; until then Bucket finds no entry and
 * returns an empty string.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Xml;

public class FBucketer
{
	protected static Dictionary<string, FBucketInfo> mBucketInfos = new Dictionary<string, FBucketInfo>();
	
	public FBucketer()
	{
	}

	public static void Init(string filename)
	{
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
		{
			return;
		}
		
		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement xmlBucketInfo = n as XmlElement;
			if (xmlBucketInfo == null)
			{
				continue;
			}

			string name = xmlBucketInfo.GetAttribute("Name");
			if (string.IsNullOrEmpty(name))
			{
				continue;
			}

			FBucketInfo info = new FBucketInfo();

			if (!info.LoadXml(xmlBucketInfo))
			{
				continue;
			}
			
			// The indexer assignment lets a later element with the same name replace an earlier
			// one. Elements with no Name, or whose LoadXml finds no thresholds, are skipped.
			mBucketInfos[name] = info;
		}
	}
	
	public static string Bucket(string bucketInfoName, float val)
	{
		FBucketInfo bucketInfo;
		if (mBucketInfos.TryGetValue(bucketInfoName, out bucketInfo) == false)
		{
			return string.Empty;
		}
		
		return bucketInfo.Bucket(val);
	}
}
