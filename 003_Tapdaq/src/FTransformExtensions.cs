using UnityEngine;

public static class FTransformExtensions
{
    public static void AddAttachment( this Transform xform, Transform attachment )
    {
        Vector3 localPos = attachment.localPosition;
        Vector3 localScale = attachment.localScale;
        Quaternion localRot = attachment.localRotation;
        attachment.parent = xform;
        attachment.localPosition = localPos;
        attachment.localScale = localScale;
        attachment.localRotation = localRot;
    }

    public static void AddAttachment( this Transform xform, GameObject attachment )
    {
        xform.AddAttachment( attachment.transform );
    }

    /// <summary>
    /// Finds the first instance of a child transform in the heiararchy matching name.
    /// Search is depth-first recursive, using unsorted order of Transform.childCount.
    /// </summary>
    public static Transform FindFirstRecursive( this Transform parent, string name )
    {
        for (int i = 0; i < parent.transform.childCount; i++) 
        {
            Transform child = parent.transform.GetChild(i);
            if (child.name == name)
                return child;

            Transform subChildFound = child.FindFirstRecursive(name);
            if (subChildFound != null)
                return subChildFound;
        }

        return null;
    }


    /// <summary>
    /// Checks FindFirstRecursive with the given names to try, in the order given.
    /// </summary>
    /// <returns>The priority-ordered first match.</returns>
    /// <param name="namesToTry">Names to try, in decreasing priority order.</param>
    public static Transform FindPriorityMatchRecursive( this Transform parent, params string[] namesToTry )
    {
        for (int i = 0; i < namesToTry.Length; i++)
        {
            Transform foundMatch = parent.FindFirstRecursive( namesToTry[i] );
            if ( foundMatch != null )
                return foundMatch;
        }
        return null;
    }
    public static Transform FindPriorityMatchRecursive( this Transform parent, Transform defaultIfNotFound, params string[] namesToTry )
    {
        Transform foundMatch = parent.FindPriorityMatchRecursive( namesToTry );
        return foundMatch != null ? foundMatch : defaultIfNotFound;
    }

}
