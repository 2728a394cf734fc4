/*
 * Waits Delay seconds, spawns the named impact effect at this object's position and rotation, and
 * then removes itself so the effect spawns only once.
 */
using UnityEngine;

public class FSpawnImpactEffect : MonoBehaviour
{
    public float Delay = 0.0f;
    public string ImpactEffect;

    protected float mElapsed = 0.0f;
	
	public void Update ()
    {
        mElapsed += Time.deltaTime;
        if(mElapsed < Delay)
        {
            return;
        }

        FImpactEffect effect = FImpactEffectManager.GetImpactEffect(ImpactEffect);
        if (effect != null)
        {
            effect.SpawnAtPosition(transform.position, transform.rotation);
        }
        // Only this component is destroyed, not its GameObject, and this happens even when no
        // effect was found.
        GameObject.Destroy(this);
	}
}
