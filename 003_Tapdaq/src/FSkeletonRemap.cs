/*
 * Rebinds a skinned mesh from its own skeleton onto another renderer's skeleton by matching bone
 * names, and moves loose children and collider-carrying bones onto the matched destination bones.
 * CreateSkeletonRemap copies the mesh and builds a bone array laid out like the source's. It
 * leaves assigning the result to a renderer to the caller. FindBoneWithOverrides may first rename
 * a bone through paired override lists before the name lookup. An optional FSkeletonRemapTracker
 * records each skin, moved object and touched destination bone. Its Detach later bakes the skins
 * to static meshes and turns the tracker's object into a free rigid body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FSkeletonRemap
{
    public static FSkeletonRemapInfo GetSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest)
    {
       return null;
    }


    public static FSkeletonRemapInfo CreateSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest, FSkeletonRemapTracker tracker, List<string> attachmentBoneOverrides, List<string> destinationBoneOverrides)
    {
        if (tracker != null)
        {
            tracker.TrackSkin(source);
        }
                
        FSkeletonRemapInfo ret = new FSkeletonRemapInfo();
        // Instantiating the shared mesh gives the result its own copy, so edits to RemapMesh leave
        // the source's shared mesh as it is.
        ret.RemapMesh = UnityEngine.Object.Instantiate(source.sharedMesh) as Mesh;
        ret.RootBone = FindBoneWithOverrides(source.rootBone.name, dest.bones, attachmentBoneOverrides, destinationBoneOverrides);

        // The array is indexed exactly like source.bones, so bone weights in the copied mesh still
        // point at the matching slots; slots skipped below stay null.
        Transform[] boneList = new Transform[source.bones.Length];

        for (int i = 0; i < source.bones.Length; i++)
        {
            Transform oldTransform = source.bones[i];
            if (oldTransform == null)  // this can happen when we do texture overrides and delete objects
                continue;
            string name = oldTransform.name;
            Transform newTransform = FindBoneWithOverrides(name, dest.bones, attachmentBoneOverrides, destinationBoneOverrides);
            // Filled even when no match is found, keeping index i aligned with source bone i.
            boneList[i] = newTransform;

            // find things attached to the old bone, and attach them to new position.
            for (int j = 0; j < oldTransform.childCount; j++)
            {
                GameObject childObj = oldTransform.transform.GetChild(j).gameObject;
                if (childObj == null)
                {
                    continue;
                }

                // ignore the bones obviously
                if (source.bones.Contains(childObj.transform))
                {
                    continue;
                }

                // A child whose name already exists in the destination skeleton is left where it
                // is and not tracked.
                Transform newChildObj = FUtil.FindBone(childObj.name, dest.bones);
                if (newChildObj != null)
                {
                    continue;
                }

                if (newTransform != null)
                {
                    // Uses the AddAttachment extension on the matched destination bone; when there
                    // is no match the child is still tracked below.
                    newTransform.AddAttachment(childObj.transform);
                }

                if (tracker != null)
                {
                    // Records the source bone as the child's parent before the remap.
                    tracker.TrackRigidAttachment(childObj.transform, oldTransform);
                }
            }

            Collider[] colliders = oldTransform.GetComponents<Collider>();  // untested
            if (newTransform != null && colliders != null && colliders.Length > 0)
            {
                
                // For a mirrored destination bone, each BoxCollider with positive x size gets it
                // negated, e.g. size (0.2, 0.1, 0.1) becomes (-0.2, 0.1, 0.1); other collider
                // types are left unchanged.
                if (newTransform.lossyScale.x < 0)
                {
                    for (int k = 0; k < colliders.Length; k++)
                    {
                        BoxCollider boxCollider = colliders[k] as BoxCollider;
                        if (boxCollider != null)
                        {
                            Vector3 size = boxCollider.size;
                            if (size.x > 0)
                            {
                                size.x *= -1;
                            }

                            boxCollider.size = size;
                        }
                    }
                }

                // The source bone itself moves under the destination bone with an identity local
                // transform, so its colliders now follow the destination skeleton.
                Transform oldParent = oldTransform.parent;
                oldTransform.parent = newTransform;
                oldTransform.localPosition = Vector3.zero;
                oldTransform.localRotation = Quaternion.identity;
                oldTransform.localScale = Vector3.one;
                oldTransform.name = "_remap_" + source.name;

                if (tracker != null)
                {
                    tracker.TrackRigidAttachment(oldTransform, oldParent);
                }
            }

            if (newTransform != null && tracker != null)
            {
                // The destination bone's name becomes a tag, which HasTag and HasAnyTag can query
                // later.
                tracker.AddTag(newTransform.name);
            }
        }

        ret.BoneList = boneList;
        return ret;
    }


    /// <summary>
    /// When boneName appears in attachmentBoneOverrides, its index is wrapped by the destination
    /// list's size. With five attachment names and four destination names, index 4 maps to 4 % 4 =
    /// 0, so destinationBoneOverrides[0] is looked up. The Count &gt; 0 check keeps the modulus
    /// from dividing by zero. If the name is not found, or either list is null, the original name
    /// is looked up.
    /// </summary>
    protected static Transform FindBoneWithOverrides(string boneName, Transform[] skeleton, List<string> attachmentBoneOverrides, List<string> destinationBoneOverrides)
    {
        if (attachmentBoneOverrides != null && destinationBoneOverrides != null && destinationBoneOverrides.Count > 0)
        {
            int index = attachmentBoneOverrides.IndexOf(boneName);
            if (index >= 0)
            {
                // the modulus is here to handle fat body/denues - even though they're the same person, the figure needs to remap to a fat skeleton and skin needs to remap to a regular skeleton.
                // so destination overrides need to be stored 0 4 8 .. 1 5 9 .. 2 6 10 and 3 7 11 are just regular
                index = index % destinationBoneOverrides.Count;
                boneName = destinationBoneOverrides[index];
            }
        }

        Transform newBone = FUtil.FindBone(boneName, skeleton);
        return newBone;
    }    
}



/// <summary>
/// Snapshot of one skin taken by TrackSkin: the renderer plus its root bone and bone array as they
/// were at tracking time.
/// </summary>
public class FRemapSkinEntry
{
    public SkinnedMeshRenderer Skin = null;
    public Transform OriginalRootBone = null;
    public Transform[] OriginalBoneList = null;



}



public class FSkeletonRemapTracker : MonoBehaviour
{
    /// <summary>
    /// Maps each moved transform to its parent before the remap; tracking the same transform again
    /// overwrites the earlier parent.
    /// </summary>
    protected Dictionary<Transform, Transform> mRigidAttachments = new Dictionary<Transform, Transform>();
    protected List<FRemapSkinEntry> mSkinEntries = new List<FRemapSkinEntry>();
    /// <summary>
    /// Destination bone names collected by CreateSkeletonRemap; the set collapses duplicates.
    /// </summary>
    protected HashSet<string> mTags = new HashSet<string>();

    public void TrackSkin(SkinnedMeshRenderer skin)
    {
        FRemapSkinEntry skinEntry = new FRemapSkinEntry();
        skinEntry.Skin = skin;
        skinEntry.OriginalRootBone = skin.rootBone;
        skinEntry.OriginalBoneList = skin.bones;
        mSkinEntries.Add(skinEntry);
    }


    public void TrackRigidAttachment(Transform attachment, Transform originalParent)
    {
        mRigidAttachments[attachment] = originalParent;
    }


    /// <summary>
    /// Order matters here. The tracker's object is first moved under newParent (scene root when
    /// null), and every tracked attachment is pulled under it so they leave together. Skins are
    /// then baked into static meshes while their bones still pose them. Finally the object gets a
    /// non-kinematic Rigidbody, and the tracker component removes itself, so this runs once per
    /// tracker.
    /// </summary>
    public void Detach(GameObject ignoreCollisionsObject = null, int newPhysicsLayer = -1, Transform newParent = null)
    {

        transform.parent = newParent;
        foreach (KeyValuePair<Transform, Transform> attachment in mRigidAttachments)
        {
            Transform key = attachment.Key;
            key.parent = transform;
        }

        // for each skin entry, bake the mesh and then convert it to a static mesh object.
        foreach (FRemapSkinEntry remapSkin in mSkinEntries)
        {
            if (remapSkin.Skin == null)
            {
                continue;
            }

            Mesh bakedMesh = new Mesh();
            // BakeMesh captures the skin's current pose into a plain mesh.
            remapSkin.Skin.BakeMesh(bakedMesh);

            // Inverted scale
            Transform rootBone = remapSkin.Skin.rootBone;
            if (rootBone != null)
            {
                // A mirrored root bone flips the baked winding; swapping the first and third index
                // turns triangle (a, b, c) into (c, b, a), so faces keep pointing outward.
                if (rootBone.lossyScale.x < 0)
                {
                    int[] tri = bakedMesh.triangles;
                    int faceCount = tri.Length / 3;
                    for (int i = 0; i < faceCount; i++)
                    {
                        FCoreUtil.Swap(ref tri[i * 3], ref tri[i * 3 + 2]);
                    }

                    bakedMesh.triangles = tri;
                }
            }

            GameObject skinObj = remapSkin.Skin.gameObject;
            MeshFilter mf = skinObj.AddComponent<MeshFilter>();
            mf.mesh = bakedMesh;
            // The reciprocal of this object's world scale, e.g. 2 becomes 0.5, is set as the local
            // scale so the baked vertices are not scaled a second time.
            skinObj.transform.localScale = new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z);
            // Materials are read before the skinned renderer is destroyed, immediately rather than
            // deferred, and before the MeshRenderer is added to the same object.
            Material[] skinMaterials = remapSkin.Skin.materials;
            UnityEngine.Object.DestroyImmediate(remapSkin.Skin);
            MeshRenderer mr = skinObj.AddComponent<MeshRenderer>();
            mr.materials = skinMaterials;
        }

        // be sure rigid body is not kinematic
        Rigidbody rb = FUtil.GetOrCreateComponent<Rigidbody>(gameObject);
        rb.isKinematic = false;

        // if we want to ignore collisions with a specific object (otherwise stolen / thrown items will collide with users - heads for example.)
        if (ignoreCollisionsObject != null)
        {
            gameObject.IgnoreCollisionRecursive(ignoreCollisionsObject, true);
        }

        if (newPhysicsLayer >= 0)
        {
            gameObject.SetLayerRecursive(newPhysicsLayer);
        }

        FDebrisTracker.AddItem(gameObject);
        UnityEngine.Object.Destroy(this);
    }


    public void AddTag(string tag)
    {
        mTags.Add(tag);
    }


    public bool HasTag(string tag)
    {
        return mTags.Contains(tag);
    }


    /// <summary>
    /// Returns on the first match; an empty list gives false.
    /// </summary>
    public bool HasAnyTag(List<string> tags)
    {
        foreach (string tag in tags)
        {
            if (mTags.Contains(tag)) return true;
        }
        return false;
    }
}



public static class FSkeletonRemapTrackerExtensions
{
    /// <summary>
    /// Does nothing when the object has no tracker component.
    /// </summary>
    public static void AddSkinnedAttachmentTag(this GameObject obj, string tag)
    {
        FSkeletonRemapTracker tracker = obj.GetComponent<FSkeletonRemapTracker>();
        if (tracker == null)
        {
            return;
        }

        tracker.AddTag(tag);
    }
}
