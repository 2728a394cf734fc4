using UnityEngine;
using UnityEngine.Networking;

public class FImpactForceAdder : MonoBehaviour 
{ 
    public float ForceAmount = 10.0f;

    public void OnCollisionEnter2D(Collision2D collision){
        Rigidbody2D collisionRB = collision.rigidbody;

        if( collisionRB == null )
            return;

        Vector2 bounceDir = collision.relativeVelocity;
        float relSpeed = bounceDir.magnitude;

        // Amount of force is relative to how
        // hard the other unit hits us...
        if( relSpeed < 0.001f )
            return;
        bounceDir /= relSpeed;

        ContactPoint2D contact = collision.contacts[0];

        // Figure out which way the impact should
        // push the monkey...
        Vector2 applyDir = Vector2.Reflect( bounceDir, contact.normal );
        
        collisionRB.AddForce( ForceAmount * applyDir );
    }
}
