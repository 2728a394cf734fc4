/*
 * Plays a named impact effect a random number of times when DoSpawn is given a hit point and
 * surface normal. Each effect goes either at that point nudged along the normal, or at a randomly
 * picked SpawnLocations object.
 */
using UnityEngine;

public class FObjectSpawner:MonoBehaviour {
	public bool SpawnOnTouch = true;
	
	public GameObject[] SpawnLocations;
	
	public string ImpactEffectName = string.Empty;
	
	public string[] ObjectsToSpawn;
	public int MinObjectsToSpawn = 1;
	public int MaxObjectsToSpawn = 2;
	
	public float ForceAlongNormal = 0f;
	
	//----------------------------------------------
	
	void Start () {
	
	}
	
	//----------------------------------------------
	
	public void DoSpawn(Vector3 position, Vector3 normal) {
		// A missing or empty name list, or a minimum above the maximum, makes the call do nothing.
		if(ObjectsToSpawn == null || 
		   ObjectsToSpawn.Length <= 0 || 
		   MinObjectsToSpawn > MaxObjectsToSpawn) {
			return;
		}
		
		int numberOfObjectsToSpawn = FRandom.Generic.RangeInt(MinObjectsToSpawn, MaxObjectsToSpawn);
		for(int i = 0; i < numberOfObjectsToSpawn; i++) {
			Vector3 spawnPos;
			if(SpawnLocations == null || SpawnLocations.Length <= 0) {
				// With no spawn locations, the 0.1 offset along the normal lifts the effect just
				// off the struck surface.
				spawnPos = position + (normal*0.1f);
			} else {
				int spawnIndex = FRandom.Generic.RangeIntExclusive(0, SpawnLocations.Length);
				if(SpawnLocations[spawnIndex] == null) {
					// A null slot is skipped without a retry, so fewer effects than the rolled
					// count can play.
					continue;
				}
				spawnPos = SpawnLocations[spawnIndex].transform.position;
			}
			
			if(FCoreUtil.Valid(ImpactEffectName)) {
				FImpactEffect eff = FImpactEffectManager.GetImpactEffect(ImpactEffectName);
				if(eff != null) {
					eff.SpawnAtPosition(spawnPos);
				}
			}
		}
	}

	//----------------------------------------------
	
	void Update () {
	
	}
}
