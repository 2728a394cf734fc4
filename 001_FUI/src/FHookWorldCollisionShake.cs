using UnityEngine;

public class FHookWorldCollisionShake : MonoBehaviour
{
    // The speed range which we'd like to map to the shake magnitude range
    public float MinSpeed = 3.0f;
    public float MaxSpeed = 40.0f;

    // The range of shake magnitudes we'd like to output
    // Two feet is about where it starts to be a bit much...
    public float MinShakeMagnitude = 0.1f;
    public float MaxShakeMagnitude = 2.0f;

    public float ShakeDuration = 0.1f;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Can't do much if we don't have a world!
        if( FApp.HookWorld == null )
            return;


        // Avoid shaking too hard from light collisions
        float relSpeed = collision.relativeVelocity.magnitude;
        if( relSpeed < MinSpeed )
            return;       

        // Shake our HookWorld!
        float shakeMag = (float)FMathUtil.MapRangeClamped( relSpeed, MinSpeed, MaxSpeed, MinShakeMagnitude, MaxShakeMagnitude );

        Vector2 impactDir = collision.relativeVelocity.normalized;

        FApp.HookWorld.ShakeCamerasImpulse( ShakeDuration, -shakeMag * impactDir );
    }
}
