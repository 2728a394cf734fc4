using UnityEngine;

using System.Collections.Generic;

[ExecuteInEditMode]
public class FCircularCutout : MonoBehaviour
{
	public float Width = 1f;
	public float Height = 1f;
	
	public float StartAngleDegrees = 0f;
	public float EndAngleDegrees = 360f;

	protected Mesh mMesh;
	protected MeshFilter mMeshFilter;
	protected MeshRenderer mMeshRenderer;
	
	// angles are measured in radians
	protected float mCutoffAngle;
	protected float mStartAngleRadians;
	protected float mEndAngleRadians;
	
    public void Awake()
    {
		UpdateMesh();
	}
	
	public void Update()
	{
		UpdateMesh();
	}
	
	// returns the point at the edge for an angle between the center of an ellipse and the outside
	//  nextCornerIndex = the index of the next corner along the edge
	protected Vector3 CalcPointForAngle(float angleRadians, out int nextCornerIndex)
	{
		// normalized vector pointing outward
		Vector2 outwardDir = new Vector2(Mathf.Sin(angleRadians), Mathf.Cos(angleRadians));
		
		Vector2 outwardPos;
		// we need to make sure the outward dir has a point on the edges of the square
		if ((angleRadians < mCutoffAngle) || (angleRadians > 2 * Mathf.PI - mCutoffAngle))
		{
			outwardPos = outwardDir * 0.5f * Height / outwardDir.y;
			nextCornerIndex = 0;
		}
		// scale the vector up we need to hit the side
		else if (angleRadians < (Mathf.PI - mCutoffAngle))
		{
			outwardPos = outwardDir * 0.5f * Width / outwardDir.x;
			nextCornerIndex = 1;
		}
		// scale the vector up if we need to hit the bottom
		else if (angleRadians < (Mathf.PI + mCutoffAngle))
		{
			outwardPos = -outwardDir * 0.5f * Height / outwardDir.y;
			nextCornerIndex = 2;
		}
		else
		{
			outwardPos = -outwardDir * 0.5f * Width / outwardDir.x;
			nextCornerIndex = 3;
		}
		
		return new Vector3(outwardPos.x, 0, outwardPos.y);
	}
	
	public void UpdateMesh()
	{
		mMeshFilter = FUtil.GetOrCreateComponent<MeshFilter>(gameObject);
		mMeshRenderer = FUtil.GetOrCreateComponent<MeshRenderer>(gameObject);
		
		if (mMesh == null)
		{
			mMesh = new Mesh();
			mMesh.MarkDynamic();
		}
		mMeshFilter.sharedMesh = mMesh;
		
		mCutoffAngle = Mathf.Atan2(Width, Height);

		// cache start/stop as radians
		mStartAngleRadians = FMath.NormalizedDegreesToRadians(StartAngleDegrees);
		mEndAngleRadians = FMath.NormalizedDegreesToRadians(EndAngleDegrees);
		
		mMesh.Clear();
		
		List<Vector3> sTempVertices = new List<Vector3>();
		
		// circle has a center point
		sTempVertices.Add(Vector3.zero);

		int endCorner;
		Vector3 outwardPos = CalcPointForAngle(mEndAngleRadians, out endCorner);
		
		// if the end wraps around past the start, we need to go all the way around the corners
		bool wrapAround = false;
		if ((mEndAngleRadians < mStartAngleRadians) || ((mEndAngleRadians > 2 * Mathf.PI - mCutoffAngle) && (mStartAngleRadians < mCutoffAngle)))
		{
			wrapAround = true;
		}
		
		int startCorner;
		sTempVertices.Add(CalcPointForAngle(mStartAngleRadians, out startCorner));
		
		// run along the edges until we get to the end point
		for (int currentCorner = startCorner; wrapAround || currentCorner != endCorner; wrapAround = false)
		{
			switch (currentCorner)
			{
			case 0:
				sTempVertices.Add(new Vector3(0.5f * Width, 0f, 0.5f * Height));
				break;
			case 1:
				sTempVertices.Add(new Vector3(0.5f * Width, 0f, -0.5f * Height));
				break;
			case 2:
				sTempVertices.Add(new Vector3(-0.5f * Width, 0f, -0.5f * Height));
				break;
			case 3:
				sTempVertices.Add(new Vector3(-0.5f * Width, 0f, 0.5f * Height));
				break;
			}
			currentCorner++;
			if (currentCorner > 3)
			{
				currentCorner = 0;
			}
		}
		
		sTempVertices.Add(outwardPos);

		
		// all normals point up, the uvs map the rectangle onto the texture
		Vector3[] normals = new Vector3[sTempVertices.Count];
		Vector2[] uvs = new Vector2[sTempVertices.Count];
		Vector4[] tangents = new Vector4[sTempVertices.Count];
		Vector4 tangent = new Vector4(-1f, 0f, 0f, -1f);
		for (int i = 0; i < sTempVertices.Count; i++)
		{
			normals[i] = Vector3.up;
			tangents[i] = tangent;
			uvs[i] = new Vector2(sTempVertices[i].x / Width + 0.5f, sTempVertices[i].z / Height + 0.5f);
		}
		mMesh.vertices = sTempVertices.ToArray();
		mMesh.normals = normals;
		mMesh.tangents = tangents;
		mMesh.uv = uvs;
		
		// now compute the triangles
		List<int> triangles = new List<int>();
		for (int i = 2; i < sTempVertices.Count; i++)
		{
			triangles.Add(0);
			triangles.Add(i - 1);
			triangles.Add(i);
		}
		
		mMesh.SetTriangles(triangles.ToArray(), 0);
	}
}
