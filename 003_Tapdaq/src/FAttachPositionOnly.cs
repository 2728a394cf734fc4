/*
 * Makes a GameObject follow another transform's position each LateUpdate, with fixed offsets,
 * optional snapping to a ground height and optional copying of the target's rotation. Instances
 * with a camera offset or billboarding join static sets that ApplyCameraOffsets walks per camera,
 * moving each one toward that camera and turning it to face the camera's view direction. The
 * helper extension methods add or reuse the component and set every option in one call, and
 * OnDestroy takes an instance out of both sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class FAttachPositionOnly : MonoBehaviour
{
    public enum Options
    {
        None,
        AlignToCameraInitial,
        AlignToCameraConstant,
        ProjectToGround
    }

    public Transform AttachTo;
    
    public Vector3 CenterOffset = Vector3.zero;
	
	public Vector3 Offset;

    protected float mCameraOffset;

    public Options Option;

    public bool VirtualAttachmentAutoKill = true ;

    public bool TrackRotation;

    public bool BillBoardTrackY;
    
    private bool mFirstBillboardUpdate = true;

    /// <summary>
    /// A magnitude above FMath.Epsilon registers this instance in sCameraOffsetInstances and zero
    /// removes it; the set ignores repeats.
    /// </summary>
    public float CameraOffset
    {
        get
        {
            return mCameraOffset;
        }
        set
        {
            mCameraOffset = value;
            if (Mathf.Abs(mCameraOffset) > FMath.Epsilon)
            {
                sCameraOffsetInstances.Add(this);
            }
            else
            {
                sCameraOffsetInstances.Remove(this);
            }
        }
    }

    /// <summary>
    /// Billboarding happens only through ApplyCameraOffsets, so membership in this set is what
    /// turns it on.
    /// </summary>
    public void SetBillboard(bool on)
    {
        if (on)
        {
            sCameraBilboardInstances.Add(this);
        }
        else
        {
            sCameraBilboardInstances.Remove(this);
        }
    }

    public static HashSet<FAttachPositionOnly> sCameraBilboardInstances = new HashSet<FAttachPositionOnly>();
    
    public static HashSet<FAttachPositionOnly> sCameraOffsetInstances = new HashSet<FAttachPositionOnly>();

    /// <summary>
    /// Adds to transform.position rather than setting it, so it depends on LateUpdate having placed
    /// the object earlier in the frame; a second call in one frame adds the offset again. Example:
    /// CameraOffset 0.5 with the camera 10 units along +z from the anchor moves the object 0.5
    /// along +z.
    /// </summary>
    public static void ApplyCameraOffsets(Camera camera)
    {
        foreach (FAttachPositionOnly instance in sCameraOffsetInstances)
        {
            // Instances on layers this camera does not render are skipped, as are those without a
            // target.
            int instanceBit = 1 << instance.gameObject.layer;
            if ((camera.cullingMask & instanceBit) == 0 || instance.AttachTo == null)
            {
                continue;
            }
            Vector3 toCam = camera.transform.position - instance.AttachTo.position;
            toCam.Normalize();
            instance.transform.position += instance.CameraOffset * toCam;
        }
        if (sCameraBilboardInstances.Count > 0)
        {
            
            
            foreach (var instance in sCameraBilboardInstances)
            {
                Vector3 forward = camera.transform.forward;
                // Without BillBoardTrackY the view direction is flattened, so the object turns
                // only around the vertical axis.
                if (!instance.BillBoardTrackY)
                {
                    forward.y = 0;
                }
                Quaternion look = Quaternion.LookRotation(forward);

                // AlignToCameraInitial only aligns on the first update
                if(instance.mFirstBillboardUpdate == false && 
                    instance.Option == Options.AlignToCameraInitial)
                {
                    continue;
                }

                instance.transform.rotation = look;
                instance.mFirstBillboardUpdate = false;
            }
        }
    }

    bool mGotGroundPos = false;
    Vector3 mGroundPos = new Vector3(0, .5f, 0);
    /// <summary>
    /// Destroys the GameObject once the target is gone, unless VirtualAttachmentAutoKill is off.
    /// </summary>
    public void LateUpdate()
    {
        if (AttachTo == null)
        {
            if (VirtualAttachmentAutoKill)
                Destroy(gameObject);
            return;
        }

        if (Option == Options.ProjectToGround)
        {
            if (!mGotGroundPos)
            {
                // Casts from 10 units above, down 30 units against layer 9, and keeps the hit
                // height; until something is hit, the default height of 0.5 is used and the cast
                // repeats each frame.
                Ray ray = new Ray(transform.position + new Vector3(0, 10, 0), new Vector3(0, -1, 0));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 30, 1 << 9))
                {
                    mGroundPos = hit.point;
                    mGotGroundPos = true;
                }
            }
        }
        
        // Example: target at (2,3,4), CenterOffset (0,1,0), ground height 0 and Offset (0,0.2,0)
        // give (2,0.2,4) with ProjectToGround and (2,4.2,4) without.
        Vector3 anchorPos = AttachTo.position;
        anchorPos += CenterOffset;

        if (Option == Options.ProjectToGround)
        {
            anchorPos.y = mGroundPos.y;
        }
        
        anchorPos += Offset;

        transform.position = anchorPos;

        if (TrackRotation)
        {
            transform.rotation = AttachTo.rotation;
        }
    }

    public void OnDestroy()
    {
        sCameraOffsetInstances.Remove(this);

        sCameraBilboardInstances.Remove(this);
    }
}

public static class FAttachPositionOnlyHelper
{
    /// <summary>
    /// Reuses an existing component on attachObj, so repeated calls reconfigure it rather than
    /// stacking copies; the billboard options also enable billboarding and turn TrackRotation off
    /// so that copying the target's rotation does not compete with the camera-facing rotation.
    /// </summary>
    public static void AddAttachmentPositionOnly(this Transform xform, GameObject attachObj, float cameraOffset, Vector3 offset = default(Vector3), Vector3 centerOffset = default(Vector3), FAttachPositionOnly.Options option = FAttachPositionOnly.Options.None, bool trackRotation = false, bool billboardTrackY = false, bool virtualAttachmentAutoKill = true)
    {
        

        FAttachPositionOnly anchor = attachObj.GetComponent<FAttachPositionOnly>();
        if (anchor == null)
        {
            anchor = attachObj.AddComponent<FAttachPositionOnly>();
        }
        anchor.AttachTo = xform;
        anchor.CameraOffset = cameraOffset;
        anchor.Offset = offset;
        anchor.CenterOffset = centerOffset;
        anchor.Option = option;
        anchor.TrackRotation = trackRotation;
        anchor.BillBoardTrackY = billboardTrackY;
        anchor.VirtualAttachmentAutoKill = virtualAttachmentAutoKill;
        if (option == FAttachPositionOnly.Options.AlignToCameraInitial
            || option == FAttachPositionOnly.Options.AlignToCameraConstant)
        {
            anchor.SetBillboard(true);
            anchor.TrackRotation = false;
        }
    }

    public static void AddAttachmentPositionOnly(this GameObject obj, GameObject attachObj, float cameraOffset, Vector3 offset = default(Vector3), Vector3 centerOffset = default(Vector3), FAttachPositionOnly.Options option = FAttachPositionOnly.Options.None, bool trackRotation = false, bool billboardTrackY = false, bool virtualAttachmentAutoKill = true)
    {
        AddAttachmentPositionOnly(obj.transform, attachObj,cameraOffset,offset,centerOffset,option,trackRotation,billboardTrackY,virtualAttachmentAutoKill);
    }
}
