using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This component allows spawning of gibs on impacts, either as the Destructible turns into a ReplacementPrefab,
/// or gradually as the Destructible takes hits after that.
/// <para />
/// For the gradual impact version, you can specify a list of parts ("BreakableParts") that are "broken off" over time,
/// one part per impact. Once the parts have been used up, each impact will cause gibs as specified by GibInfoHit.
/// </summary>
public class FDestructible : MonoBehaviour
{
    /// <summary>
    /// This event is triggered on Destruct(), but not if the object is just replaced.
    /// </summary>
    public event Action<GameObject> OnDestruct;

    /// <summary>
    /// The replacement prefab is spawned on destructing the object the first time, and can have its own
    /// list of parts that are set loose.
    /// </summary>
    [Tooltip("ReplacementPrefab is swapped in for this prefab on taking any damage")]
    public GameObject ReplacementPrefab;

    /// <summary>
    /// Gibs object that are triggered on Destruct(), which usually happens when the destructible takes damage
    /// the first time.
    /// </summary>
    [Tooltip("Gibs thrown on first taking damage.")]
    public FGibInfo GibInfoDestruct;

    /// <summary>
    /// Gibs that are triggered when the destructible takes additional damage after that.
    /// </summary>
    [Tooltip("Gibs thrown when taking additional hits, optionally only when no parts can be broken off.")]
    public FGibInfo GibInfoHit;

    /// <summary>
    /// Parts listed that will be released on Destruct
    /// </summary>
    [Tooltip("Parts that are immmediately released when taking any damage")]
    public List<GameObject> PartsOnDestruct = new List<GameObject>();

    /// <summary>
    /// Parts listed that are released when the destructible is replaced with its ReplacementPrefab
    /// </summary>
    [Tooltip("Parts that will be released when this object is swapped in as a ReplacementPrefab for something else.")]
    public List<GameObject> PartsOnReplace = new List<GameObject>();

    /// <summary>
    /// List of parts that gradually get broken off any loose
    /// </summary>
    [Tooltip("Parts that can be broken off gradually on damage.")]
    public List<GameObject> BreakableParts = new List<GameObject>();

    /// <summary>
    /// This hash set is constructed out of BreakablePart at Awake and contains all parts that
    /// haven't been used for breaking off yet.
    /// </summary>
    protected HashSet<GameObject> mBreakableParts = new HashSet<GameObject>();

    /// <summary>
    /// Whether to use Hit gibs even with parts remaining to break off, or only when they're exhausted.
    /// </summary>
    [Tooltip("Determines whether GibInfoHit gibs are always used or only if there are no parts to break off.")]
    public bool HitGibsOnlyWhenNoBreakables = true;
    #region private variables
    protected bool mDestructed;
    #endregion

    /// <summary>
    /// Unity callback
    /// </summary>
    public void Awake()
    {
        // Immediately make all parts kinematic, so they stay in place until released.
        SetPartsKinematic(PartsOnDestruct, true);
        SetPartsKinematic(PartsOnReplace, true);
        SetPartsKinematic(BreakableParts, true);

        // Move over BreakableParts into a hash set for future lookups.
        for (int i = 0; i < BreakableParts.Count; ++i)
        {
            mBreakableParts.Add(BreakableParts[i]);
        }
        BreakableParts = null;
    }

    /// <summary>
    /// Sets the kinematic flag on the rigidbodies of all parts in a list (recursively)
    /// </summary>
    /// <param name="parts"></param>
    /// <param name="kinematic"></param>
    protected void SetPartsKinematic(List<GameObject> parts, bool kinematic)
    {
        for (int i = 0; i < parts.Count; ++i)
        {
            SetPartKinematic(parts[i], kinematic);
        }
    }

    protected void SetPartKinematic(GameObject go, bool kinematic)
    {
        go.ApplyFunctionRecursive((obj) =>
        {
            if (obj == null)
            {
                return;
            }

            var rigidbody = obj.GetComponent<Rigidbody>();
            if (rigidbody == null)
            {
                return;
            }

            rigidbody.isKinematic = kinematic;
        });
    }

    /// <summary>
    /// Release all parts in a list
    /// </summary>
    /// <param name="parts"></param>
    protected void ReleaseParts(List<GameObject> parts)
    {
        for (int i = 0; i < parts.Count; ++i)
        {
            ReleasePart(parts[i]);
        }
    }

