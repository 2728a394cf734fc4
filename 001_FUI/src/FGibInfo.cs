/*
 * Describes how an object breaks into gibs: which prefabs to spawn, how many, where they start,
 * and the force and torque that push them. SelectGibs fills a prefab list, from a named loot table
 * when one is found and otherwise from GibPrefabs. SpawnGibs first pushes any in-place gibs, then
 * spawns the selected prefabs around a launch center through FGibManager, drawing a fresh force
 * and torque for each gib.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//--------------------------------------------------
//For objects that only need a specific prefab for their gibs
[Serializable]
public class FGibInfo
{
	public enum Mode
	{
		Random,
		InOrder,
	}
	public Mode GibMode;
	public List<GameObject> GibPrefabs;

	public string LootTableName;
	
	public float GibScale=1.0f;
	public int GibMinCount=8;
	public int GibMaxCount=12;
	public Vector3 GibStartRadius=new Vector3(1.0f,1.0f,1.0f);

	public enum ForceModes
	{
		Explosion,
		Simple,
	}
	public ForceModes ForceMode=ForceModes.Explosion;
	public float GibForceMin=200.0f;
	public float GibForceMax=400.0f;
	public float GibForceUpwardsOffset=0.5f;
	public Vector3 GibTorqueMin=Vector3.zero;
	public Vector3 GibTorqueMax=Vector3.zero;
	public Vector3 GibCenterOffset=Vector3.zero;
	public float GibExplosionRadius=2.0f;
	public float GibCenterOfMassOffsetRadius=0.0f;
	public bool ForceNonRigidBodyToCenter=true;
	
	[Tooltip("Use to override where gibs are launched from.  'None' emits from object this is attached to as normal.")]
	public Transform LaunchFrom;
	public List<GameObject> InPlaceGibs;

	public bool HasGibs
	{
		get
		{
			// True when either source is non-empty; SelectGibs tries the loot table first.
			if(LootTableName!=null && LootTableName.Length>0){return(true);}
			if(GibPrefabs!=null && GibPrefabs.Count>0){return(true);}
			return(false);
		}
	}

	//-------------------------------------------------------------------
	public void SelectGibs(FPlayer player,List<GameObject> resultPrefabs)
	{
		// A found loot table takes over entirely, and GibPrefabs and the count range are ignored.
		// If the manager or the table is missing, it falls back to the prefab list.
		if(LootTableName!=null && FApp.GibLootTableManager!=null)
		{
			FGibLootTable gibLootTable=FApp.GibLootTableManager.GetLootTable(LootTableName);
			if(gibLootTable!=null)
			{
				gibLootTable.Evaluate(player,resultPrefabs,FRandom.Generic);

				return;
			}
		}
		
		if(GibPrefabs==null || GibPrefabs.Count==0){return;}

		int numGibs=FRandom.Generic.RangeInt(GibMinCount,GibMaxCount);
		for(int i=0;i<numGibs;i++)
		{
			GameObject prefab=null;
			switch(GibMode)
			{
				case Mode.Random:
				{
					int prefabIndex=FRandom.Generic.RangeInt(0,GibPrefabs.Count-1);
					prefab=GibPrefabs[prefabIndex];
					break;
				}
				case Mode.InOrder:
				{
					// InOrder cycles through the list: with 3 prefabs and 8 gibs the indices are
					// 0,1,2,0,1,2,0,1.
					int prefabIndex=i%GibPrefabs.Count;
					prefab=GibPrefabs[prefabIndex];
					break;
				}
			}
			// Null entries skip that gib, so fewer than numGibs may be added.
			if(prefab==null){continue;}

			resultPrefabs.Add(prefab);
		}
	}

	//-------------------------------------------------------------------
	public void SpawnGibs(GameObject source,FPlayer player,Vector3 simpleForceDirection,Color? xform1 = null,Color? xform2 = null)
	{
		// LaunchFrom, when set, replaces the source for both the position and the rotation of
		// every gib.
		Transform basePos=LaunchFrom;
		if(basePos==null)
		{
			basePos=source.transform;
		}
		
		Vector3 gibCenter=basePos.position+GibCenterOffset;
		Quaternion gibRotation=basePos.rotation;

		//In Place Gibs
		if(InPlaceGibs!=null)
		{
			// In-place gibs are existing objects that get force applied and are tracked as debris.
			// They are handled before the EnableGibs check, so they still move when spawned gibs
			// are turned off.
			for(int i=0;i<InPlaceGibs.Count;i++)
			{
				float force=GetForce();
				Vector3 torque=GetTorque();

				GameObject gib=InPlaceGibs[i];

				//Instead of instantiating a copy, we must apply the force directly to the object
				switch(ForceMode)
				{
					case ForceModes.Explosion:
						FGibManager.ApplyExplosionForce(gib,source,gibCenter,force,GibExplosionRadius,GibForceUpwardsOffset,torque);
						break;
					case ForceModes.Simple:
						FGibManager.ApplySimpleForce(gib,source,force*simpleForceDirection,GibCenterOfMassOffsetRadius,torque);
						break;
				}
				FDebrisTracker.AddItem(gib);
			}
		}
		
		// Spawning stops only when player data exists and has gibs disabled; with no player data,
		// gibs spawn.
		if(FApp.PlayerData!=null && !FApp.PlayerData.EnableGibs){return;}

		List<GameObject> gibsToSpawn=new List<GameObject>();

		SelectGibs(player,gibsToSpawn);
		foreach(GameObject gibPrefab in gibsToSpawn)
		{
			Vector3 gibPosition=gibCenter;
			// Gibs with a Rigidbody, or any gib when ForceNonRigidBodyToCenter is off, start at a
			// random point in a box of half-size GibStartRadius around the center; the others
			// start exactly at it.
			if(gibPrefab.GetComponent<Rigidbody>()!=null || !ForceNonRigidBodyToCenter)
			{
				gibPosition+=new Vector3(FRandom.Generic.RangeFloat(-GibStartRadius.x,GibStartRadius.x),
										 FRandom.Generic.RangeFloat(-GibStartRadius.y,GibStartRadius.y),
										 FRandom.Generic.RangeFloat(-GibStartRadius.z,GibStartRadius.z));
			}

			float force=GetForce();
			Vector3 torque=GetTorque();

			switch(ForceMode)
			{
				case ForceModes.Explosion:
					FGibManager.SpawnExplosionForce(source,gibPrefab,gibPosition,gibRotation,GibScale,gibCenter,force,GibExplosionRadius,GibForceUpwardsOffset,torque,xform1,xform2);
					break;
				case ForceModes.Simple:
					// In Simple mode the scalar force scales simpleForceDirection, so that
					// vector's length also sets the strength.
					FGibManager.SpawnSimpleForce(source,gibPrefab,gibPosition,gibRotation,GibScale,force*simpleForceDirection,GibCenterOfMassOffsetRadius,torque,xform1,xform2);
					break;
			}
		}
	}

	//-------------------------------------------------------------------
	protected float GetForce()
	{
		float force=FRandom.Generic.RangeFloat(GibForceMin,GibForceMax);
		return(force);
	}

	//-------------------------------------------------------------------
	protected Vector3 GetTorque()
	{
		// Each axis is drawn separately between min and max; with both left at zero, the torque is
		// zero.
		Vector3 torque=new Vector3(FRandom.Generic.RangeFloat(GibTorqueMin.x,GibTorqueMax.x),
								   FRandom.Generic.RangeFloat(GibTorqueMin.y,GibTorqueMax.y),
								   FRandom.Generic.RangeFloat(GibTorqueMin.z,GibTorqueMax.z));
		return(torque);
	}

	//-------------------------------------------------------------------
	public void DrawSpawnGizmo(GameObject source)
	{
		// Shown only while not playing. The cube is GibStartRadius times two because gib positions
		// vary by plus or minus that radius.
		if(Application.isPlaying){return;}

		Transform basePos=LaunchFrom;
		if(basePos==null)
		{
			basePos=source.transform;
		}
		Vector3 gibCenter=basePos.position;
		gibCenter+=GibCenterOffset;
		Gizmos.DrawWireCube(gibCenter,GibStartRadius*2.0f);
	}
}
