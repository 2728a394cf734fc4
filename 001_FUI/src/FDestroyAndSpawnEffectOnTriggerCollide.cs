using UnityEngine;

/// <summary>
/// FDestroyAndSpawnEffectOnTriggerCollide is attached to a game object that is triggered by other gameobjects.
/// </summary>
public class FDestroyAndSpawnEffectOnTriggerCollide : MonoBehaviour
{
    public string ImpactFXName;
    public bool DestroyParent = true;

    public void Start()
    {
    }

    private void OnTriggerEnter(Collider collider)
    {
    }
}
