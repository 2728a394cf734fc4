/*
 * A dictionary that keeps every value added under a key, in the order added (the command line
 * parser adds a parameter once per occurrence). Reading is through the Dictionary of lists.
 */
using System.Collections.Generic;

public class FMultiDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
{
    public void Add(TKey key, TValue value)
    {
        List<TValue> values;
        if (!TryGetValue(key, out values))
        {
            values = new List<TValue>();
            this[key] = values;
        }
        values.Add(value);
    }
}
