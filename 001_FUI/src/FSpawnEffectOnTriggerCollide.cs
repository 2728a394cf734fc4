/*
 * Spawns a named impact effect whenever another collider enters this object's trigger, placed on
 * this collider's bounds at the point nearest the other collider's bounds center.
 */
using UnityEngine;

public class FSpawnEffectOnTriggerCollide : MonoBehaviour
{
    public string ImpactFXName;

    protected Collider mCollider;

    public void Start()
    {
        mCollider = GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider collider)
    {
        if(mCollider == null)
        {
            return;
        }

        // The point nearest the other collider's bounds center approximates where the contact
        // happened.
        Vector3 position = mCollider.ClosestPointOnBounds(collider.bounds.center);
        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(ImpactFXName);
        if (impactEffect == null)
        {
            return;
        }
        impactEffect.SpawnAtPosition(position);
    }
}
