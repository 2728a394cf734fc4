/*
 * Maps names read from an XML asset to prefabs loaded through the asset bundle manager, and hands
 * out instances that are either new or reused from a per-prefab stack. LoadXml creates a
 * persistent holder, reads each element's Name, Prefab, Count and FTUE attributes, and tries to
 * pre-fill each pool at once. TryInitializingPools retries entries whose prefab was not yet
 * available. Pooled instances are recorded in mUsedInstances so that ReleaseObject can deactivate
 * them and park them under the holder. A helper component on each pooled instance removes it from
 * that record when it is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

public class FLazyPrefabPool
{
	protected class FPoolEntry
	{
		public GameObject Prefab = null;
		/// <summary>
		/// Set true only by InitializePool when Count is above zero. Otherwise GetInstance
		/// instantiates a new copy every time and the copy is never recorded.
		/// </summary>
		public bool ActuallyPool = false;
		public string PrefabPath;
		public int DesiredCount = 0;
		public bool FTUERequired = false;
		public Stack<GameObject> Instances = new Stack<GameObject>();
		
		public GameObject CreateInstance(FLazyPrefabPool pool)
		{
			if(Prefab == null)
			{
				Prefab = FAssetBundleManager.Get<GameObject>(PrefabPath);
				if(Prefab == null)
					return null;
			}
			
			var newObject = (GameObject)GameObject.Instantiate(Prefab);
			Object.DontDestroyOnLoad(newObject);
			
			if(ActuallyPool)
			{
				//Track that this object goes back to our pool when destroyed
				FUtil.GetOrCreateComponent<FLazyPrefabPoolHelper>(newObject);
				pool.AddUsedInstance(this, newObject);
			}
			
			return newObject;
		}
		
		public GameObject GetInstance(FLazyPrefabPool pool)
		{
			// Unity's null check means a parked instance destroyed in the meantime comes back here
			// as null and is returned to the caller as is.
			if(ActuallyPool && Instances.Count > 0)
			{
				var go = Instances.Pop();
				if(go != null)
				{
					go.SetActive(true);
					go.transform.parent = null;
				}
				return go;
			}
			else
			{
				return CreateInstance(pool);
			}
		}
		
		public void ReturnInstance(FLazyPrefabPool pool, GameObject go)
		{
			// Without a holder object, as when LoadXml(XmlElement) is called on its own, the
			// object stays active and is not pushed.
			if(go == null || pool.HolderObject == null)
				return;
			
			go.SetActive(false);
			go.transform.parent = pool.HolderObject.transform;
			Instances.Push(go);
		}

		public void InitializePool(FLazyPrefabPool pool, Dictionary<string, Stack<GameObject>> prefabInstances)
		{
			if(Prefab == null)
			{
				Prefab = FAssetBundleManager.Get<GameObject>(PrefabPath);
				if(Prefab == null)
					return;
			}

			// A non-empty stack means this entry was already filled, so repeated
			// TryInitializingPools calls do nothing for it.
			if(Instances.Count > 0)
			{
				return;
			}
			
			if(DesiredCount > 0)
			{
				ActuallyPool = true;
				// Entries with the same PrefabPath share one stack, so later entries only top it
				// up. For example, counts 3 then 5 create 3 and then 2 more instances.
				Stack<GameObject> pooledInstances = prefabInstances.Get(PrefabPath);
				if(pooledInstances == null)
				{
					pooledInstances = new Stack<GameObject>();
					prefabInstances[PrefabPath] = pooledInstances;
				}
				
				Instances = pooledInstances;

				for(int i = pooledInstances.Count; i < DesiredCount; ++i)
				{
					GameObject newGO = CreateInstance(pool);
					if(newGO != null)
					{
						newGO.name = newGO.name + "(" + i + ")";
						// CreateInstance has already recorded the copy as used, so pre-made copies
						// are recognised by ReleaseObject when later handed out and released.
						ReturnInstance(pool, newGO);
					}
				}
			}
		}
	}
	
	protected Dictionary<string, FPoolEntry> mEntries;
	protected Dictionary<GameObject, FPoolEntry> mUsedInstances = new Dictionary<GameObject, FPoolEntry>();
	protected string mFilename;
	protected GameObject mHolderObject;
	public Dictionary<string,Stack<GameObject>> mPrefabInstances = new Dictionary<string, Stack<GameObject>>();
	
	public GameObject HolderObject
	{
		get { return mHolderObject; }
	}
	
	public static FLazyPrefabPool CreateFromXmlFile(string filename)
	{
		var obj = new FLazyPrefabPool();
		obj.LoadXml(filename);
		return obj;
	}
	
	public bool LoadXml(string filename)
	{
		mFilename = filename;
		
		mHolderObject = new GameObject("PrefabPoolHolder");
		GameObject.DontDestroyOnLoad(mHolderObject);
		
		var root = FUtil.LoadXmlAsset(filename);
		if(root == null)
		{
			return false;
		}
		
		return LoadXml(root);
	}
	
	public bool LoadXml(XmlElement root)
	{
		mEntries = new Dictionary<string, FPoolEntry>();
		
		bool success = true;
		foreach(XmlNode xmlChild in root.ChildNodes)
		{
			if(xmlChild.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			
			var xmlElement = xmlChild as XmlElement;
			
			string mapName = xmlElement.GetAttribute("Name");
			
			if(string.IsNullOrEmpty(mapName))
			{
				continue;
			}
			
			FPoolEntry entry = new FPoolEntry();
			string path = xmlElement.GetAttribute("Prefab");
			entry.PrefabPath = path;
			if(string.IsNullOrEmpty(path))
			{
				continue;
			}
			
			// A missing Count gives -1, which like 0 leaves the entry unpooled.
			entry.DesiredCount = xmlElement.GetAttrib("Count", -1);
			entry.InitializePool(this, mPrefabInstances);

			entry.FTUERequired = xmlElement.GetAttrib("FTUE", false);
			// A repeated Name makes Dictionary.Add throw, which stops the rest of the load.
			mEntries.Add(mapName, entry);
		}
		
		return success;
	}
	
	public GameObject GetPrefab(string prefabName)
	{
		var entry = mEntries.Get(prefabName);
		if(entry == null)
			return null;
			
		return entry.Prefab;
	}
	
	public GameObject GetObject(string prefabName)
	{
		var entry = mEntries.Get(prefabName);
		if(entry == null)
			return null;
		
		return entry.GetInstance(this);
	}
	
	public void ReleaseObject(GameObject o)
	{
		// Copies of unpooled entries are never recorded, so releasing them destroys them.
		var entry = mUsedInstances.Get(o);
		if(entry != null)
		{
			entry.ReturnInstance(this, o);
		}
		else
		{
			//Unknown object, destroy it
			Object.Destroy(o);
		}
	}
	
	//Called from a helper object
	public void ObjectDestroyed(GameObject o)
	{
		mUsedInstances.Remove(o);
	}
	
	protected void AddUsedInstance(FPoolEntry entry, GameObject o)
	{
		// The indexer overwrites an existing record instead of throwing for an object that is
		// already present.
		mUsedInstances[o] = entry;
	}

	public string [] GetFTUEPrefabs()
	{
		List<string> ftuePrefabs = new List<string>();
		foreach(var entry in mEntries)
		{
			if(entry.Value.FTUERequired)
			{
				// Collects prefab paths, not map names.
				ftuePrefabs.Add(entry.Value.PrefabPath);
			}
		}
		return ftuePrefabs.ToArray();
	}

	public void TryInitializingPools()
	{
		foreach(var entry in mEntries)
		{
			entry.Value.InitializePool(this, mPrefabInstances);
		}
	}

}


/// <summary>
/// Added to each pooled instance; when the instance is destroyed, it tells FApp.PrefabPool to drop
/// it from the used-instance record.
/// </summary>
public class FLazyPrefabPoolHelper : MonoBehaviour
{
	public void OnDestroy()
	{
		FApp.PrefabPool.ObjectDestroyed(gameObject);
	}
}
