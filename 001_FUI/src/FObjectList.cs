/*
 * Groups a template object with a list of GameObjects and three flags chosen at construction. The
 * constructor leaves Objects empty.
 */
using UnityEngine;
using System.Collections.Generic;

// Storage class used to group objects by type.

public class FObjectList
{
    public GameObject Prefab = null;
    public List<GameObject> Objects = new List<GameObject>();
    public bool Reparent = true;
    public bool KeepActive = false;
    public bool IsKinematic = false;


    public FObjectList(GameObject templateObject, bool keepActive, bool kinematic, bool reparent)
    {
        Prefab = templateObject;
        KeepActive = keepActive;
        IsKinematic = kinematic;
        Reparent = reparent;
    }
}
