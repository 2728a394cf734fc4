using System;
using System.Collections.Generic;
using System.Runtime;
using UnityEngine;
using System.Xml;

public class FObjectManager : MonoBehaviour {
	protected List<FObjectList> ObjectLists = new List<FObjectList>();	
	protected Dictionary<string, int> PrefabIndexNames = new Dictionary<string, int>();
	protected Dictionary<GameObject, int> PrefabIndices = new Dictionary<GameObject, int>();

	//--------------------------------------------------------------------------

	void Awake () {
		FApp.ObjectManager = this;
		DontDestroyOnLoad (gameObject);
		
		XmlElement element = FUtil.LoadXmlAsset ("ObjectPool");
		if(element == null) return;
		LoadXml (element);
	}

	//--------------------------------------------------------------------------

	public bool LoadXml (XmlElement root) {
		bool success = true;

		foreach (XmlNode node in root.ChildNodes) {
			if (node.NodeType != XmlNodeType.Element) continue;

			XmlElement e = node as XmlElement;
			string n = e.GetAttribute("name");
			
			if (n == null || n.Length == 0) continue;

			int count = 0;
			if (!FParse.TryParseInt (e.GetAttribute("count"), ref count)) {
				continue;
			}
			
			GameObject prefab = FAssetBundleManager.Get<GameObject>("Prefabs/"+n);
			if (prefab == null) continue;
			
			int last = n.LastIndexOf('/');
			if (last > 0) {
				n = n.Substring(last+1); // chop off the directory prefix: Prefabs/Rock+ExplosionEmitter -> Rock+ExplosionEmitter
			}
			
			bool keepActive = e.GetAttrib("KeepActive", false);
			bool reparent = e.GetAttrib("Reparent", true);
			AddPrefab (n, prefab, count, keepActive, reparent);

			int autoMagCount = e.GetAttrib("AutoMagnetCount", 0);
			if (autoMagCount > 0) {
				GameObject autoMagCollectable = CreateAutoMagnetVariation (prefab);
				if (autoMagCollectable != null) {
					AddPrefab (autoMagCollectable.name, autoMagCollectable, autoMagCount, keepActive, reparent);
				}
			}
		}

		return success;
	}

	//--------------------------------------------------------------------------

	public static GameObject CreateAutoMagnetVariation (GameObject originalPrefab) {
		return null;
	}
	
	//--------------------------------------------------------------------------
	
	public static int AddPrefab (string name, GameObject templateObject, int count, bool keepActive, bool reparent) {
		int prefabIndex = -1;
		if (!FApp.ObjectManager.PrefabIndexNames.TryGetValue (name, out prefabIndex)) {
			// create a list of game objects of this type
			prefabIndex = FApp.ObjectManager.ObjectLists.Count;
			FApp.ObjectManager.PrefabIndexNames.Add (name, prefabIndex);
			
			bool isKinematic = false;
			Rigidbody rb = templateObject.transform.GetComponent<Rigidbody>();
			if(rb != null && rb.isKinematic == true) {
				isKinematic = true;
			}
			
			FApp.ObjectManager.ObjectLists.Add (new FObjectList (templateObject, keepActive, isKinematic, reparent));
		}
		
		for (int i=0; i<count; i++) {
			GameObject obj = (GameObject)GameObject.Instantiate (templateObject);
			FApp.ObjectManager.PrefabIndices.Add (obj, prefabIndex);
			obj.transform.parent = FApp.ObjectManager.transform;
			ReleaseObject (obj);
		}
		
		return prefabIndex;
	}
	
	//--------------------------------------------------------------------------

