/*
 * Drapes a flat Width by Height rectangle (local X and Z) over Terrain.activeTerrain. It builds a
 * mesh from the heightmap grid points under the rectangle's footprint, lifted by cYOffset and
 * shaded with the terrain's normals. UVs are centred on the object and rotated by its yaw, so the
 * texture turns with it. The component runs in the editor too: Update rebuilds every frame there,
 * but in play mode only after the transform changes. Init creates the filter, renderer and mesh;
 * OnEnable recovers the mesh from the filter when the field is lost; OnDestroy frees it.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class FTerrainDecal : MonoBehaviour, ISerializationCallbackReceiver
{
    protected Mesh mMesh;
    protected MeshFilter mMeshFilter;
    protected MeshRenderer mMeshRenderer;

    public const float cYOffset = 0.1f;
    public float Width = 1f;
    public float Height = 1f;


    public void Awake()
    {
        Init();
    }


    public void OnEnable()
    {
        // The protected fields are not serialized, so after a reload mMesh can be null while the
        // MeshFilter still holds the mesh.
        if (mMesh == null)
        {
            RestoreReferences();
        }
    }


    public void OnDestroy()
    {
        DestroyMesh();
    }


    public void Update()
    {
        if (transform.hasChanged || !Application.isPlaying)
        {
            // Force the local scale to one
            Vector3 localScale = transform.localScale;
            // Y scale is pinned to 1 because vertical placement comes from terrain heights.
            localScale.y = 1;
            transform.localScale = localScale;

            // Update the mesh
            UpdateMesh();
            // Cleared after rebuilding so that in play mode the next rebuild waits for another
            // transform change.
            transform.hasChanged = false;
        }
    }


    public void Init()
    {
        mMeshFilter = FUtil.GetOrCreateComponent<MeshFilter>(gameObject);
        mMeshRenderer = FUtil.GetOrCreateComponent<MeshRenderer>(gameObject);
        mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mMeshRenderer.receiveShadows = true;
        // Freeing any earlier mesh first keeps repeated Init calls from leaving old meshes behind.
        DestroyMesh();
        mMesh = new Mesh();
        mMeshFilter.sharedMesh = mMesh;
        // MarkDynamic suits a mesh that UpdateMesh rewrites often.
        mMesh.MarkDynamic();

        UpdateMesh();
    }


    public void UpdateMesh()
    {
        // Without an active terrain or its data the mesh keeps its previous contents.
        Terrain terrain = Terrain.activeTerrain;
        if (terrain == null)
        {
            return;
        }
        TerrainData terrainData = terrain.terrainData;
        if (terrainData == null)
        {
            return;
        }

        float angleRad = transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
        float cosAngle = Mathf.Cos(angleRad);
        float sinAngle = Mathf.Sin(angleRad);

        // Local-space corners centred on the origin, ordered (-,-), (-,+), (+,+), (+,-); they also
        // serve as the fallback quad.
        Vector3[] decalCorners = new Vector3[]
        {
            new Vector3(-0.5f*Width, 0, -0.5f*Height),
            new Vector3(-0.5f*Width, 0, 0.5f*Height),
            new Vector3(0.5f*Width, 0, 0.5f*Height),
            new Vector3(0.5f*Width, 0, -0.5f*Height)
        };

        float xMin = float.MaxValue;
        float xMax = float.MinValue;
        float zMin = float.MaxValue;
        float zMax = float.MinValue;
        for (int i = 0; i < decalCorners.Length; i++)
        {
            // The footprint's bounding box is taken in terrain-local space, where heightmap cells
            // are axis-aligned.
            Vector3 cornerPos = terrain.transform.InverseTransformPoint(transform.TransformPoint(decalCorners[i]));
            xMin = Mathf.Min(xMin, cornerPos.x);
            xMax = Mathf.Max(xMax, cornerPos.x);
            zMin = Mathf.Min(zMin, cornerPos.z);
            zMax = Mathf.Max(zMax, cornerPos.z);
        }

        Vector3 centerPos = terrain.transform.InverseTransformPoint(transform.TransformPoint(Vector3.zero));

        // heightmapScale is the size of one heightmap cell, so multiplying by its reciprocal gives
        // grid indices. For example, xMin 3.2 and xMax 7.9 with 2-unit cells give columns
        // floor(1.6) = 1 through ceil(3.95) = 4. The floor and ceil round outward so the grid
        // fully covers the footprint.
        float oneOverXRes = 1f / terrainData.heightmapScale.x;
        float oneOverZRes = 1f / terrainData.heightmapScale.z;

        int terrainStartX = Mathf.FloorToInt(xMin * oneOverXRes);
        int terrainEndX = Mathf.CeilToInt(xMax * oneOverXRes);
        int terrainStartZ = Mathf.FloorToInt(zMin * oneOverZRes);
        int terrainEndZ = Mathf.CeilToInt(zMax * oneOverZRes);

        // A footprint lying wholly outside the heightmap leaves the mesh unchanged; partial
        // overlaps are clamped below.
        if (terrainStartX >= terrainData.heightmapWidth)
        {
            return;
        }

        if (terrainStartZ >= terrainData.heightmapHeight)
        {
            return;
        }

        if (terrainEndX < 0)
        {
            return;
        }

        if (terrainEndZ < 0)
        {
            return;
        }

        if (terrainStartX < 0)
        {
            terrainStartX = 0;
        }

        if (terrainEndX >= terrainData.heightmapWidth)
        {
            terrainEndX = terrainData.heightmapWidth - 1;
        }

        if (terrainStartZ < 0)
        {
            terrainStartZ = 0;
        }

        if (terrainEndZ >= terrainData.heightmapHeight)
        {
            terrainEndZ = terrainData.heightmapHeight - 1;
        }

        // Example: columns 1..4 and rows 2..3 give xSize 3 and zSize 1. That is 4 × 2 = 8 vertices
        // and two triangles per cell, 3 × 1 × 2 = 6 triangles, or 18 indices.
        int xSize = terrainEndX - terrainStartX;
        int zSize = terrainEndZ - terrainStartZ;
        int numXVertices = xSize + 1;
        int numZVertices = zSize + 1;
        int numVertices = numXVertices * numZVertices;
        int numQuads = xSize * zSize * 2;
        int numTriVerts = numQuads * 3;

        if (numVertices < 3)
        {
            // This is technically a valid flat quad, but we
            // should never need to do this, so we hard code
            // some data for a flat quad and exit. Note that
            // no normal snapping happens in this case.
            mMesh.Clear();
            mMesh.vertices = decalCorners;
            mMesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            Vector4 tangent = new Vector4(-1, 0, 0, -1);
            mMesh.tangents = new Vector4[] { tangent, tangent, tangent, tangent };
            mMesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            mMesh.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);
            return;
        }

        Vector3[] vertices = new Vector3[numVertices];
        Vector3[] normals = new Vector3[numVertices];
        Vector4[] tangents = new Vector4[numVertices];
        Vector2[] uv = new Vector2[numVertices];

        // The decal's world size, used to scale UVs so the texture spans exactly the rectangle.
        float decalWidth = Width * transform.lossyScale.x;
        float decalHeight = Height * transform.lossyScale.z;
        Vector3 defaultNormal = Vector3.left;
        int vertIndex = 0;
        for (int z = terrainStartZ; z <= terrainEndZ; z++)
        {
            for (int x = terrainStartX; x <= terrainEndX; x++)
            {
                // A grid point in terrain-local space, with the height sampled from the heightmap.
                Vector3 terrainPos = new Vector3(x * terrainData.heightmapScale.x, terrainData.GetHeight(x, z), z * terrainData.heightmapScale.z);
                // Moved into this object's space because the mesh is drawn with this transform.
                vertices[vertIndex] = transform.InverseTransformPoint(terrain.transform.TransformPoint(terrainPos));
                vertices[vertIndex].y += cYOffset;
                // GetInterpolatedNormal takes 0..1 coordinates across the terrain, hence the
                // division by terrain size.
                normals[vertIndex] = transform.InverseTransformDirection(terrainData.GetInterpolatedNormal(terrainPos.x / terrainData.size.x, terrainPos.z / terrainData.size.z));
                Vector3 tangent = defaultNormal;
                // OrthoNormalize bends the left-pointing start vector until it is perpendicular to
                // the normal, giving a tangent that lies along the surface.
                Vector3.OrthoNormalize(ref normals[vertIndex], ref tangent);
                tangents[vertIndex] = new Vector4(tangent.x, tangent.y, tangent.z, -1);
                // The decal centre maps to UV 0.5, and a point half the decal width from the
                // centre maps to 0 or 1. The next two lines rotate that UV about (0.5, 0.5) by the
                // object's yaw.
                Vector2 centeredUV = new Vector2((centerPos.x - terrainPos.x) / decalWidth + 0.5f, (centerPos.z - terrainPos.z) / decalHeight + 0.5f);
                uv[vertIndex].x = cosAngle * (centeredUV.x - 0.5f) - sinAngle * (centeredUV.y - 0.5f) + 0.5f;
                uv[vertIndex].y = sinAngle * (centeredUV.x - 0.5f) + cosAngle * (centeredUV.y - 0.5f) + 0.5f;
                vertIndex++;
            }
        }

        int[] tris = new int[numTriVerts];
        vertIndex = 0;
        for (int z = 0; z < zSize; z++)
        {
            for (int x = 0; x < xSize; x++)
            {
                // Vertex (row z, column x) sits at z * numXVertices + x. Each cell is split into
                // triangles (z,x)(z+1,x)(z+1,x+1) and (z,x)(z+1,x+1)(z,x+1).
                tris[vertIndex++] = (z + 0) * numXVertices + x;
                tris[vertIndex++] = (z + 1) * numXVertices + x;
                tris[vertIndex++] = (z + 1) * numXVertices + x + 1;
                tris[vertIndex++] = (z + 0) * numXVertices + x;
                tris[vertIndex++] = (z + 1) * numXVertices + x + 1;
                tris[vertIndex++] = (z + 0) * numXVertices + x + 1;
            }
        }

        // Clearing first lets the vertex count change without old triangle indices pointing past
        // the new arrays.
        mMesh.Clear();
        mMesh.vertices = vertices;
        mMesh.normals = normals;
        mMesh.tangents = tangents;
        mMesh.uv = uv;
        mMesh.SetTriangles(tris, 0);
    }


    #region ISerializationCallbackReceiver Implementation

    public void OnBeforeSerialize()
    {
    }


    public void OnAfterDeserialize()
    {
    }

    #endregion


    private void DestroyMesh()
    {
        if (mMesh == null)
        {
            return;
        }
        // Destroy is not allowed outside play mode, so the editor path frees the mesh immediately.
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


    /// <summary>
    /// Takes the mesh back from the MeshFilter's sharedMesh, or null when the object has no filter.
    /// </summary>
    private void RestoreReferences()
    {
        mMeshFilter = gameObject.GetComponent<MeshFilter>();
        mMeshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (mMeshFilter != null)
        {
            mMesh = mMeshFilter.sharedMesh;
        }
        else
        {
            mMesh = null;
        }
    }
}