    /// <summary>
    /// Release one loose part (it will become rigidbody driven)
    /// </summary>
    /// <param name="go"></param>
    protected void ReleasePart(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        // if the object has a gib-effect, trigger that first.
        var fx = go.GetComponent<FGibFXWhenThrown>();
        var releasePart = true;
        if (fx != null)
        {
            fx.Thrown();
            if (fx.PartStaysInPlace)
            {
                releasePart = false;
            }
        }

        if (releasePart)
        {
            SetPartKinematic(go, false);
            go.transform.parent = null;

            var breakableGib = go.GetComponent<FBreakableGib>();
            if (breakableGib != null)
            {
                breakableGib.SetSource(gameObject);
            }

            // automatically donig a lifespan fade out for this object if doesn't have one already.
            var lifeChecker = go.GetComponent<FFadeLifespan>();
            if (lifeChecker == null)
            {
                lifeChecker = go.AddComponent<FFadeLifespan>();
                lifeChecker.FadeDelay = 6.0f;
                lifeChecker.FadeTime = 0.5f;
                lifeChecker.Linger = 2.0f;
                lifeChecker.ScaleOut = true;
            }
        }
    }

    /// <summary>
    /// Replace the object, triggering ReplacementParts
    /// </summary>
    public void Replace()
    {
        ReleaseParts(PartsOnReplace);
        mDestructed = true;
    }

    /// <summary>
    /// The object takes an impact from a nearby explosion
    /// </summary>
    public void NearbyExplosion(Vector3 explosionCenter, float radius, float force, bool skipDestruct = false)
    {
        if (!skipDestruct)
        {
            // only react if we haven't been destroyed yet.
            var replacement = Destruct();

            // did we replace ourselves with some sort of replacement prefab?
            if (replacement != null)
            {
                replacement.NearbyExplosion(explosionCenter, radius, force, true);
            }
        }

        int numPartsBroken = 0;

        // is there a breakable part that can pop off?
        if (mBreakableParts.Count > 0)
        {
            var overlappedColliders = Physics.OverlapSphere(explosionCenter, radius);
            for (int i = 0; i < overlappedColliders.Length; ++i)
            {
                GameObject partCollider = overlappedColliders[i].gameObject;

                // is this one of the parts that can be broken off here?
                if (!mBreakableParts.Contains(partCollider))
                {
                    continue;
                }

                // get the part's center.
                Vector3 partCenter;
                var partRigidbody = partCollider.GetComponent<Rigidbody>();

                if (partRigidbody != null)
                {
                    partCenter = partRigidbody.worldCenterOfMass;
                }
                else
                {
                    partCenter = partCollider.transform.position;
                }

                // Generate plane between this obj & the normal of normalized between 
                // this object and explosion center
                Vector3 normal = (explosionCenter - transform.position);
                normal.Normalize();

                var plane = new Plane(normal, transform.position);

                bool explosionOnOtherSide = plane.SameSide(partCenter, explosionCenter);
                if (!explosionOnOtherSide)
                {
                    continue;
                }

                // remove it from the list of remaining breaking parts, and release it.
                mBreakableParts.Remove(partCollider);
                ReleasePart(partCollider);
                numPartsBroken++;
            }
        }

        // release gibs for the Hit event: if there is no part to break off any more, or if we want to always do gibs.
        if (!HitGibsOnlyWhenNoBreakables || numPartsBroken <= 0)
        {
            GibInfoHit.SpawnGibs(gameObject, null, Vector3.forward);
        }
    }

