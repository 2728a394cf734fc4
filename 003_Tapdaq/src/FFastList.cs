/*
 * Keeps a set of unique items in insertion order, pairing a linked list for order with a
 * dictionary from each item to its list node for constant-time lookup and removal. One walk runs
 * between StartEnumeration and EndEnumeration, and MoveNext keeps Node one step ahead of Current.
 * Clear empties both collections and drops the walking flag.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Fast insertion, deletion, and most importantly enumeration.
/// </summary>

public class FFastList<T>
{
	bool IsEnumerating = false;
	LinkedListNode<T> Current = null;
	LinkedListNode<T> Node = null;
	LinkedList<T> mList = new LinkedList<T>();

	/// <summary>
	/// Maps each item to its list node, so Remove never searches the list.
	/// </summary>
	Dictionary<T, LinkedListNode<T>> mDictionary = new Dictionary<T, LinkedListNode<T>>();

	public int Count { get { return mList.Count; } }

	public bool Contains(T value)
	{
		return mDictionary.ContainsKey(value);
	}

	public void AddUnique(T value)
	{
		// Adding an item twice keeps one entry at its first position.
		if (!mDictionary.ContainsKey(value))
		{
			LinkedListNode<T> node = mList.AddLast(value);
			mDictionary[value] = node;
		}
	}

	public void Remove(T value)
	{
		LinkedListNode<T> node;

		if (mDictionary.TryGetValue(value, out node) && node != null)
		{
			if (IsEnumerating)
			{
				// Removing the item being read moves Current to its successor, which Node already
				// holds.
				if (node == Current)
					Current = Current.Next;
				// Removing the item to visit next moves Node on to its successor.
				if (node == Node)
					Node = Node.Next;
			}

			mDictionary.Remove(value);
			mList.Remove(node);
		}
	}

	/// <summary>
	/// NOTE: You must either call EndEnumeration after using StartEnumeration and MoveNext
	/// OR if you will be clearing this list EndEnumeration will be called for you
	/// </summary>
	public void StartEnumeration()
	{
		if (IsEnumerating)
		{
			throw new Exception("Can only enumerate in one location at a time");
		}
		
		IsEnumerating = true;
		// Current starts null, so GetCurrent returns default(T) until the first MoveNext.
		Current = null;
		Node = mList.First;
	}

	public void EndEnumeration()
	{
		if (!IsEnumerating)
		{
			throw new Exception("EndEnumeration() does not match StartEnumeration()");
		}
		
		IsEnumerating = false;
		Current = null;
		Node = null;
	}

	public T GetCurrent()
	{
		if (!IsEnumerating)
		{
			throw new Exception("Enumeration must be started with StartEnumeration()");
		}

		if (Current == null)
			return default(T);
		return Current.Value;
	}

	public bool MoveNext()
	{
		if (!IsEnumerating)
		{
			throw new Exception("Enumeration must be started with StartEnumeration()");
		}
		
		// With items A and B, the calls return true (A), true (B), then false with Current null.
		Current = Node;

		if (Node == null)
			return false;

		Node = Node.Next;
		return true;
	}

	public void Clear()
	{
		mList.Clear();
		mDictionary.Clear();
		IsEnumerating = false;
	}
}
