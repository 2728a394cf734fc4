/*
 * Destroys every Unity object registered with it when this component is itself destroyed.
 */
using UnityEngine;

using System.Collections.Generic;

public class FCleanupHelper : MonoBehaviour
{
	/// <summary>
	/// This is a set, so registering the same object twice still destroys it only once.
	/// </summary>
	protected HashSet<Object> mCleanupObjects = new HashSet<Object>();
	
	public void AddCleanupObject(Object obj)
	{
		mCleanupObjects.Add(obj);
	}
	
	public void RemoveCleanupObject(Object obj)
	{
		mCleanupObjects.Remove(obj);
	}
	
	public void OnDestroy()
	{
		foreach (Object obj in mCleanupObjects)
		{
			Destroy(obj);
		}
		mCleanupObjects.Clear();
	}
}
