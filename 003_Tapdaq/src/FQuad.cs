/*
 * Builds a flat Width-by-Height quad in the object's local XZ plane with +Y normals, and keeps it
 * current. Init ensures the object has a MeshFilter and a MeshRenderer, creates the mesh once and
 * assigns it as the shared mesh. Update rebuilds the mesh whenever the transform changed, and on
 * every frame outside play mode.
 */
using UnityEngine;

/// <summary>
/// Procedural quad generator. Add component to any GameObject to create a quad using that object's transform
/// </summary>
[ExecuteInEditMode]
public class FQuad : MonoBehaviour
{
	protected Mesh mMesh;
	protected MeshFilter mMeshFilter;
	protected MeshRenderer mMeshRenderer;

	public float Width = 1f;
	public float Height = 1f;
	public Vector2 UVMin = Vector2.zero;
	public Vector2 UVMax = Vector2.one;
    
	public void Awake()
	{
		Init();
	}

	public void Update()
	{
        // Outside play mode the mesh rebuilds every frame, so Inspector edits to Width, Height or
        // UVs show at once.
        if (transform.hasChanged || !Application.isPlaying)
        {
            UpdateMesh();
            transform.hasChanged = false;
        }
	}

	public void Init()
	{
		mMeshFilter = FUtil.GetOrCreateComponent<MeshFilter>(gameObject);
		mMeshRenderer = FUtil.GetOrCreateComponent<MeshRenderer>(gameObject);

		mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mMeshRenderer.receiveShadows = true;

		if (mMesh == null)
			mMesh = new Mesh();
		mMeshFilter.sharedMesh = mMesh;

		UpdateMesh();
	}

	public void UpdateMesh()
	{
		// The corners are centered on the origin: Width 2 and Height 1 give x = ±1 and z = ±0.5.
		Vector3[] vertices = new Vector3[]{
			new Vector3(-0.5f*Width, 0f, -0.5f*Height),
			new Vector3(-0.5f*Width, 0f, 0.5f*Height),
			new Vector3(0.5f*Width, 0f, 0.5f*Height),
			new Vector3(0.5f*Width, 0f, -0.5f*Height)
		};
		mMesh.Clear();
		mMesh.vertices = vertices;
		mMesh.normals = new Vector3[] { Vector3.up, Vector2.up, Vector3.up, Vector3.up };

		Vector4 tangent = new Vector4(-1f, 0f, 0f, -1f);
		mMesh.tangents = new Vector4[] { tangent, tangent, tangent, tangent };

		// Each UV matches its vertex: UVMin at (-x,-z), UVMax at (+x,+z).
		mMesh.uv = new Vector2[] { UVMin,
			new Vector2(UVMin.x, UVMax.y),
			UVMax,
			new Vector2(UVMax.x, UVMin.y) };
		mMesh.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);
	}
}
