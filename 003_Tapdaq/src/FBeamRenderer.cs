using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FBeamRenderer : MonoBehaviour
{
	public Material Material;
	
	public List<FBeamPoint> Points = new List<FBeamPoint>();
	protected bool mPointsDirty = true;
	
	// more or less consistent length between each segment, will increase segment count
	public float SegmentLength = 0.25f;
	
	public bool UseWorldSpace = true;
	public Color OverallColor = Color.white;
	public float Intensity = 1f;
	public float WidthScale = 1f;
	public bool FadeEndSegments = true;		// fade out the first / last segments?
	
	public float SinWidthOffsetRads = 0f;
	public float SinWidthPeriod = 2f;
	public float SinWidthMinScale = 1f;
	public float SinWidthMaxScale = 1f;
	
	public GameObject StartEffectPrefab;
	public GameObject EndEffectPrefab;
	public GameObject MiddleEffectPrefab;
	public float MiddleEffectSpacing = 0.5f;
	public float MiddleEffectStartMargin = 0f;
	public float MiddleEffectEndMargin = 0f;
	
	public enum TextureModes
	{
		Tile = 0,
		Stretch = 1,
	}
	public TextureModes TextureMode = TextureModes.Tile;
	public float TextureUScale = 1f;
	public float TextureUOffset = 0f;
	
	// simple texture sheet animation
	public int TextureSheetTilesU = 1;
	public int TextureSheetTilesV = 1;
	public float TextureSheetCycleTime = 3f;
	public float CurrentTime;			// determines the offset of the current animated texture sheet frame
	
	protected Mesh mMesh;
	protected MeshFilter mMeshFilter;
	protected MeshRenderer mMeshRenderer;
	protected float mTotalLength;	// total length of the beam
	protected int mCurrentTextureSheetFrameU;
	protected int mCurrentTextureSheetFrameV;
	
	// pooling locals
	protected static List<Vector3> sTempVertices = new List<Vector3>();
	protected static List<Color> sTempColors = new List<Color>();
	protected static List<Vector2> sTempUVs = new List<Vector2>();
	protected static List<Vector2> sTempUV2s = new List<Vector2>();
	protected static List<int> sTempIndices = new List<int>();
	public static HashSet<FBeamRenderer> sBeamInstances = new HashSet<FBeamRenderer>();
	
	// these are objects that live on the start / end of the beam
	protected GameObject mStartEffect;
	protected GameObject mEndEffect;
	protected List<GameObject> mMiddleEffects;
	
    public void Awake()
    {
		Init();
    }
	
	public void Init()
	{
		// cache some components
		mMeshFilter = gameObject.GetComponent<MeshFilter>();
		if (mMeshFilter == null)
		{
			mMeshFilter = gameObject.AddComponent<MeshFilter>();
			if (mMeshFilter == null)
			{
				return;
			}
		}
		mMeshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (mMeshRenderer == null)
		{
			mMeshRenderer = gameObject.AddComponent<MeshRenderer>();
			if (mMeshRenderer == null)
			{
				return;
			}
			mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			mMeshRenderer.receiveShadows = false;
			mMeshRenderer.material = Material;
		}
		DestroyMesh();
		mMesh = new Mesh();
		mMeshFilter.sharedMesh = mMesh;
		mMesh.MarkDynamic();
		if (Points.Count == 0)
		{
			Points.Add(new FBeamPoint(Vector3.zero, Color.white, 1f));
			Points.Add(new FBeamPoint(new Vector3(10f, 10f, 10f), Color.white, 1f));
		}
	}
	
    public void Update()
    {
		if (mPointsDirty)
		{
			OnPointsChanged();
		}
	}

    // Called when the value is changed in the inspector
    public void OnValidate()
    {
    }
	
	public void OnWillRenderObject()
	{
	}
	
	public int PointCount
	{
		get
		{
			return Points.Count;
		}
	}
	
	// sets a point on the beam to a new position
	// the point rotation should not be specified here because it is assumed that the point will be looking at the target AND the area coverered by it
	public void SetPointPosition(int index, Vector3 pos)
	{
		// skip range errors
		if (index < 0 || index >= Points.Count)
		{
			return;
		}
		if (pos != Points[index].Position)
		{
			mPointsDirty = true;
		}
		Points[index].Position = pos;
	}
	
	// assign the point is a world space value no matter what
	public void SetPointWorldPosition(int index, Vector3 pos)
	{
		// if this is world space, then the point is already in the right space
		if (!UseWorldSpace)
		{
			pos = this.transform.InverseTransformPoint(pos);
		}
		SetPointPosition(index, pos);
	}
	
	// returns the world space position of a point on the beam
	public Vector3 GetPointWorldPosition(int index)
	{
		if (index < 0 || index >= Points.Count)
		{
			return Vector3.zero;
		}
		Vector3 pos = Points[index].Position;
		if (UseWorldSpace)
		{
			return pos;
		}
		return transform.TransformPoint (pos);
	}
	
	public void SetPoints(List<FBeamPoint> points)
	{
		this.Points = points;
		mPointsDirty = true;
	}
	
	protected float GetUForDistance(float distance)
	{
		if (TextureMode == TextureModes.Tile)
		{
			return TextureUOffset + (distance * TextureUScale);
		}
		else
		{
			float frameUSize = 1f / TextureSheetTilesU;
			float frameUOffset = mCurrentTextureSheetFrameU * frameUSize;
			return TextureUOffset + frameUOffset + ((distance / mTotalLength) * frameUSize);
		}
	}
	
	protected float GetWidthScaleForDistance(float distance)
	{
		float perc = SinWidthMinScale + (SinWidthMaxScale - SinWidthMinScale) * ((Mathf.Sin((2 * Mathf.PI / SinWidthPeriod) * distance - SinWidthOffsetRads) + 1f) * 0.5f);
		return WidthScale * perc;
	}
	
	protected void AddPointToMesh(Vector3 pos, Vector3 offset, Color color, float u)
	{
		float magWidth = offset.magnitude;
		// the width needs to be converted to where it is used in the shader based on width
		// push it onto the UVs so we can recalc it in the shader
		color *= OverallColor;
		color.r *= Intensity;
		color.g *= Intensity;
		color.b *= Intensity;
		
		float frameVSize = 1f / TextureSheetTilesV;
		float frameVOffset = 1f - mCurrentTextureSheetFrameV * frameVSize;
		float frameTop = frameVOffset;
		float frameBottom = frameTop - frameVSize;
		
		sTempVertices.Add(pos + offset);
		sTempColors.Add(color);
		sTempUVs.Add(new Vector2(u, frameTop));
		sTempUV2s.Add(new Vector2(-0.5f * magWidth, magWidth));
		
		sTempVertices.Add(pos - offset);
		sTempColors.Add(color);
		sTempUVs.Add(new Vector2(u, frameBottom));
		sTempUV2s.Add(new Vector2(0.5f * magWidth, magWidth));
	}
	
	// returns a world space vector in the perpendicular direction to the beam at that index
	protected Vector3 GetDirectionAtIndex(int index)
	{
		Vector3 dir = Vector3.zero;
		// the direction is created by averaging the normalized differences between this point and the next and previous points
		if (index > 0)
		{
			dir += Points[index].Position - Points[index - 1].Position;
		}
		if (index < Points.Count - 1)
		{
			dir += Points[index + 1].Position - Points[index].Position;
		}
		dir.Normalize();
		
		if (UseWorldSpace)
		{
			return dir;
		}
		
		return gameObject.transform.TransformDirection(dir);
	}
	
	// returns the world space position of the point at that index
	protected Vector3 GetWorldSpacePositionAtIndex(int index)
	{
		if (UseWorldSpace)
		{
			return Points[index].Position;
		}
		return gameObject.transform.TransformPoint(Points[index].Position);
	}
	
	// returns the distance the segment covered
	protected float AddSegment(int startIndex, int endIndex, Vector3 cameraPos, float distanceSoFar)
	{
		Vector3 delta = GetWorldSpacePositionAtIndex(startIndex) - cameraPos;
		delta.Normalize();
		Vector3 forward = delta;
		
		delta = GetWorldSpacePositionAtIndex(endIndex) - cameraPos;
		delta.Normalize();
		Vector3 dest = delta;
		
		// the two directions will be different, especially for wide lines close to the camera
		Vector3 startPerp = Vector3.Cross(forward, GetDirectionAtIndex(startIndex)).normalized;
		Vector3 endPerp = Vector3.Cross(dest, GetDirectionAtIndex(endIndex)).normalized;
		
		// convert to non world space
		if (!UseWorldSpace)
		{
			startPerp = gameObject.transform.InverseTransformDirection(startPerp);
			endPerp = gameObject.transform.InverseTransformDirection(endPerp);
		}
		
		float d = Vector3.Distance(Points[endIndex].Position, Points[startIndex].Position);
		
		int segmentCount;
		if (SegmentLength > 0)
		{
			segmentCount = (int) Mathf.Floor(d / SegmentLength);
		}
		else
		{
			segmentCount = 0;
		}
		
		if (startIndex == 0)
		{
			Color startColor = Points[startIndex].Color;
			if (FadeEndSegments)
			{
				startColor.a = 0f;
			}
			AddPointToMesh(Points[0].Position, startPerp * 0.5f * GetWidthScaleForDistance(0f) * Points[0].Width, startColor, GetUForDistance(0f));
		}
		
		// record the distance we covered from this segment
		float dLeft = SegmentLength;
		for (int i = 0; i < segmentCount; i++)
		{
			// where on the segment?
			float p = dLeft / d;
			Vector3 pos = Vector3.Lerp(Points[startIndex].Position, Points[endIndex].Position, p);
			Color color = Color.Lerp(Points[startIndex].Color, Points[endIndex].Color, p);
			
			// where on the beam?
			float newDistance = distanceSoFar + dLeft;
			// calculate the u value
			float u = GetUForDistance(newDistance);
			// interpolate the width
			float width = Mathf.Lerp(Points[startIndex].Width, Points[endIndex].Width, p);
			
			Vector3 perp = Vector3.Slerp (startPerp, endPerp, p);
			AddPointToMesh(pos, perp * width * GetWidthScaleForDistance(newDistance) * 0.5f, color, u);
			
			// track where on the segment we are
			dLeft += SegmentLength;
		}
		
		// add the last point
		float dNow = distanceSoFar + d;
		
		Color endColor = Points[endIndex].Color;
		if (FadeEndSegments && endIndex == Points.Count - 1)
		{
			endColor.a = 0f;
		}
		AddPointToMesh(Points[endIndex].Position, endPerp * 0.5f * GetWidthScaleForDistance(dNow) * Points[endIndex].Width, endColor, GetUForDistance(dNow));
		
		return d;
	}
	
	public void UpdateMesh(Camera camera)
	{
		// the mesh renderer can go missing, so recreate the components if needed
		if (gameObject.GetComponent<MeshRenderer>() == null)
		{
			Init();
		}
		
		if (mMesh == null)
		{
			return;
		}
		mMeshFilter.sharedMesh = mMesh;
		
		// if its < 2 points, theres no mesh
		if ((Points == null) || (Points.Count < 2))
		{
			mMesh.Clear();
			return;
		}
		
		// update tme UV computation
		CurrentTime += Time.deltaTime;
		int maxFrame = TextureSheetTilesU * TextureSheetTilesV;
		float frameCycleTime = TextureSheetCycleTime / maxFrame;
		int currentFrame = ((int)(CurrentTime / frameCycleTime)) % maxFrame;
		mCurrentTextureSheetFrameU = currentFrame % TextureSheetTilesU;
		mCurrentTextureSheetFrameV = currentFrame / TextureSheetTilesU;
		
		sTempVertices.Clear();
		sTempColors.Clear();
		sTempUVs.Clear();
		sTempUV2s.Clear();
		sTempIndices.Clear();

		// how far along the line did we get
		float dSoFar = 0;
		for (int i = 0; i < Points.Count - 1; i++)
		{
			dSoFar += AddSegment(i, i + 1, camera.transform.position, dSoFar);
		}
		
		// manually convert the list of points to local space since the script is running in world space
		if (UseWorldSpace)
		{
			for (int i = 0; i < sTempVertices.Count; i++)
			{
				sTempVertices[i] = transform.InverseTransformPoint(sTempVertices[i]);
			}
		}
		
		int count = sTempVertices.Count / 2;
		for (int i = 0; i < count - 1; i++)
		{
			int start = i * 2;
			
			sTempIndices.Add(start);
			sTempIndices.Add(start + 2);
			sTempIndices.Add(start + 3);
			sTempIndices.Add(start);
			sTempIndices.Add(start + 3);
			sTempIndices.Add(start + 1);
		}
		
		mMesh.Clear();
		mMesh.vertices = sTempVertices.ToArray();
		mMesh.colors = sTempColors.ToArray();
		mMesh.uv = sTempUVs.ToArray();
		mMesh.uv2 = sTempUV2s.ToArray();
		mMesh.SetTriangles(sTempIndices.ToArray(), 0, true);
	}
	
	public void OnEnable()
	{
		sBeamInstances.Add(this);
		mPointsDirty = true;
	}
	
	public void OnDisable()
	{
		sBeamInstances.Remove(this);
	}
	
	public void OnDestroy()
	{
		OnDisable();
		DestroyMesh();
	}
	
	private void DestroyMesh()
	{
		if (mMesh == null)
		{
			return;
		}
		if (Application.isPlaying)
		{
			Destroy(mMesh);
		}
		else
		{
			DestroyImmediate(mMesh);
		}
		mMesh = null;
	}
	
	public void OnPointsChanged()
	{
		mPointsDirty = false;
		mTotalLength = 0f;
		if (Points.Count < 2)
		{
			return;
		}
		
		for (int i = 1; i < Points.Count; i++)
		{
			mTotalLength += Vector3.Distance(Points[i - 1].Position, Points[i].Position);
		}
		
		if (Application.isPlaying)
		{
			if (StartEffectPrefab != null)
			{
				if (mStartEffect == null)
				{
					mStartEffect = StartEffectPrefab.Clone(Vector3.zero);
					mStartEffect.transform.parent = this.transform;
				}
				mStartEffect.transform.position = GetPointWorldPosition(0);
				mStartEffect.transform.LookAt(GetPointWorldPosition(1));
			}
			if (EndEffectPrefab != null)
			{
				if (mEndEffect == null)
				{
					mEndEffect = EndEffectPrefab.Clone(Vector3.zero);
					mEndEffect.transform.parent = this.transform;
				}
				mEndEffect.transform.position = GetPointWorldPosition(Points.Count - 1);
				mEndEffect.transform.LookAt(GetPointWorldPosition(Points.Count - 2));
			}
		}
		UpdateMiddleEffects();
	}
	
	// swaps the end effect prefab, destroying the current end effect
	public void SetEndEffectPrefab(GameObject newPrefab)
	{
		if (EndEffectPrefab == newPrefab)
		{
			return;
		}
		if (mEndEffect != null)
		{
			Destroy(mEndEffect);
			mEndEffect = null;
		}
		EndEffectPrefab = newPrefab;
		mPointsDirty = true;
	}
	
	// clears all the middle effects
	protected void ClearMiddleEffects()
	{
		if (mMiddleEffects != null)
		{
			foreach (GameObject middleEffect in mMiddleEffects)
			{
				GameObject.Destroy(middleEffect);
			}
			mMiddleEffects.Clear();
		}
	}
	
	public void UpdateMiddleEffects()
	{
		// if no prefab, bail
		if (MiddleEffectPrefab == null)
		{
			ClearMiddleEffects();
			return;
		}
		
		// only in play mode
		if (!Application.isPlaying)
		{
			return;
		}
		
		if (mMiddleEffects == null)
		{
			mMiddleEffects = new List<GameObject>();
		}
		
		float maxDist = mTotalLength - MiddleEffectEndMargin;
		  
		int currentEffectIndex = 0;
		
		// go along the entire beam, from start offset to end - offset, and space based on spacing
		for (float dist = MiddleEffectStartMargin; dist < maxDist; dist += MiddleEffectSpacing, currentEffectIndex++)
		{
			GameObject currentEffect = null;
			if (currentEffectIndex < mMiddleEffects.Count)
			{
				currentEffect = mMiddleEffects[currentEffectIndex];
			}
			else 
			{
				// need more
				currentEffect = MiddleEffectPrefab.Clone(Vector3.zero);
				currentEffect.transform.parent = this.transform;
				mMiddleEffects.Add(currentEffect);
			}
			
			currentEffect.transform.position = GetPositionForDistance(dist);
		}
		  
		// get rid of any that are no longer needed
		if (currentEffectIndex < mMiddleEffects.Count)
		{
			for (int i = currentEffectIndex; i < mMiddleEffects.Count; i++)
			{
				Destroy(mMiddleEffects[i]);
			}
			mMiddleEffects.RemoveRange(currentEffectIndex, mMiddleEffects.Count - currentEffectIndex);
		}
	}
	
	// get a position for the point at a given distance
	public Vector3 GetPositionForDistance(float distance)
	{
		// compare the distance to the total distance of the beam, don't care about segment length
		Vector3 segmentDirection;
		float segmentLength;
		
		// dotn have anything to work with below index 0
		if (distance < 0f)
		{
			// this part is done from the points[1] to 0 to get the direction backwards from 1 to 0
			segmentDirection = Points[1].Position - Points[0].Position;
			segmentLength = segmentDirection.magnitude;
			return Points[0].Position + (distance / segmentLength) * segmentDirection;
		}
		
		// then traverse from start to end
		for (int i = 0; i < Points.Count - 2; i++)
		{
			segmentDirection = Points[i + 1].Position - Points[i].Position;
			segmentLength = segmentDirection.magnitude;
			// find the segment we are on, if theres one on the list
			if (segmentLength > distance)
			{
				return Points[i].Position + (distance / segmentLength) * segmentDirection;
			}
			distance -= segmentLength;
		}
		
		// if its off the end, its along the last one
		segmentDirection = Points[Points.Count - 1].Position - Points[Points.Count - 2].Position;
		segmentLength = segmentDirection.magnitude;
		return Points[Points.Count - 2].Position + (distance / segmentLength) * segmentDirection;
	}
	
	// updates the meshes of all beams on a layer the camera renders
	public static void BillboardInstances(Camera camera)
	{
		foreach (FBeamRenderer beam in sBeamInstances)
		{
			int layerMask = 1 << beam.gameObject.layer;
			if ((camera.cullingMask & layerMask) == 0)
			{
				continue;
			}
			beam.UpdateMesh(camera);
		}
	}
}
