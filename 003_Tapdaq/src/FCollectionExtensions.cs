/*
 * Small extensions on the BCL collections: a Dictionary lookup that answers a default instead of
 * throwing when the key is missing, a stable insertion sort for lists that are almost sorted
 * already (node children by depth), and the last element of a list.
 */
using System;
using System.Collections.Generic;

public static class FCollectionExtensions
{
    // Returns the value stored under key, or defaultValue when there is none.
    public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
    {
        TValue value;
        if (dict.TryGetValue(key, out value))
        {
            return value;
        }
        return defaultValue;
    }

    // Sorts in place; elements that compare equal keep their order.
    public static void InsertionSort<T>(this List<T> list, Comparison<T> comparison)
    {
        int count = list.Count;
        for (int i = 1; i < count; i++)
        {
            T item = list[i];
            int j = i - 1;
            while (j >= 0 && comparison(list[j], item) > 0)
            {
                list[j + 1] = list[j];
                j--;
            }
            list[j + 1] = item;
        }
    }

    // The last element, or the default value for an empty list.
    public static T GetLastObject<T>(this List<T> list)
    {
        if (list.Count == 0)
        {
            return default(T);
        }
        return list[list.Count - 1];
    }
}
