/*
 * Pushes its rigidbody opposite to the parent's motion each frame, with a force 100 times that
 * displacement: if the parent moves 0.1 to the right, the push is 10 to the left.
 */
using UnityEngine;

public class HairScript : MonoBehaviour 
{
    private Transform thisParent;
    private Rigidbody thisRigidbody;
    private Vector3 parentPosLastFrame = Vector3.zero;

    void Start () 
    {
    }

    void Awake()
    {
        thisParent = this.transform.parent;
        parentPosLastFrame = thisParent.position;
        thisRigidbody = GetComponent<Rigidbody>();
    }

    void Update ()
    {
        thisRigidbody.AddForce((parentPosLastFrame - thisParent.position) * 100.0f);
        parentPosLastFrame = thisParent.position;
    }
}
