/*
 * Loads resource type definitions from an XML asset and indexes them by name and by ID. Each
 * element child of the root becomes an FResourceType whose ID is its position in the list, so list
 * index and ID agree and lookups by either are direct. Stored hashes of the asset let a repeated
 * LoadXml by filename return early. A separate table of boost amounts keyed by resource ID is
 * emptied on each load and by ResetBoosters.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FResourceManager
{
    /// <summary>
    /// Holds only types that loaded, in load order; GetType(int) indexes it directly.
    /// </summary>
    protected List<FResourceType> mResources;
    protected Dictionary<string, FResourceType> mResourcesDictionary;
    protected int mNextID;
    protected string mFilename;

    /// <summary>
    /// Maps resource ID to boost amount; a missing key means not boosted.
    /// </summary>
    protected Dictionary<int, Fix64> mBoostedResources;

    public string mCurrentXmlData = null;
    public byte[] mXmlHash = null;
    public byte[] mCanonicalXmlHash = null;


    public FResourceManager()
    {
    }

    public int NumberResources { get { return mResources.Count; } }
    public List<FResourceType> ResourceTypes { get { return mResources; } }

    public static FResourceManager CreateFromXmlFile(string filename)
    {
        FResourceManager ret = new FResourceManager();
        ret.LoadXml(filename);
        return ret;
    }
    
    protected void Clear()
    {
        mResources = null;
        mResourcesDictionary = null;
        mNextID = 0;
        mBoostedResources = null;
    }

    public bool LoadXml(string filename)
    {
        // Returns true without rereading once a previous load stored a hash that
        // FCoreUtil.CompareByteArrays finds equal to the canonical one.
        if (mXmlHash != null && FCoreUtil.CompareByteArrays(mCanonicalXmlHash, mXmlHash))
        {
            return true;
        }

        mFilename = filename;
        XmlElement root = FUtil.LoadXmlAsset(filename, out mCanonicalXmlHash);
        // A null root returns false and leaves the loaded types as they were.
        if (root == null)
        {
            return false;
        }
        mXmlHash = mCanonicalXmlHash;
        return LoadXml(root);
    }

    public bool LoadXml(XmlElement root)
    {
        // Discards earlier types, lookups and boosts, so a reload replaces rather than merges.
        Clear();
        mResources = new List<FResourceType>();
        mResourcesDictionary = new Dictionary<string, FResourceType>();
        mBoostedResources = new Dictionary<int, Fix64>();
        mNextID = 0;

        bool success = true;
        foreach(XmlNode cn in root.ChildNodes)
        {
            if(cn.NodeType != XmlNodeType.Element)
                continue;
            
            FResourceType rtype = new FResourceType();

            if(rtype == null)
            {
                continue;
            }
            
            // The ID is assigned before loading, but mNextID only advances on success, so a
            // rejected element leaves no gap in IDs.
            rtype.ID = mNextID;

            bool worked = rtype.LoadXml(cn as XmlElement);
            if(worked)
            {
                mResources.Add(rtype);
                // Names must be unique: Dictionary.Add throws on a second type with the same Name.
                mResourcesDictionary.Add(rtype.Name, rtype);
                ++mNextID;
            }
            else if(rtype != null)
            {
                // A rejected element marks the whole load as failed, but the other types are still
                // kept.
                success = false;
            }
        }

        return success;
    }

    public FResourceType GetType(string name)
    {
        FResourceType ret;
        if(mResourcesDictionary.TryGetValue(name, out ret))
        {
            return ret;
        }

        return null;
    }

    public FResourceType GetType(int id)
    {
        if(id >= 0 && id < mResources.Count)
        {
            return mResources[id];
        }

        return null;
    }

    public int GetID(string name)
    {
        FResourceType ret;
        if(mResourcesDictionary.TryGetValue(name, out ret))
        {
            return ret.ID;
        }
        
        // Unknown names give -1.
        return -1;
    }

    public void ResetBoosters()
    {
        mBoostedResources.Clear();
    }

    public bool IsBoosted(string name)
    {
        int id = GetID(name);
        
        // An unknown name maps to ID -1 and so reports not boosted unless -1 is a key.
        if(mBoostedResources.ContainsKey(id))
        {
            return true;
        }

        return false;
    }

    public Fix64 BoostAmount(string name)
    {
        int id = GetID (name);
        return BoostAmount (id);
    }

    public Fix64 BoostAmount(int id)
    {
        Fix64 ret;
        if(mBoostedResources.TryGetValue(id, out ret))
        {
            return ret;
        }

        // Zero when the ID has no boost entry.
        return Fix64.Zero;
    }
}
