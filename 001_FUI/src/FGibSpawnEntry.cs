/*
 * Holds what is needed to create one gib: the prefab, its position, tint colors and explosion
 * parameters. Spawn clones the prefab, positions and tints it, pushes it with an explosion force
 * when it has a Rigidbody, and registers it with the debris tracker.
 */
using UnityEngine;

public class FGibSpawnEntry
{
	public GameObject 	Prefab;
	public Vector3		Position;
	public Vector3		ExplosionCenter;
	public float 		ExplosionForce;
	public float 		ExplosionRadius;
	public float 		ForceUpwardsOffset;
	public float		AddTime;
	public Color?		XForm1;
	public Color?		XForm2;
	
	//--------
	public FGibSpawnEntry(GameObject prefab,Vector3 position,Vector3 explosionCenter,float explosionForce,float explosionRadius,float forceUpwardsOffset,float addTime,Color? xform1,Color? xform2)
	{
		Prefab=prefab;
		Position=position;
		ExplosionCenter=explosionCenter;
		ExplosionForce=explosionForce;
		ExplosionRadius=explosionRadius;
		ForceUpwardsOffset=forceUpwardsOffset;
		AddTime=addTime;
		XForm1=xform1;
		XForm2=xform2;
	}
	
	//--------
	public void Spawn()
	{
		//Create the instance
		GameObject go=Prefab.Clone();
		if(go==null){return;}

		//Set the position
		go.transform.position=Position;

		// Each color is applied only when given, to the _Xform1 or _Xform2 material property.
		if(XForm1!=null)
		{
			go.SetMaterialColorRecursive("_Xform1",XForm1.Value,null);
		}
		if(XForm2!=null)
		{
			go.SetMaterialColorRecursive("_Xform2",XForm2.Value,null);
		}

		//Apply the additional force
		Rigidbody body=go.GetComponent<Rigidbody>();
		if(body!=null)
		{
			body.AddExplosionForce(ExplosionForce,ExplosionCenter,ExplosionRadius,ForceUpwardsOffset);
		}

		//Track it as debris
		FDebrisTracker.AddItem(go);
	}
}
