/*
 * Per-slot lookup tables keyed by slot name: one holds a list of bone names and one holds a mesh
 * name. Unknown slots return null. The first slot ever added is remembered, so GetFirstSlotBone
 * can return that slot's first bone name. If that slot is missing or has no bones, it returns an
 * empty string.
 */
using System.Collections.Generic;
using UnityEngine;

public class FSlotBoneNames : MonoBehaviour
{
    protected Dictionary<string, List<string>> SlotBoneNames = new Dictionary<string, List<string>>();
    protected Dictionary<string, string> SlotBoneMesheNames = new Dictionary<string, string>();

    string FirstSlotName = string.Empty;

    public void AddSlotInfo(string slotName, string[] boneNames)
    {
        // The array is copied into a new list; adding the same slot again replaces its list.
        SlotBoneNames[slotName] = new List<string>(boneNames);

        // Only the first call sets this; later calls or re-adding that slot leave it unchanged.
        if (FirstSlotName == string.Empty)
        {
            FirstSlotName = slotName;
        }



    }

    public List<string> GetBoneNamesForSlot(string slotName)
    {
        List<string> boneList = null;
        SlotBoneNames.TryGetValue(slotName, out boneList);
        return boneList;
    }


    public string GetFirstSlotBone()
    {
        List<string> boneList = null;
        if (SlotBoneNames.TryGetValue(FirstSlotName, out boneList))
        {
            if (boneList != null && boneList.Count > 0)
            {
                return boneList[0];
            }
        }
        return string.Empty;
    }

    public void AddSlotMeshName(string slotName, string meshname)
    {
        SlotBoneMesheNames[slotName] = meshname;
    }

    public string GetSlotMeshName(string slotName)
    {
        string meshName = null;
        SlotBoneMesheNames.TryGetValue(slotName, out meshName);
        return meshName;
    }

}