    /// <summary>
    /// Destruct the object, potentially triggering ReplacementPrefab.
    /// If there's a ReplacementPrefab, the replacement object that is created
    /// will be returned here
    /// </summary>
    public FDestructible Destruct(List<Rigidbody> rigidbodyResults = null)
    {
        if (mDestructed)
        {
            return null;
        }
        mDestructed = true;

        // release the list of "always fly away" parts
        ReleaseParts(PartsOnDestruct);

        FDestructible replacedDestructible = null;

        // if we have a replacement prefab, hook it in the place of the old object
        if (ReplacementPrefab != null)
        {
            var replacement = ReplacementPrefab.Clone(transform.position);

            replacement.transform.rotation = transform.rotation;
            replacement.transform.localScale = transform.localScale;

            // if the replacement object is destructible itself, mark it as replaced
            replacedDestructible = replacement.GetComponent<FDestructible>();
            if (replacedDestructible != null)
            {
                replacedDestructible.Replace();
            }

            if (rigidbodyResults != null)
            {
                // if the calling function supplied a results list to collect rigidbodies in, list all that we have
                replacement.GetComponentsInChildren(rigidbodyResults);
            }

            // remove this object.
            UnityEngine.Object.Destroy(gameObject);
        }

        // release the Destruct gibs for the object. (explosion force is zero, so no force for gibs.)
        GibInfoDestruct.SpawnGibs(gameObject, null, Vector3.forward);

        if (OnDestruct != null)
            OnDestruct(gameObject);

        return replacedDestructible;
    }

    /// <summary>
    /// Unity editor callback
    /// </summary>
    void OnDrawGizmos()
    {
        if (GibInfoDestruct != null)
        {
            if (GibInfoDestruct.HasGibs)
            {
                GibInfoDestruct.DrawSpawnGizmo(gameObject);
            }
        }
    }

    /// <summary>
    /// if hit by a solid collider. (usually for test, but the host can also call it)
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="velocity">Velocity.</param>
    public void TriggerEntered(GameObject go, Vector3 velocity)
    {
        Destruct();

        // do a power-bumber cast.
        Collider[] bumperCollisions = Physics.OverlapSphere(go.transform.position, 2.5f);
        for (int i = 0; i < bumperCollisions.Length; ++i)
        {
            // find out if this other object is rigidbody driven.
            var collisionRigidbody = bumperCollisions[i].gameObject.GetComponent<Rigidbody>();

            if (collisionRigidbody == null || collisionRigidbody.isKinematic)
            {
                continue;
            }

            // just make a random explosion force. It won't break anyone besides us.
            collisionRigidbody.AddExplosionForce(1000.0f, go.transform.position, 5.0f, 0.5f);
        }
    }

    /// <summary>
    /// Unity callback
    /// </summary>
    /// <param name="collision"></param>
    public void OnCollisionEnter(Collision collision)
    {
        if (mDestructed)
        {
            return;
        }

        // we only gib on specific collisions
        var collisionObject = collision.collider.gameObject;
        if (collisionObject.GetComponentInParents<FRagdollHelper>() == null)
        {
            return;
        }

        var collisionRigidbody = collisionObject.GetComponentInParents<Rigidbody>();
        if (collisionRigidbody == null)
        {
            return;
        }

        float impulseMagnitude = collision.impulse.magnitude;

        // scale the relative velocity (as impulse), so that the object will gib at about this impulse force.
        var impulseThrowFactor = 20.0f;

        // (totally subjective) safeguard against resting-collisions.
        if (impulseMagnitude < 15.0f)
        {
            return;
        }

        // scale the result of the collision accordingly
        float scale = Mathf.Min(impulseThrowFactor, impulseMagnitude);
        Vector3 normalizedImpulse = -(scale/impulseMagnitude) * collision.impulse;
        List<Rigidbody> rigidbodyResults = new List<Rigidbody>();
        Destruct(rigidbodyResults);

        foreach (var rigidbody in rigidbodyResults)
        {
            if (rigidbody == null)
            {
                continue;
            }

            rigidbody.AddForceAtPosition(normalizedImpulse, collision.transform.position, ForceMode.Impulse);
        }
    }
}

/// <summary>
/// Extension function used by FDestructible, implemented for GameObject.
/// </summary>
public static class FDestructibleHelpers
{
    /// <summary>
    /// Destruct any destructible found at the node or one of its children
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="rigidbodyResults"></param>
    /// <returns>whether or not any Destructible was found which spawned a ReplacementPrefab</returns>
    public static bool DestructDestructibles(this GameObject obj, List<Rigidbody> rigidbodyResults = null)
    {
        var destructibles = obj.GetComponentsInChildren<FDestructible>();
        if (destructibles == null)
        {
            return false;
        }

        bool didReplace = false;
        for (int i = 0; i < destructibles.Length; ++i)
        {
            if (destructibles[i].ReplacementPrefab != null)
            {
                didReplace = true;
            }
            destructibles[i].Destruct(rigidbodyResults);
        }

        return didReplace;
    }
}
