/*
 * The three- and five-item tuples FTuple.Create returns; same rules as the others in FTuple.cs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Holds three values with value-based equality, so an instance can serve as a composite key in a
/// hash-based collection.
/// </summary>
public class FTuple<T1, T2, T3>
{
    /// <summary>
    /// The setters are public, and GetHashCode and Equals read the current items, so a tuple that
    /// is a key in a dictionary or set must not be changed while it is there, or lookups stop
    /// finding it.
    /// </summary>
    public T1 Item1 { get; set; }
    public T2 Item2 { get; set; }
    public T3 Item3 { get; set; }

    public FTuple(T1 item1, T2 item2, T3 item3)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
    }

    public override int GetHashCode()
    {
        // Combines the item hashes as hash * 33 XOR next, where the shift by 5 plus the hash is
        // the multiply by 33; the default comparer hashes a null item without throwing.
        int hash = EqualityComparer<T1>.Default.GetHashCode(Item1);
        hash = ((hash << 5) + hash) ^ EqualityComparer<T2>.Default.GetHashCode(Item2);
        hash = ((hash << 5) + hash) ^ EqualityComparer<T3>.Default.GetHashCode(Item3);
        return hash;
    }

    public override bool Equals(object obj)
    {
        var that = obj as FTuple<T1, T2, T3>;
        // True only for another FTuple with the same type arguments whose items match one by one
        // under each type's default comparer; null or any other type gives false.
        return that != null &&
               EqualityComparer<T1>.Default.Equals(Item1, that.Item1) &&
               EqualityComparer<T2>.Default.Equals(Item2, that.Item2) &&
               EqualityComparer<T3>.Default.Equals(Item3, that.Item3);
    }

    public override string ToString()
    {
        // Formats with the current culture, so items such as doubles can print differently from
        // machine to machine.
        return String.Format(CultureInfo.CurrentCulture, "{0},{1},{2}", Item1, Item2, Item3);
    }
}

public class FTuple<T1, T2, T3, T4, T5>
{
    public T1 Item1 { get; set; }
    public T2 Item2 { get; set; }
    public T3 Item3 { get; set; }
    public T4 Item4 { get; set; }
    public T5 Item5 { get; set; }

    public FTuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
        Item4 = item4;
        Item5 = item5;
    }

    public override int GetHashCode()
    {
        // The same multiply-by-33 and XOR chain in item order, so swapping two items usually
        // changes the hash.
        int hash = EqualityComparer<T1>.Default.GetHashCode(Item1);
        hash = ((hash << 5) + hash) ^ EqualityComparer<T2>.Default.GetHashCode(Item2);
        hash = ((hash << 5) + hash) ^ EqualityComparer<T3>.Default.GetHashCode(Item3);
        hash = ((hash << 5) + hash) ^ EqualityComparer<T4>.Default.GetHashCode(Item4);
        hash = ((hash << 5) + hash) ^ EqualityComparer<T5>.Default.GetHashCode(Item5);
        return hash;
    }

    public override bool Equals(object obj)
    {
        var that = obj as FTuple<T1, T2, T3, T4, T5>;
        return that != null &&
               EqualityComparer<T1>.Default.Equals(Item1, that.Item1) &&
               EqualityComparer<T2>.Default.Equals(Item2, that.Item2) &&
               EqualityComparer<T3>.Default.Equals(Item3, that.Item3) &&
               EqualityComparer<T4>.Default.Equals(Item4, that.Item4) &&
               EqualityComparer<T5>.Default.Equals(Item5, that.Item5);
    }

    public override string ToString()
    {
        return String.Format(CultureInfo.CurrentCulture, "{0},{1},{2},{3},{4}", Item1, Item2, Item3, Item4, Item5);
    }
}
