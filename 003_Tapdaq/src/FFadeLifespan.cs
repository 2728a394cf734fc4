/*
 * Fades a GameObject out on a timer and then disposes of it. One coroutine waits FadeDelay, runs
 * PrefadeAction, switches to alpha shaders and stops effects, then lowers alpha, light and
 * optionally scale over FadeTime. After that it waits Linger and either hands the object to
 * CompletionAction or destroys it.
 */
using System;
using System.Collections;
using UnityEngine;

///fades itself out over a period of time
public class FFadeLifespan : MonoBehaviour
{
    public float    FadeDelay = 2.0f; //wait this many seconds before starting the fade logic
    public float    FadeTime = 0.5f; //after previous state, spend this many seconds fading out over
    public float    Linger = 0; //after the above has passed, wait this many seconds before destroying
    public bool     ScaleOut = false;

    public Action   PrefadeAction { get; set; }
    public Action<GameObject>
                    CompletionAction { get; set; }

    void Start()
    {
        StartCoroutine( Process() );
    }

    protected IEnumerator Process()
    {
        FInstantFadeHelpers.HandleInstantFades( gameObject );
        
        // Waits are divided by GameSpeed: FadeDelay 2 at GameSpeed 2 waits 1 second.
        yield return new WaitForSeconds( FadeDelay / FGlobalsBackFromMainGameHack.GameSpeed );

        if( PrefadeAction != null )
        {
            PrefadeAction();
        }

        gameObject.SetAlphaShaderRecursive();
        gameObject.StopParticleSystemsAndTrailsRecursive( FadeTime + Linger );
        gameObject.StopLightAnimationsRecursive();

        float timeLeft = FadeTime;
        // A FadeTime at or below FMath.Epsilon skips the loop and goes straight to the final zero
        // values.
        while( timeLeft > FMath.Epsilon )
        {
            // While paused, frames pass without using up timeLeft.
            if( FGlobalsBackFromMainGameHack.Paused )
            {
                yield return null;
                continue;
            }

            float prevTimeLeft = timeLeft;
            timeLeft -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;

            if( timeLeft < 0 )
            {
                timeLeft = 0;
            }

            float ratio = timeLeft / FadeTime;
            gameObject.SetAlphaRecursive( ratio, false, true );
            
            gameObject.FadeLightRecursive(timeLeft / prevTimeLeft);

            if( ScaleOut )
            {
                // Scale is multiplied by this frame's ratio to the last, since it starts from the
                // current scale: FadeTime 0.5 going to 0.4 then 0.2 applies 0.8 then 0.5, a
                // product of 0.4 = 0.2 / 0.5, before the epsilon is added.
                Vector3 scale = gameObject.transform.localScale * timeLeft / prevTimeLeft;
                scale += FUtil.Vec3Epsilon;
                gameObject.transform.localScale = scale;
            }

            yield return null;
        }

        gameObject.SetAlphaRecursive( 0, false, false );
        if( ScaleOut )
        {
            gameObject.transform.localScale = FUtil.Vec3Epsilon;
        }

        gameObject.FadeLightRecursive(0);

        yield return new WaitForSeconds( Linger / FGlobalsBackFromMainGameHack.GameSpeed );

        if( CompletionAction != null )
        {
            CompletionAction( gameObject );
            // With CompletionAction set, only this component is destroyed, leaving the GameObject
            // to the callback.
            Destroy( this );
        }
        else
        {
            Destroy( gameObject );
        }
    }

    public enum FadeState
    {
        Delay,
        Fade,
        Done
    }
}
