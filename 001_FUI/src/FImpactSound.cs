/*
 * Plays one sound set at this object's position on a 3D collision. It chooses the set by impact
 * speed and keeps plays at least 0.2 seconds of real time apart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FImpactSound : MonoBehaviour 
{ 
    public List< FImpactSoundInfo > ImpactSoundInfos;

    protected float mLastPlayedTime = float.MinValue;
    protected const float cMinTimeBetweenSounds = 0.2f;

    private void Start()
    {
        // Sorting by MinImpactSpeed from high to low makes the first match the highest threshold
        // the impact reaches. For example, thresholds 1, 5 and 10 with speed 7 pick 5.
        ImpactSoundInfos.Sort( delegate( FImpactSoundInfo x, FImpactSoundInfo y ) 
        { 
            return y.MinImpactSpeed.CompareTo( x.MinImpactSpeed ); 
        } );
    }

    private void OnCollisionEnter( Collision collision )
    {
        // avoid sound spam
        float timeSince = Time.realtimeSinceStartup - mLastPlayedTime;
        if( timeSince < cMinTimeBetweenSounds )
            return;

        float relativeVelocity = collision.relativeVelocity.magnitude;

        // Find a sound set to play. Pick the first one that matches
        foreach( FImpactSoundInfo sound in ImpactSoundInfos ) 
        {
            if( relativeVelocity >= sound.MinImpactSpeed )
            {
                FApp.SoundManager.PlaySoundSetAtPoint( sound.SoundSetName, transform.position );

                // The timer resets only when a sound plays, so hits below every threshold don't
                // delay the next sound.
                mLastPlayedTime = Time.realtimeSinceStartup;

                // Only play 1 sound at a time...
                return;
            }
        }
    }
}

[Serializable]
public class FImpactSoundInfo
{
    public string SoundSetName;
    public float MinImpactSpeed = 1.0f;
}
