/*
 * Holds amounts and optional maxima for every resource type in the global resource manager, one
 * entry per type at the index equal to its ID. A maximum below zero means unlimited; writes go
 * through SetAmount, which clamps amounts at zero and at the maximum when one exists. Name-based
 * methods resolve the ID through the manager and return zero or false on unknown names. Buckets
 * serve as holdings and as costs: PayAmount checks a whole cost bucket before deducting anything.
 * State is saved as XML attributes keyed by resource name, or as JSON keyed by resource index with
 * only non-zero amounts written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;



[SaveVersion(0)]
[JsonConverter(typeof(FResourceBucketSerializer))]
public class FResourceBucket
{
    /// <summary>
    /// Entry order must match the type IDs for index-based access to be correct.
    /// </summary>
    protected List<FResourceEntry> mResources;
 
    public FResourceBucket()
    {
        // Null here makes Initialize build a fresh list.
        mResources = null;
        Initialize();
    }

    public int NumberResources
    {
        // Read from the resource manager, not from this bucket's list.
        get { return FApp.ResourceManager.ResourceTypes.Count; }
    }

    /// <summary>
    /// On an existing list only amounts are zeroed and maxima are kept; on a new list each type
    /// starts at zero with maximum -1, meaning unlimited.
    /// </summary>
    public void Initialize()
    {
        // (re)Allocate our memory
        if (mResources != null)
        {
            for (int i = 0; i < mResources.Count; ++i)
            {
                mResources[i].Amount = Fix64.Zero;
            }
        }
        else
        {
            mResources = new List<FResourceEntry>();

            for(int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; ++i)
            {
                FResourceType rt = FApp.ResourceManager.GetType(i);

                if(rt == null)
                {
                    continue;
                }

                FResourceEntry re = new FResourceEntry();
                re.Type = rt;
                re.Amount = Fix64.Zero;
                re.Maximum = (Fix64)(-1L);

                mResources.Add(re);
            }
        }
    }

    public Dictionary<string, Fix64> ToDictionary()
    {
        // Keyed by type name; Add throws if two entries share a name.
        Dictionary<string, Fix64> dict = new Dictionary<string, Fix64>(mResources.Count);
        for(int i = 0; i < mResources.Count; ++i)
        {
            FResourceEntry re = mResources[i];
            dict.Add(re.Type.Name, re.Amount);
        }
        return dict;
    }

    #region persistance

    /// <summary>
    /// Writes two float attributes per type, Name and NameMax, onto root or onto a new child named
    /// createParentName; unlimited maxima are written as -1.
    /// </summary>
    public void SaveXML(XmlElement root, string createParentName = null)
    {
        if (!string.IsNullOrEmpty(createParentName))
        {
            root = root.AddChild(createParentName);
        }

        for(int i =0; i < FApp.ResourceManager.NumberResources; ++i)
        {
            string name = FApp.ResourceManager.ResourceTypes[i].Name;

            // amount
            Fix64 amount = GetAmount(i);
            Fix64 max = GetMaximum(i);

            root.AddAttribute(name, (float)amount);
            root.AddAttribute(name + "Max", (float) max);
        }
    }

    public void LoadXML(XmlElement root, string findParentName = null)
    {
        if(root == null)
            return;

        if (!string.IsNullOrEmpty(findParentName))
        {
            root = root.GetChild(findParentName);
            if (root == null)
                return;
        }
        
        for(int i =0; i < FApp.ResourceManager.ResourceTypes.Count; ++i)
        {

            // The maximum is applied before the amount, so a saved amount is clamped against the
            // saved maximum.
            Fix64 max = root.GetAttrib(FApp.ResourceManager.ResourceTypes[i].Name + "Max", (Fix64) (-1f));

            // Only set the maximum amount of this resource if it was saved, some resources have
            // unlimited max amounts that the player can increase by buying upgrades, so don't
            // overwrite them
            if (max >= 0)
                SetMaximum(i, max);

            // amount
            Fix64 amount = root.GetAttrib(FApp.ResourceManager.ResourceTypes[i].Name, Fix64.Zero);

            // 0 is not a valid amount of resources so don't load it
            if (amount > 0)
                SetAmount(i, amount);
        }
    }

    #endregion

    public FResourceBucket DeepCopy()
    {
        // The new bucket must have the same entry count as this one, since copy entries are
        // indexed directly.
        FResourceBucket copy = new FResourceBucket();

        for (int i = 0; i < mResources.Count; ++i)
        {
            copy.mResources[i].Amount = mResources[i].Amount;
            copy.mResources[i].Maximum = mResources[i].Maximum;
        }

        return copy;
    }

    /// <summary>
    /// Maxima are kept.
    /// </summary>
    public void ClearAmounts()
    {
        for (int i = 0; i < mResources.Count; ++i)
        {
            mResources[i].Amount = Fix64.Zero;
        }
    }

    // Get Routines
    
    public int GetNumberNonZeroResources()
    {
        int count = 0;
        for(int i =0; i < mResources.Count; ++i)
        {
            if (mResources[i].Amount > Fix64.Zero)
                count++;
        }
        return count;
    }

    /// <summary>
    /// The index counts only non-zero entries: with amounts 0, 5, 0, 3, index 1 gives ID 3 and
    /// amount 3; an index past the last gives false and ID -1.
    /// </summary>
    public bool GetNonZeroResource(int index, out int resourceID, out Fix64 resourceAmount)
    {
        int count = 0;
        for(int i =0; i < mResources.Count; ++i)
        {
            if(mResources[i].Amount > Fix64.Zero)
            {
                if(count == index)
                {
                    resourceID = i;
                    resourceAmount = mResources[i].Amount;
                    return true;
                }

                count++;
            }
        }

        resourceID = -1;
        resourceAmount = Fix64.Zero;
        return false;
    }

    /// <summary>
    /// Same result as GetNonZeroResource with index 0.
    /// </summary>
    public bool GetFirstNonZeroResource(out int resourceID, out Fix64 resourceAmount)
    {
        for(int i = 0; i < mResources.Count; ++i)
        {
            if(mResources[i].Amount > Fix64.Zero)
            {
                resourceID = i;
                resourceAmount = mResources[i].Amount;
                return true;
            }
        }

        resourceID = -1;
        resourceAmount = Fix64.Zero;
        return false;
    }

    public Fix64 GetAmount(int id)
    {
        // Out-of-range IDs read as zero rather than throwing.
        if(id < 0 || id >= mResources.Count)
        {
            return Fix64.Zero;
        }

        return mResources[id].Amount;
    }

    public Fix64 GetAmount(string name)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return Fix64.Zero;
        }

        return GetAmount(rt.ID);
    }

    public bool HasAnything()
    {
        for (int i = 0; i < mResources.Count; ++i)
        {
            if (mResources[i].Amount > Fix64.Zero)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True when the maximum is zero or more; the default -1 means no cap.
    /// </summary>
    public bool HasMaximum(int id)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }

        if(mResources[id].Maximum >= Fix64.Zero)
        {
            return true;
        }

        return false;
    }

    // SET ROUTINES

    public bool SetAmount(int id, Fix64 v)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }
        
        // With maximum 10, setting 12 stores 10; setting -3 stores 0 whatever the maximum.
        mResources[id].Amount = v;

        // clamp at 0
        if(mResources[id].Amount < Fix64.Zero)
        {
            mResources[id].Amount = Fix64.Zero;
        }
        else if(HasMaximum(id) && mResources[id].Amount > mResources[id].Maximum)
        {
            mResources[id].Amount = mResources[id].Maximum;
        }

        return true;
    }

    public bool SetAmount(string name, Fix64 v)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return SetAmount(rt.ID, v);
    }

    public bool AdjustAmount(int id, Fix64 v)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }

        // Goes through SetAmount, so results above the maximum or below zero are clamped.
        return SetAmount(id, mResources[id].Amount + v);
    }

    public bool AdjustAmount(string name, Fix64 v)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return AdjustAmount(rt.ID, v);
    }
    
    /// <summary>
    /// Adds the other bucket entry by entry by index; indices outside its list read as zero.
    /// </summary>
    public bool AdjustAmount(FResourceBucket amount)
    {
        if(amount == null)
        {
            return false;
        }

        for(int i = 0; i < mResources.Count; ++i)
        {
            AdjustAmount(i, amount.GetAmount(i));
        }

        return true;
    }

    public bool SubtractAmount(int id, Fix64 v)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }
        
        return SetAmount(id, mResources[id].Amount - v);
    }

    public bool SubtractAmount(string name, Fix64 v)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return SubtractAmount(rt.ID, v);
    }

    public bool SubtractAmount(FResourceBucket amount)
    {
        if(amount == null)
        {
            return false;
        }

        for(int i = 0; i < mResources.Count; ++i)
        {
            SubtractAmount(i, amount.GetAmount(i));
        }

        return true;
    }

    public bool MultiplyAmount(int id, Fix64 factor)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }

        // The product is clamped like any other set.
        return SetAmount(id, mResources[id].Amount * factor);
    }

    public bool MultiplyAmount(Fix64 factor)
    {
        for(int i =0; i < mResources.Count; ++i)
        {
            MultiplyAmount(i, factor);
        }

        return true;
    }

    public bool IsMaxed(int id)
    {
        if(id >= 0 && id < mResources.Count)
        {
            if(HasMaximum(id) == false)
            {
                return false;
            }
            
            Fix64 maxAmount = mResources[id].Maximum;
            Fix64 amount = mResources[id].Amount;
            
            // Counts as maxed when the gap is under Fix64.Epsilon; with maximum 10 and amount 10
            // the gap is 0, so true.
            Fix64 diff = maxAmount - amount;
            
            if(diff < Fix64.Epsilon)
            {
                return true;
            }
            return false;
        }

        return false;
    }
    
    public bool IsMaxed(string name)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return IsMaxed(rt.ID);
    }

    public Fix64 GetMaximum(int id)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return Fix64.Zero;
        }

        return mResources[id].Maximum;
    }

    public Fix64 GetMaximum(string name)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return Fix64.Zero;
        }

        return GetMaximum(rt.ID);
    }

    public bool SetMaximum(string name, Fix64 v)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return SetMaximum(rt.ID, v);
    }

    public bool SetMaximum(int id, Fix64 v)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }
        
        // A negative value makes the resource unlimited and leaves the amount alone; otherwise an
        // amount above the new cap is cut down to it.
        mResources[id].Maximum = v;
        
        // clamp value
        if(mResources[id].Maximum >= 0 && mResources[id].Amount > mResources[id].Maximum)
        {
            mResources[id].Amount = mResources[id].Maximum;
        }
        
        return true;
    }

    public bool AdjustMaximum(int id, Fix64 v)
    {
        if(id < 0 || id >= mResources.Count)
        {
            return false;
        }

        // Adds to the stored value directly, so an unlimited maximum of -1 plus 5 becomes a cap of
        // 4.
        return SetMaximum(id, mResources[id].Maximum + v);
    }

    public bool AdjustMaximum(string name, Fix64 v)
    {
        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return AdjustMaximum(rt.ID, v);
    }

    // CASH
    public bool CanPayAmount(FResourceBucket b)
    {
        // A null cost is always affordable.
        if(b == null)
        {
            return true;
        }

        for(int i = 0; i < mResources.Count; ++i)
        {
            Fix64 amount = b.GetAmount(i);

            // Costs below Fix64.Epsilon, zero included, are skipped.
            if(amount < Fix64.Epsilon)
            {
                continue;
            }

            if(GetAmount(i) < amount)
            {
                return false;
            }
        }

        return true;
    }

    public bool CanPayAmount(int id, Fix64 amount)
    {
        // An out-of-range ID reads as zero, so only a cost of zero or less passes.
        if(GetAmount(id) < amount)
        {
            return false;
        }

        return true;
    }

    public bool PayAmount(FResourceBucket b)
    {
        if(b == null)
        {
            return true;
        }

        // Every resource is checked before any deduction, so a payment is applied in full or not
        // at all.
        if(CanPayAmount(b) == false)
        {
            return false;
        }

        for(int i = 0; i < mResources.Count; ++i)
        {
            AdjustAmount(i, -b.GetAmount(i));
        }

        return true;
    }

    public bool PayAmount(int id, Fix64 amount)
    {
        if(CanPayAmount(id, amount) == false)
        {
            return false;
        }

        AdjustAmount(id, -amount);
        return true;
    }

    /// <summary>
    /// The static helpers accept a null bucket and return zero or false.
    /// </summary>
    public static Fix64 GetAmount(FResourceBucket bucket, string name)
    {
        if(bucket == null)
        {
            return Fix64.Zero;
        }

        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return Fix64.Zero;
        }

        return bucket.GetAmount(rt.ID);
    }

    public static bool SetAmount(FResourceBucket bucket, string name, Fix64 value)
    {
        if(bucket == null)
        {
            return false;
        }

        FResourceType rt = FApp.ResourceManager.GetType(name);

        if(rt == null)
        {
            return false;
        }

        return bucket.SetAmount(rt.ID, value);
    }
}

/// <summary>
/// Writes a bucket as a JSON object mapping resource index strings to amounts, leaving out zeros,
/// and reads it back into a fresh bucket.
/// </summary>
public class FResourceBucketSerializer : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        FResourceBucket r = value as FResourceBucket;

        if(r == null)
        {
            writer.WriteNull();
            return;
        }

        // construct a dictionary of our non zero values of the bucket
        Dictionary<int, Fix64> nonZeroDict = new Dictionary<int, Fix64>(r.NumberResources);
        // Keys are indices, so saved JSON depends on the order the types were loaded in.
        for(int i = 0; i < r.NumberResources; ++i)
        {
            Fix64 amt = r.GetAmount(i);
            if(amt != Fix64.Zero)
            {
                nonZeroDict.Add(i, amt);
            }
        }

        writer.WriteStartObject();

        // write out individual pairs
        foreach(KeyValuePair<int, Fix64> pair in nonZeroDict)
        {
            writer.WritePropertyName(pair.Key.ToString());
            serializer.Serialize(writer, pair.Value);
        }

        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if(reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        FResourceBucket ret = new FResourceBucket();
        // The constructor already initialized the bucket; this call zeroes the amounts again.
        ret.Initialize();

        // Moves to the first property name; each pass reads the name, moves to the value, then
        // moves to the next name or EndObject.
        reader.Read();
        while(reader.TokenType != JsonToken.EndObject)
        {
            // resource id
            string resourceIDStr = (string)reader.Value;
            int resourceID;
            reader.Read();

            // convert key to resource
            if(int.TryParse(resourceIDStr, out resourceID))
            {
                if(resourceID >= 0 && resourceID < ret.NumberResources)
                {
                    // The value token is cast to long and taken as a raw Fix64; keys that do not
                    // parse or fall outside the type range are skipped, and SetAmount clamps
                    // negatives to zero.
                    ret.SetAmount(resourceID, Fix64.FromRaw((long)reader.Value));
                }
            }

            // resource amount
            reader.Read();
        }

        return ret;
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(FResourceBucket).IsAssignableFrom(objectType);
    }
}
