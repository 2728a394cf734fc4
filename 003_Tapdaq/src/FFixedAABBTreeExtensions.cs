using UnityEngine;

/// <summary>
/// Adds binary fixed point collider functionality to Unity
/// </summary>
public static class FFixedAABBTreeExtensions
{
    #region Drawing

    /// <summary>
    /// Draw the given ABBB tree in gizmos.
    /// </summary>
    public static void DrawGizmos(this FFixAABBTreeMesh m)
    {
        if (m.Root == null)
            return;

        int size = m.Root.GetMaxDepth(0);

        DrawGizmos(m.Root, m.Vertices, size, 0, null);
    }

    public static void DrawGizmos(this FFixAABBNode n, FixVector3[] vertices, int maxDepth, int depth, FFixAABBNode parent)
    {
        float percent;
        if (maxDepth > 0)
            percent = (float)(maxDepth - depth) / (float)maxDepth;
        else
            percent = 1;

        Gizmos.color = percent * Color.blue;
        Gizmos.DrawWireCube(n.AABB.GetCenter().ToVector3(), n.AABB.GetSize().ToVector3());

        // Some leaves don't have any triangles, hence the null check.
        if (n.Indices != null)
        {
            Gizmos.color = Color.red;
            int numTriangles = n.Indices.Length / 3;

            if (numTriangles <= 0)
                return;

            for (int i = 0; i < numTriangles; i++)
            {
                Vector3[] tri = new Vector3[3];

                for (int j = 0; j < 3; j++)
                {
                    tri[j] = vertices[n.Indices[i * 3 + j]].ToVector3();
                }

                Gizmos.DrawLine(tri[0], tri[1]);
                Gizmos.DrawLine(tri[1], tri[2]);
                Gizmos.DrawLine(tri[2], tri[0]);
            }
        }

        if (n.Left != null)
            DrawGizmos(n.Left, vertices, maxDepth, depth + 1, n);

        if (n.Right != null)
            DrawGizmos(n.Right, vertices, maxDepth, depth + 1, n);
    }
    #endregion

    #region Raw C# Mesh Conversion

    /// <summary>
    /// Creates vertex, index, and normal lists
    /// from the passed in Unity mesh, taking the
    /// submeshes int account. 
    /// 
    /// This function is used for converting the Unity based Mesh
    /// system to FixedAABBTreeMesh host in the Core library. 
    /// </summary>
    /// <returns>
    /// The mesh.
    /// </returns>
    /// <param name='mesh'>
    /// Unity mesh.
    /// </param>
    public static FFixAABBTreeMesh CreateFromMesh(Mesh mesh, int maxLeafTriangles, int maxTreeDepth, System.Action<float> progressCallback = null)
    {
        if (mesh == null)
            return null;

        // first, ascertain how many indices there are
        //
        int subMeshCount = mesh.subMeshCount;
        int indexCount = 0;

        for (int s = 0; s < subMeshCount; ++s)
        {
            int[] meshIndices = mesh.GetTriangles(s);

            indexCount += meshIndices.Length;
        }

        // Can't have less than 3 indices
        //
        if (indexCount < 3)
        {
            return null;
        }

        // Can't have a number of indices not divisible by 3
        // for tri testing
        //
        if (indexCount % 3 != 0)
        {
            return null;
        }

        // iterate over vertex count, and add them
        //
        int vertexCount = mesh.vertices.Length;

        FixVector3[] vertices = new FixVector3[vertexCount];

        for (int v = 0; v < vertexCount; ++v)
        {
            vertices[v] = mesh.vertices[v].ToFixVector3();
        }

        int[] indices = new int[indexCount];

        int count = 0;

        for (int sm = 0; sm < subMeshCount; ++sm)
        {
            int[] meshIndices = mesh.GetTriangles(sm);

            int meshIndexCount = meshIndices.Length;

            for (int v = 0; v < meshIndexCount; ++v)
            {
                indices[count + v] = meshIndices[v];
            }

            count += meshIndexCount;
        }

        FFixAABBTreeMesh tree = FFixAABBTreeMesh.Create(vertices, indices, maxLeafTriangles, maxTreeDepth, false, progressCallback);

        return tree;
    }

    #endregion

}
