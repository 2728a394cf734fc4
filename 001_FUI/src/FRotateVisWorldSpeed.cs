/*
 * Spins its transform every frame by RotationSpeed degrees per second, optionally from a random
 * starting angle on each axis whose speed is nonzero.
 */
using UnityEngine;

public class FRotateVisWorldSpeed : MonoBehaviour
{
    public Vector3 RotationSpeed;
    public bool RandomizeStartRotation;

    private void Start()
    {
        if (RandomizeStartRotation)
        {
            Vector3 rot = new Vector3(RotationSpeed.x == 0? 0 : Random.Range(-360, 360),
                RotationSpeed.y == 0 ? 0 : Random.Range(-360, 360),
                RotationSpeed.z == 0 ? 0 : Random.Range(-360, 360));
            transform.Rotate(rot);
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        transform.Rotate(RotationSpeed * dt);
    }
}