	public static GameObject GetObject (string name, bool growPoolIfNeeded = false, Vector3? position = null) {
		int prefabIndex = -1;
		if(FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndexNames.TryGetValue (name, out prefabIndex)) {
			return null; // no pool for this object name
		}

		FObjectList pool = FApp.ObjectManager.ObjectLists[prefabIndex];
		
		int objectIndex = pool.Objects.Count - 1;
		if (objectIndex < 0) {
			if(!growPoolIfNeeded) {
				return null; // pool is empty
			}
			AddPrefab(name, FApp.ObjectManager.ObjectLists[prefabIndex].Prefab, 1, pool.KeepActive, pool.Reparent);
			objectIndex = 0;
		}
		
		GameObject obj = FApp.ObjectManager.ObjectLists[prefabIndex].Objects [objectIndex];
		FApp.ObjectManager.ObjectLists[prefabIndex].Objects.RemoveAt (objectIndex); // remove from the list
		
		if (!pool.KeepActive) {
			if(pool.Reparent) {
				obj.transform.parent = null;
			}
			if (position != null) {
				obj.transform.position = position.Value;
			}
			obj.SetActive (true); // activate objects now that we are getting them.
		}
		else {
			if(pool.Reparent) {
				obj.transform.parent = null;
			}
			if (position != null) {
				obj.transform.position = position.Value;
			}
			// use a kinematic instead of setting active: restore the prefab's isKinematic;
			Rigidbody rb = obj.transform.GetComponent<Rigidbody>();
			if(rb != null) {
				rb.isKinematic = pool.IsKinematic;
			}
		}
		
		RecursiveNotifyGet (obj);
		
		return obj;
	}
	
	//--------------------------------------------------------------------------
	
	public static bool ReleaseObject (GameObject o) {
		int prefabIndex = -1;
		if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndices.TryGetValue (o, out prefabIndex)) {
			return false;
		}
		
		// tell the parent, children and components that the object is being released.
		RecursiveNotifyRelease (o);
		
		FObjectList pool = FApp.ObjectManager.ObjectLists[prefabIndex];
		
		if (!pool.KeepActive) {
			o.SetActive (false);
			if(pool.Reparent) {
				o.transform.parent = FApp.ObjectManager.transform; // reparent BEFORE later caller does any ExplodeMesh things because of hideflags
			}
		}
		else {
			o.transform.position = new Vector3(-1000.0f + 2.0f * (float)prefabIndex, -1000.0f + 2.0f * (float)pool.Objects.Count, 0.0f);
			
			Rigidbody rb = o.transform.GetComponent<Rigidbody>();
			if(rb != null && !rb.isKinematic) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero; // might be annoying just to do this as we put this on a shelf...
				rb.isKinematic = true;
				rb.Sleep();
			}
			
			if(pool.Reparent) {
				o.transform.parent = FApp.ObjectManager.transform; // reparent BEFORE later caller does any ExplodeMesh things because of hideflags
			}
		}
		
		// can't leave the mats all messed up for reuse!
		GameObjectExtensions.ResetMaterialsRecursive (o, pool.Prefab);
		
		// return it to the top of the list:
		pool.Objects.Add (o);
		return true;
	}
	
	//--------------------------------------------------------------------------

	// tell the gameOBject and all children. This callback may be better implemented as a component
	// available to be added by individual games...
	public static void RecursiveNotifyGet (GameObject o) {
		FObjectManagerEventHandler eh = o.GetComponent<FObjectManagerEventHandler>();
		if(eh != null) {
			eh.OnGetObject();
		}

		foreach(Transform t in o.transform) {
			RecursiveNotifyGet (t.gameObject);
		}
	}

	//--------------------------------------------------------------------------
	
	// tell the gameOBject and all children. This callback may be better implemented as a component
	// available to be added by individual games...
	public static void RecursiveNotifyRelease (GameObject o) {
		FObjectManagerEventHandler eh = o.GetComponent<FObjectManagerEventHandler>();
		if (eh != null) {
			eh.OnReleaseObject ();
		}

		foreach(Transform t in o.transform) {
			RecursiveNotifyRelease (t.gameObject);
		}
	}
	
	//--------------------------------------------------------------------------

	public static FObjectManagerEventHandler GetEventHandler(GameObject target) {
		FObjectManagerEventHandler handler = target.GetComponent<FObjectManagerEventHandler>();
		if (handler != null) {
			return handler;
		}
		handler = target.AddComponent<FObjectManagerEventHandler>();
		return handler;
	}
	
	//--------------------------------------------------------------------------
	
	public static GameObject Spawn(string name, Vector3 position, bool playParticles = true, string soundSet = null) {
		GameObject obj = FObjectManager.GetObject(name);
		if(obj == null) {
			return null;
		}
		
		obj.transform.position = position;
		
		if(playParticles) {
			obj.PlayParticleSystemsAndTrailsRecursive();
		}
		
		FApp.SoundManager.PlaySoundSetAtPoint(soundSet, position);
		
		return obj;
	}
	
	//--------------------------------------------------------------------------

}
