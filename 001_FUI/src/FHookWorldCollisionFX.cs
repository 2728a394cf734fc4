using UnityEngine;

public class FHookWorldCollisionFX : MonoBehaviour
{
    public GameObject FXPrefab;
    public float MinSpeed = 3.0f;
    public float Lifespan = 2.0f;
    public float MinTimeBetweenSpawns = 0.2f;

    protected float mLastSpawnTime = float.MinValue;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Sanity
        if( FXPrefab == null )
            return;

        // Avoid spawning on light collisions
        float relSpeed = collision.relativeVelocity.magnitude;
        if( relSpeed < MinSpeed )
            return;

        // Avoid spawning too much, too fast
        float t = Time.time;
        if( t - MinTimeBetweenSpawns < mLastSpawnTime )
            return;
        mLastSpawnTime = t;

        // This collider can have multiple contact points, so it's not certain
        // which one we get. Oh well..
        const int maxContacts = 1;
        ContactPoint2D[] contacts = new ContactPoint2D[ maxContacts ];
        int numContacts = collision.GetContacts( contacts );
        if( numContacts <= 0 )
            return;

        // So spawn our little effect!
        GameObject obj = FXPrefab.Clone( contacts[ 0 ].point );
        obj.FadeLifespan( Lifespan );
    }
}
