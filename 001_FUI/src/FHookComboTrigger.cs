using UnityEngine;

// A collectible: the control unit entering it counts it and removes it. The world removes
// the ones already collected on earlier wins when the level loads.
public class FHookComboTrigger : MonoBehaviour
{
    protected bool mCollected;

    public void OnTriggerEnter2D(Collider2D other)
    {
        FHookWorld world = FApp.HookWorld;
        if (mCollected || world == null || world.ControlUnit == null || !world.IsPlaying)
        {
            return;
        }

        if (other.GetComponentInParent<FHookControlUnit>() != world.ControlUnit)
        {
            return;
        }

        mCollected = true;
        world.AddCollectible(1);
        Destroy(gameObject);
    }
}
