using UnityEngine;
using UnityEngine.Networking;

public class FImpactForceMultiplier : MonoBehaviour 
{
    // When something runs into another rigidbody, multiple the very slow that the other object has after the collision
    public float VelocityFactor = 0.2f;

	
    public void OnCollisionEnter2D(Collision2D collision){
        Rigidbody2D collisionRB = collision.rigidbody;

        if( collisionRB == null )
            return;

        collisionRB.velocity *= VelocityFactor;
    }
}
