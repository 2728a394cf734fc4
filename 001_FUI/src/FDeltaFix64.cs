/*
 * Holds a Fix64 value derived from a default plus an ordered list of modifiers. Each modifier
 * carries an owner ID, so all modifiers from one source can be removed together. Every change to
 * the list or the default calls CalculateValue, which replays the modifiers from the default in
 * insertion order and clamps after each step. The Add methods return the new value. Both the
 * variable and its entries save through FSavegameWriter and load field by field in the same order.
 */
using System.Collections.Generic;

/// <summary>
/// Records one modifier: the operation, its operand and the owner ID that RemoveEntriesForID
/// matches on.
/// </summary>
[SaveVersion(0)]
public class FDeltaFix64Entry : ISaveRef
{
    protected DeltaOps mMode;
    protected Fix64 mValue;
    protected int mUniqueID = -1;

    public FDeltaFix64Entry()
    {
    }

    public FDeltaFix64Entry(DeltaOps mode, Fix64 value, int uniqueID)
    {
        mMode = mode;
        mValue = value;
        mUniqueID = uniqueID;
    }

    public DeltaOps Mode
    {
        get { return mMode; }
    }

    public Fix64 Value
    {
        get { return mValue; }
    }

    public int UniqueID
    {
        get { return mUniqueID; }
    }

    /// <summary>
    /// Writes mode, value and ID in that order, which LoadInternal must read back in the same
    /// sequence.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteEnum(mMode);
        writer.Write(mValue);
        writer.Write(mUniqueID);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        mMode = reader.ReadEnum<DeltaOps>(DeltaOps.None);
        mValue = reader.ReadFix64();
        mUniqueID = reader.ReadInt();
    }
}

[SaveVersion(0)]
public class FDeltaFix64 : IDeltaVariable<Fix64>, ISaveRef
{
    protected Fix64 mDefaultValue;
    protected Fix64 mValue;
    /// <summary>
    /// Optional clamps; a null leaves that side unbounded.
    /// </summary>
    protected Fix64? mUpperBound = null;
    protected Fix64? mLowerBound = null;

    protected List<FDeltaFix64Entry> mEntries = new List<FDeltaFix64Entry>();

    public FDeltaFix64()
    {
    }

    public FDeltaFix64(Fix64 defaultValue, Fix64? lowerbound = null, Fix64? upperbound = null)
    {
        Init(defaultValue);
        mValue = defaultValue;
        mLowerBound = lowerbound;
        mUpperBound = upperbound;
    }

    public Fix64 DefaultValue
    {
        get { return mDefaultValue; }
    }

    public Fix64 Value
    {
        get { return mValue; }
    }

    public bool HasMods
    {
        get { return (mEntries.Count > 0); }
    }

    /// <summary>
    /// Buff, normal and debuff all compare the current value with the default, not with the bounds.
    /// </summary>
    public bool IsBuff
    {
        get { return mValue > mDefaultValue; }
    }

    public bool IsNormal
    {
        get { return mValue == mDefaultValue; }
    }

    public bool IsDebuff
    {
        get { return mValue < mDefaultValue; }
    }

    public void Init()
    {
        Init(Fix64.Zero);
    }

    /// <summary>
    /// Resets to the default with no modifiers. No recalculation is needed, because an empty list
    /// yields the default.
    /// </summary>
    public void Init(Fix64 defaultValue)
    {
        mDefaultValue = defaultValue;
        mValue = mDefaultValue;
        mEntries.Clear();
    }

    public void Clear()
    {
        mEntries.Clear();

        CalculateValue();
    }

    public void SetDefaultValue(Fix64 defaultValue)
    {
        mDefaultValue = defaultValue;

        CalculateValue();
    }

