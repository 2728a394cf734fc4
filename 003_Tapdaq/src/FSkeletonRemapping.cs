/*
 * Plain data holders; FSkeletonRemapPair has no members.
 */
using UnityEngine;

public class FSkeletonRemapInfo
{
	public Mesh RemapMesh;
	public Transform RootBone;
	public Transform[] BoneList;
}

public class FSkeletonRemapPair
{
    public FSkeletonRemapPair()
    { }
}
