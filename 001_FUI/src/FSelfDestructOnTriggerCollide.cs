/*
 * A component receiving trigger-enter events; its handler has an empty body.
 */
using UnityEngine;

public class FSelfDestructOnTriggerCollide : MonoBehaviour
{
    void OnTriggerEnter(Collider collider)
    {
    }
}