    /// <summary>
    /// Modifiers stack in the order added. A Set added after an Add discards the earlier Add, while
    /// an Add after a Set adds to the set value.
    /// </summary>
    public Fix64 AddEntry(DeltaOps op, Fix64 value, int uniqueID)
    {
        FDeltaFix64Entry newEntry = new FDeltaFix64Entry(op, value, uniqueID);

        mEntries.Add(newEntry);

        return CalculateValue();
    }

    public Fix64 AddSet(Fix64 value, int uniqueID)
    {
        FDeltaFix64Entry newEntry = new FDeltaFix64Entry(DeltaOps.Set, value, uniqueID);

        mEntries.Add(newEntry);

        return CalculateValue();
    }

    public Fix64 AddAdd(Fix64 value, int uniqueID)
    {
        FDeltaFix64Entry newEntry = new FDeltaFix64Entry(DeltaOps.Add, value, uniqueID);

        mEntries.Add(newEntry);

        return CalculateValue();
    }

    public Fix64 AddMultiply(Fix64 value, int uniqueID)
    {
        FDeltaFix64Entry newEntry = new FDeltaFix64Entry(DeltaOps.Multiply, value, uniqueID);

        mEntries.Add(newEntry);

        return CalculateValue();
    }

    public Fix64 AddDivide(Fix64 value, int uniqueID)
    {
        FDeltaFix64Entry newEntry = new FDeltaFix64Entry(DeltaOps.Divide, value, uniqueID);

        mEntries.Add(newEntry);

        return CalculateValue();
    }

    public void RemoveEntriesForID(int uniqueID)
    {
        bool removed = false;

        // Walks backward so RemoveAt does not shift entries not yet checked. Every entry with the
        // ID is removed, and the value is recomputed only if one was.
        for (int i = mEntries.Count - 1; i >= 0; --i)
        {
            if (mEntries[i].UniqueID == uniqueID)
            {
                mEntries.RemoveAt(i);
                removed = true;
            }
        }

        if (removed)
        {
            CalculateValue();
        }
    }

    protected Fix64 CalculateValue()
    {
        mValue = mDefaultValue;
        for (int i = 0; i < mEntries.Count; i++)
        {
            if (mEntries[i].Mode == DeltaOps.Set)
            {
                mValue = mEntries[i].Value;
            }
            else if (mEntries[i].Mode == DeltaOps.Add)
            {
                mValue += mEntries[i].Value;
            }
            else if (mEntries[i].Mode == DeltaOps.Multiply)
            {
                mValue *= mEntries[i].Value;
            }
            else if (mEntries[i].Mode == DeltaOps.Divide)
            {
                // Dividing by zero yields zero instead of throwing.
                if (mEntries[i].Value == Fix64.Zero)
                {
                    mValue = Fix64.Zero;
                }
                else
                {
                    mValue /= mEntries[i].Value;
                }
            }

            // Clamping happens after each modifier, so a clamp changes later results. Example:
            // default 10, upper bound 20, Multiply 3 then Add -5 gives 30, clamped to 20, then 15;
            // clamping only at the end would give 20. With no entries the default is returned
            // unclamped.
            if (mUpperBound != null)
            {
                mValue = mValue > mUpperBound.Value ? mUpperBound.Value : mValue;
            }

            if (mLowerBound != null)
            {
                mValue = mValue < mLowerBound.Value ? mLowerBound.Value : mValue;
            }
        }

        return mValue;
    }

    public override string ToString()
    {
        return Value.ToString();
    }

    public string ToString(string format)
    {
        return Value.ToString(format);
    }

    public string ToString(string format, System.IFormatProvider provider)
    {
        return Value.ToString(format, provider);
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(mDefaultValue);
        writer.Write(mValue);
        FSaveRef.WriteRefList(writer, mEntries);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        mDefaultValue = reader.ReadFix64();
        // The stored value is restored as saved rather than recomputed from the entries.
        mValue = reader.ReadFix64();
        mEntries = FSaveRef.ReadRefList<FDeltaFix64Entry>(reader);
    }
}
