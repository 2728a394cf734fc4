/*
 * Clones debris prefabs, then places, scales and tints them, pushes their rigidbodies and
 * registers them with FDebrisTracker. A static per-frame budget, shared by all callers, limits
 * immediate spawns: explosion spawns over budget wait in SpawnList, while simple-force spawns over
 * budget are dropped. The single manager object made by Init replays queued entries in its Update,
 * resets the frame count, and then discards entries that have waited longer than LagTimeTilNuked
 * seconds of real time. Without Init the queue is never drained. FGibSpawner asks an FGibInfo for
 * gibs at a fixed real-time interval and destroys itself after a set count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FhDebug;


public class FGibManager : MonoBehaviour
{
	/// <summary>
	/// Entries are appended in call order, each stamped with the real time of the call, so the
	/// front entry is always the oldest.
	/// </summary>
	protected static LinkedList<FGibSpawnEntry> SpawnList = new LinkedList<FGibSpawnEntry>();

	protected static bool mInitialized = false;

	/// <summary>
	/// The default is so large that queuing only begins once this value is lowered.
	/// </summary>
	public static int MaxSpawnsPerFrame = 99999999;

	protected static int SpawnsThisFrame = 0;

	private const float LagTimeTilNuked = 0.25f;

	/// <summary>
	/// Does nothing outside play mode or after the first call; the object survives scene loads, so
	/// queued spawns keep draining.
	/// </summary>
	public static void Init()
	{
		if (!Application.isPlaying)
			return;
		if (mInitialized)
			return;

		GameObject go = new GameObject("zzzzzzGibManager");
		go.AddComponent<FGibManager>();
		GameObject.DontDestroyOnLoad(go);
		mInitialized = true;
	}

	public static void SpawnExplosionForce(GameObject source, GameObject prefab, Vector3 position, Quaternion rotation, float scale, Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset, Vector3 torque, Color? xform1, Color? xform2)
	{
		// Queued entries count against the budget, so new spawns cannot overtake them. With a cap
		// of 10, 4 queued and 6 spawned, the test 6 < 10 - 4 fails and the call queues.
		if (SpawnsThisFrame < MaxSpawnsPerFrame - SpawnList.Count)
		{
			GameObject gib = prefab.Clone();
			// A failed clone returns without using any of the budget.
			if (gib == null)
				return;

			gib.transform.position = position;
			gib.transform.rotation = rotation;
			gib.transform.localScale *= scale;
			if (xform1.HasValue)
				gib.SetMaterialColorRecursive("_Xform1", xform1.Value);
			if (xform2.HasValue)
				gib.SetMaterialColorRecursive("_Xform2", xform2.Value);

			ApplyExplosionForce(gib, source, explosionCenter, explosionForce, explosionRadius, forceUpwardsOffset, torque);

			FDebrisTracker.AddItem(gib);
			SpawnsThisFrame++;
		}
		else
		{
			SpawnList.AddLast(new FGibSpawnEntry(prefab, position, explosionCenter, explosionForce, explosionRadius, forceUpwardsOffset, Time.realtimeSinceStartup, xform1, xform2));
		}
	}

	public static void ApplyExplosionForce(GameObject gib, GameObject source, Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset, Vector3 torque)
	{
		Rigidbody rb = gib.GetComponent<Rigidbody>();
		if (rb != null)
		{
			// Kinematic bodies ignore added forces, so physics is switched on first. Spin is then
			// capped at 25 radians per second, and the torque is applied along the gib's local
			// axes.
			rb.isKinematic = false;
			rb.AddExplosionForce(explosionForce, explosionCenter, explosionRadius, forceUpwardsOffset);
			rb.maxAngularVelocity = 25;
			rb.AddRelativeTorque(torque, ForceMode.Force);
		}
		if (source != null)
		{
			source.IgnoreCollisionRecursive(gib, true);
		}
	}

	public static void SpawnSimpleForce(GameObject source, GameObject prefab, Vector3 position, Quaternion rotation, float scale,
			Vector3 force, float centerOfMassOffsetRadius, Vector3 torque, Color? xform1, Color? xform2)
	{
		if (SpawnsThisFrame < MaxSpawnsPerFrame - SpawnList.Count)
		{
			GameObject gib = prefab.Clone();
			if (gib == null)
				return;

			gib.transform.position = position;
			gib.transform.rotation = rotation;
			gib.transform.localScale *= scale;
			if (xform1.HasValue)
				gib.SetMaterialColorRecursive("_Xform1", xform1.Value);
			if (xform2.HasValue)
				gib.SetMaterialColorRecursive("_Xform2", xform2.Value);

			ApplySimpleForce(gib, source, force, centerOfMassOffsetRadius, torque);

			FDebrisTracker.AddItem(gib);
			SpawnsThisFrame++;
		}
		else
		{
			// Not supporter here since simple forces are not that big and spawn often enough to never trigger these latent spawns
		}
	}

	public static void ApplySimpleForce(GameObject gib, GameObject source, Vector3 force, float centerOfMassOffsetRadius, Vector3 torque)
	{
		Rigidbody rb = gib.GetComponent<Rigidbody>();
		if (rb != null)
		{
			rb.isKinematic = false;
			Vector3 centerOfMass = rb.worldCenterOfMass;
			// Each axis shifts by up to the radius either way, so the impulse lands off centre and
			// also spins the gib; a radius of 0 pushes straight through the centre of mass.
			centerOfMass += new Vector3(FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius),
					FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius),
					FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius));

			rb.AddForceAtPosition(force, centerOfMass, ForceMode.Impulse);
			rb.maxAngularVelocity = 25;
			rb.AddRelativeTorque(torque, ForceMode.Force);
		}
		if (source != null)
		{
			source.IgnoreCollisionRecursive(gib, true);
		}
	}

	public void Update()
	{
		// Replays only the budget left over from spawns since the last reset. With a cap of 10, 7
		// spawned and 5 queued, 3 entries are replayed.
		int count = Mathf.Min(SpawnList.Count, MaxSpawnsPerFrame - SpawnsThisFrame);
		for (int i = 0; i < count; ++i)
		{
			var entry = SpawnList.First;
			entry.Value.Spawn();
			SpawnList.RemoveFirst();
		}
		SpawnsThisFrame = 0;


		float realtime = Time.realtimeSinceStartup;
		var curr = SpawnList.First;
		// Stops at the first entry that is young enough, since every later entry is newer; the
		// older ones are discarded without ever spawning.
		while (curr != null && realtime - curr.Value.AddTime > LagTimeTilNuked)
		{
			SpawnList.RemoveFirst();
			curr = SpawnList.First;
		}
	}
}

public class FGibSpawner : MonoBehaviour
{
	public FGibInfo GibInfo;
	public GameObject ForceTarget;
	/// <summary>
	/// A value of zero or less means there is no limit.
	/// </summary>
	public int MaxGibSpawns = -1;
	public float SpawnDelay = 0.1f;

	protected float mTimeTilNextEmit;
	protected float mLastTime;
	protected int mGibSpawnCounter;
	public Color? XformColor1 { get; set; }
	public Color? XformColor2 { get; set; }

	// Start is called before the first frame update
	void Start()
	{
		mGibSpawnCounter = 0;
		mLastTime = Time.realtimeSinceStartup;
	}

	// Update is called once per frame
	void Update()
	{
		if (MaxGibSpawns > 0 && mGibSpawnCounter >= MaxGibSpawns)
		{
			Destroy(gameObject);
			return;
		}

		// A zero delay would stop the catch-up loop below from ever bringing the timer above zero.
		if (SpawnDelay < 0.01f)
			SpawnDelay = 0.01f;

		// Real time ignores Time.timeScale, so the interval stays the same when the game is
		// slowed.
		float now = Time.realtimeSinceStartup;
		float deltaTime = now - mLastTime;
		mLastTime = now;

		mTimeTilNextEmit -= deltaTime;
		if (mTimeTilNextEmit > 0.0f)
			return;

		Vector3 forward;
		if (ForceTarget != null)
		{
			forward = ForceTarget.transform.position - transform.position;
			forward.Normalize();
		}
		else
		{
			forward = transform.forward;
		}
		// Catches up on missed intervals, and because the timer starts at 0 the first Update
		// spawns at once. With a 0.1 delay and a 0.35 s frame, the timer goes -0.35, -0.25, -0.15,
		// -0.05 and then 0.05, giving 4 spawns.
		while (mTimeTilNextEmit <= 0.0f)
		{
			GibInfo.SpawnGibs(gameObject, null, forward, XformColor1, XformColor2);
			mTimeTilNextEmit += SpawnDelay;
			++mGibSpawnCounter;
			if (MaxGibSpawns > 0 && mGibSpawnCounter >= MaxGibSpawns)
			{
				Destroy(gameObject);
				return;
			}
		}
	}

	void OnDrawGizmos()
	{
		if (GibInfo != null && GibInfo.HasGibs)
			GibInfo.DrawSpawnGizmo(gameObject);
	}

	public void SetXform1(Color? color)
	{
		XformColor1 = color;
	}

	public void SetXform2(Color? color)
	{
		XformColor2 = color;
	}
}
