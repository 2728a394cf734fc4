/*
 * Calls LoseGame on the hook world with Reason when the world's own control unit touches this
 * trigger.
 */
using UnityEngine;

// A hazard: the control unit entering it loses the game.
public class FHookLoseTrigger : MonoBehaviour
{
    public string Reason = "Hazard";
    public bool ForceLoseAnimNow = false;

    public void OnTriggerEnter2D(Collider2D other)
    {
        FHookWorld world = FApp.HookWorld;
        if (world == null || world.ControlUnit == null)
        {
            return;
        }

        // GetComponentInParent lets a collider on any child of the control unit count.
        if (other.GetComponentInParent<FHookControlUnit>() != world.ControlUnit)
        {
            return;
        }

        world.LoseGame(Reason, ForceLoseAnimNow);
    }
}
