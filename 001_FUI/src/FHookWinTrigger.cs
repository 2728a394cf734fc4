using UnityEngine;

// The level's goal: the control unit entering it wins the game.
public class FHookWinTrigger : MonoBehaviour
{
    public void OnTriggerEnter2D(Collider2D other)
    {
        FHookWorld world = FApp.HookWorld;
        if (world == null || world.ControlUnit == null)
        {
            return;
        }

        if (other.GetComponentInParent<FHookControlUnit>() != world.ControlUnit)
        {
            return;
        }

        world.WinGame(gameObject);
    }
}
