/*
 * Each physics step adds Acceleration times the step time to the velocity of each simulated,
 * non-kinematic Rigidbody2D and each non-kinematic Rigidbody whose position lies within Radius of
 * this object.
 */
using UnityEngine;

// While enabled, pushes the bodies within Radius of it (2D and 3D) with an acceleration.
public class FForceInArea : MonoBehaviour
{
    public Vector3 Acceleration = new Vector3(0.0f, 20.0f, 0.0f);
    public float Radius = 2.0f;

    public void FixedUpdate()
    {
        Vector3 center = transform.position;
        float deltaTime = Time.deltaTime;

        Rigidbody2D[] bodies2D = FindObjectsOfType<Rigidbody2D>();
        foreach (Rigidbody2D body in bodies2D)
        {
            if (body.simulated && !body.isKinematic && Vector3.Distance(body.transform.position, center) <= Radius)
            {
                // The cast drops z from the acceleration for 2D bodies, but the distance test
                // still uses full 3D positions.
                body.velocity += (Vector2)(Acceleration * deltaTime);
            }
        }

        Rigidbody[] bodies = FindObjectsOfType<Rigidbody>();
        foreach (Rigidbody body in bodies)
        {
            if (!body.isKinematic && Vector3.Distance(body.transform.position, center) <= Radius)
            {
                body.velocity += Acceleration * deltaTime;
            }
        }
    }
}
