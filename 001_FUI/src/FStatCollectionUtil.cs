/*
 * Extension helpers that merge one collection into another: dictionaries keep the larger value for
 * each key, and lists gain only the items they do not yet contain.
 */
using System;
using System.Collections.Generic;

public static class FStatCollectionUtil
{
	public static void ConsolidateStats<TKey>(this Dictionary<TKey, ulong> dictionary, Dictionary<TKey, ulong> newDictionary)
	{
		if (dictionary == null)
			dictionary = new Dictionary<TKey, ulong>();

		if (newDictionary == null)
			return;

		foreach (var kvp in newDictionary)
		{
			if (dictionary.ContainsKey(kvp.Key))
			{
				// On a shared key the higher count wins; for example, 3 and 7 leave 7.
				if (kvp.Value > dictionary[kvp.Key])
					dictionary[kvp.Key] = kvp.Value;
			}
			else
			{
				dictionary.Add(kvp.Key, kvp.Value);
			}
		}
	}

	public static void ConsolidateStats<TKey>(this List<TKey> list, List<TKey> newList)
	{
		if (list == null)
			list = new List<TKey>();
		
		if (newList == null)
			return;

		for (int i = 0; i < newList.Count; ++i)
		{
			if(!list.Contains(newList[i]))
			{
				list.Add(newList[i]);
			}
		}
	}
}
