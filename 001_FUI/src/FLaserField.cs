/*
 * Builds a laser field that fits a 2D box collider: a row of back-wall lasers spread across the
 * box width, and a stack of side-wall beams that each span the box with a cap at both ends.
 * UpdateObjects throws away the previous holder object and rebuilds everything under a new one.
 * Start calls it. In edit mode, Update calls it again whenever the box offset or size differs from
 * the values cached at the end of the last rebuild. Generated objects are hidden and not saved
 * with the scene.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FLaserField : MonoBehaviour 
{
	public BoxCollider2D Box;
	public GameObject BackWallLaserPrefab;
	public GameObject SideWallLaserPrefab;
	public GameObject SideWallLeftCapPrefab;
	public GameObject SideWallRightCapPrefab;
	public bool UpdateInEditor = true;
	public float BackWallSpacing = 2;
	public int NumSideWallLasers = 3;
	public float SideWallSpacing = 1;
	
	protected GameObject mObjectHolder;
	/// <summary>
	/// Starting at float.MaxValue makes the first edit-mode comparison differ from any real box, so
	/// a rebuild happens.
	/// </summary>
	protected Vector2 mLastBoxSize = new Vector2(float.MaxValue, float.MaxValue);
	protected Vector2 mLastBoxOffset = new Vector2(float.MaxValue, float.MaxValue);
	
	public void Start()
	{
		UpdateObjects();
	}
	
	public void Update()
	{
		if(!Application.isPlaying && UpdateInEditor && Box != null)
		{
			if(mLastBoxOffset != Box.offset ||
				mLastBoxSize != Box.size)
			{
				UpdateObjects();
			}
		}
	}
	
	public void UpdateObjects()
	{
		if(Box == null)
		{
			return;
		}
		
		if(mObjectHolder == null)
		{
			mObjectHolder = gameObject.FindFirstChild("ObjectHolder");
		}
		
		if(mObjectHolder != null)
		{
			// Destroy is deferred while playing, while edit mode needs DestroyImmediate to remove
			// the old generated objects at once.
			if(Application.isPlaying)
			{
				Destroy(mObjectHolder);
			}
			else
			{
				DestroyImmediate(mObjectHolder);
			}
		}
		
		mObjectHolder = new GameObject("ObjectHolder");
		mObjectHolder.transform.parent = transform;
		mObjectHolder.transform.localPosition = Vector3.zero;
		mObjectHolder.transform.localRotation = Quaternion.identity;
		SetHidden(mObjectHolder);
		
		// first get some utility variables
		float width = Box.size.x;
		int quantityBackLasers = Mathf.FloorToInt(width / BackWallSpacing);
		float backLaserSpacingTweak = width - quantityBackLasers * BackWallSpacing;
		if(backLaserSpacingTweak < 0)
		{
			backLaserSpacingTweak = 0;
		}
		// The back lasers are centred in the box. For example, with width 7 and spacing 2, there
		// are 3 lasers and 1 unit is left over, so the start is offset.x - 3.5 + 0.5 + 1 =
		// offset.x - 2, giving lasers at -2, 0 and 2.
		float backLaserStartX = Box.offset.x - 0.5f * width + 0.5f * backLaserSpacingTweak + 0.5f * BackWallSpacing;
		for(int i = 0; i < quantityBackLasers; i++)
		{
			GameObject backWallLaser = BackWallLaserPrefab.Clone();
			backWallLaser.transform.parent = mObjectHolder.transform;
			backWallLaser.transform.localPosition = new Vector3(backLaserStartX + i * BackWallSpacing, 0, 6);
			backWallLaser.transform.localRotation = Quaternion.identity;
			SetHidden(backWallLaser);
		}
		
		// Side beams start at z -0.5 and step by SideWallSpacing, so 3 beams with spacing 1 sit at
		// -0.5, 0.5 and 1.5, in front of the back lasers at z 6.
		float sideWallZOffset = -0.5f;
		for(int i = 0; i < NumSideWallLasers; i++)
		{
			GameObject sideWallLaser = SideWallLaserPrefab.Clone();
			sideWallLaser.transform.parent = mObjectHolder.transform;
			sideWallLaser.transform.localPosition = new Vector3(0,0,sideWallZOffset);
			sideWallLaser.transform.localRotation = Quaternion.identity;
			SetHidden(sideWallLaser);
			
			FBeamRenderer renderer = sideWallLaser.GetComponent<FBeamRenderer>();
			float halfWidth = 0.5f * width;
			// Both beam end points and both caps use the box's left and right edges, and the caps
			// are children of their beam so they move with it.
			Vector3 leftPoint = new Vector3(Box.offset.x - halfWidth, 0,0);
			Vector3 rightPoint = new Vector3(Box.offset.x + halfWidth, 0,0);
			renderer.SetPointPosition(0, leftPoint);
			renderer.SetPointPosition(1, rightPoint);
			
			GameObject leftCap = SideWallLeftCapPrefab.Clone();
			leftCap.transform.parent = sideWallLaser.transform;
			leftCap.transform.localPosition = leftPoint;
			leftCap.transform.localRotation = Quaternion.identity;
			SetHidden(leftCap);
			
			GameObject rightCap = SideWallRightCapPrefab.Clone();
			rightCap.transform.parent = sideWallLaser.transform;
			rightCap.transform.localPosition = rightPoint;
			rightCap.transform.localRotation = Quaternion.identity;
			SetHidden(rightCap);
			
			sideWallZOffset += SideWallSpacing;
		}
		
		// These cached values are what Update compares against, so a change to the box triggers
		// exactly one rebuild.
		mLastBoxOffset = Box.offset;
		mLastBoxSize = Box.size;
	}
	
	protected void SetHidden(GameObject go)
	{
		go.hideFlags = HideFlags.HideAndDontSave;
		// Every object in the hierarchy gets an FSelectOtherInEditor whose SelectInstead is this
		// laser field's game object.
		go.ApplyFunctionRecursive((obj) =>
			{
				var hide = obj.AddComponent<FSelectOtherInEditor>();
				hide.SelectInstead = gameObject;
			});
	}

	/// <summary>
	/// Resetting only the size is enough for the next edit-mode Update to see a difference and
	/// rebuild.
	/// </summary>
	public void OnValidate()
	{
		mLastBoxSize = new Vector2(float.MaxValue, float.MaxValue);
	}
}
