/*
 * Builds a bounding-box tree over a fixed-point triangle mesh or a regular heightfield grid, and
 * uses it to find the nearest ray hit. FFixAABBTreeMesh owns the vertex array and the root node.
 * Init or InitHeightfield stores a progress callback and the expected index total, builds the
 * nodes recursively (each leaf reports its index count through NodeProgress), then clears the
 * callback. General meshes are split at the median triangle centroid along one axis; heightfields
 * are split by grid cell ranges along the longer side. Ray queries descend from Root and share one
 * best distance t. Serialization writes the vertices and then the nodes in pre-order.
 */
using System;

/// <summary>
/// A node in the tree. Nodes built here have either both children with null Indices, or no children
/// and a flat Indices array that holds three vertex indices per triangle.
/// </summary>
public class FFixAABBNode
{
    public FFixAABB AABB;
    public FFixAABBNode Left;
    public FFixAABBNode Right;
    public int[] Indices;

    /// <summary>
    /// Used by the heightfield build and by deserialization, which fill the fields afterwards.
    /// </summary>
    public FFixAABBNode() { }

    /// <summary>
    /// Recursively builds the subtree for the triangles in indices, which must be non-empty and
    /// hold triples. A parent passes in the box it already computed during the split, so the child
    /// does not rebuild it.
    /// </summary>
    public FFixAABBNode(FFixAABBTreeMesh mesh, FixVector3[] vertices, int[] indices, int maxLeafTriangles, int maxTreeDepth, int depth, FFixAABB aabb = null)
    {
        // init aabb if it's null
        if (aabb == null)
        {
            // With no box from the parent, start from the first referenced vertex and widen the
            // box over every referenced vertex.
            var v = vertices[indices[0]];
            AABB = new FFixAABB(v, v);
            for (int i = 1; i < indices.Length; i++)
            {
                v = vertices[indices[i]];
                AABB.Include(v);
            }
        }
        else
        {
            AABB = aabb;
        }
        // A longest side below Epsilon means every vertex sits at one point, so splitting further
        // cannot separate anything.
        Fix64 longestAxis;
        AABB.GetLongestAxis(out longestAxis);

        int triangleCount = indices.Length / 3;

        // Leaf when small enough, too deep, or degenerate. For example, 24 indices are 8
        // triangles, so with maxLeafTriangles 8 this node is a leaf.
        if (triangleCount <= maxLeafTriangles || depth >= maxTreeDepth || longestAxis < Fix64.Epsilon)
        {
            Indices = indices;

            // Every triangle ends up in exactly one leaf, so the counts reported by the leaves add
            // up to the mesh's index total.
            mesh.NodeProgress(indices.Length);
            return;
        }

        int[] infoLeft = null;
        int[] infoRight = null;
        FFixAABB aabbLeft = null;
        FFixAABB aabbRight = null;

        // Starts at MaxValue, and the null check also forces the first axis to be taken, so a
        // result always exists after the loop.
        Fix64 bestCombinedVolume = Fix64.MaxValue;
        // Triangle numbers 0..n-1. The split reorders them, and the same array is reused for every
        // axis because each trial only permutes it.
        int[] triList = new int[triangleCount];
        for (int i = 0; i < triangleCount; i++)
        {
            triList[i] = i;
        }

        if (mesh.SimpleXZSplit)
        {
            // Alternates by depth: the root splits on X, its children on Z, the grandchildren on X
            // again. Y is never used on this path.
            FAxis splitAxis = (depth % 2 == 0) ? FAxis.X : FAxis.Z;

            GetSplitForAxis(splitAxis, triList, vertices, indices, out infoLeft, out infoRight, out aabbLeft, out aabbRight);
        }
        else
        {
            // Tries each FAxis value and keeps the split with the smallest summed child volume.
            // Because the comparison is strict, a tie keeps the earlier axis.
            foreach (FAxis axis in Enum.GetValues(typeof(FAxis)))
            {
                int[] indicesLeft;
                int[] indicesRight;
                FFixAABB leftAABB;
                FFixAABB rightAABB;
                GetSplitForAxis(axis, triList, vertices, indices, out indicesLeft, out indicesRight, out leftAABB, out rightAABB);

                Fix64 combinedVolume = leftAABB.GetVolume() + rightAABB.GetVolume();
                if (combinedVolume < bestCombinedVolume || infoLeft == null)
                {
                    infoLeft = indicesLeft;
                    infoRight = indicesRight;
                    aabbLeft = leftAABB;
                    aabbRight = rightAABB;
                    bestCombinedVolume = combinedVolume;
                }
            }
        }

        // Children receive the boxes computed by GetSplitForAxis, so they skip the vertex scan at
        // their start.
        Left = new FFixAABBNode(mesh, vertices, infoLeft, maxLeafTriangles, maxTreeDepth, depth + 1, aabbLeft);
        Right = new FFixAABBNode(mesh, vertices, infoRight, maxLeafTriangles, maxTreeDepth, depth + 1, aabbRight);
    }

    /// <summary>
    /// Builds a subtree for the grid cells [startX,endX) x [startZ,endZ). Vertices are stored row
    /// by row, with vertexCountX vertices per Z row, and each cell becomes two triangles.
    /// </summary>
    public void InitHeightfield(FFixAABBTreeMesh mesh, FixVector3[] vertices, int vertexCountX, int vertexCountZ, Fix64 tileSizeX, Fix64 tileSizeZ, int startX, int startZ, int endX, int endZ, int maxLeafTriangles, int maxTreeDepth, int depth)
    {
        int sizeX = endX - startX;
        int sizeZ = endZ - startZ;
        // For example, a 4 x 3 cell range gives 24 triangles.
        int triangleCount = sizeX * sizeZ * 2;

        if (triangleCount <= maxLeafTriangles || depth >= maxTreeDepth)
        {
            // Starts from an inverted box so the vertex loop below grows it to fit the cells.
            AABB = new FFixAABB(FixVector3.MaxValue, FixVector3.MinValue);

            Indices = new int[triangleCount * 3];
            int n = 0;

            for (int dz = startZ; dz < endZ; dz++)
            {
                for (int dx = startX; dx < endX; dx++)
                {
                    // Both triangles share the diagonal from (dx,dz) to (dx+1,dz+1). With
                    // vertexCountX 5 and cell (1,0), they are 1,6,7 and 1,7,2.
                    Indices[n++] = (dz) * vertexCountX + (dx);
                    Indices[n++] = (dz + 1) * vertexCountX + (dx);
                    Indices[n++] = (dz + 1) * vertexCountX + (dx + 1);

                    Indices[n++] = (dz) * vertexCountX + (dx);
                    Indices[n++] = (dz + 1) * vertexCountX + (dx + 1);
                    Indices[n++] = (dz) * vertexCountX + (dx + 1);
                }
            }

            // Uses <= because the last cell in each direction also touches the vertex row and
            // column at endX and endZ.
            for (int dz = startZ; dz <= endZ; dz++)
            {
                for (int dx = startX; dx <= endX; dx++)
                {
                    AABB.Include(vertices[dz * vertexCountX + dx]);
                }
            }

            mesh.NodeProgress(Indices.Length);
        }
        else
        {
            // Subdivide along the larger axis
            if (sizeX > sizeZ)
            {
                // Rounds up, giving the extra cell to Left. For example, startX 0 and sizeX 5 give
                // centerX 3, so Left gets 3 columns and Right gets 2. A tie between sizeX and
                // sizeZ splits on Z.
                int centerX = startX + (sizeX + 1) / 2;

                Left = new FFixAABBNode();
                Left.InitHeightfield(mesh, vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, startX, startZ, centerX, endZ, maxLeafTriangles, maxTreeDepth, depth + 1);

                Right = new FFixAABBNode();
                Right.InitHeightfield(mesh, vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, centerX, startZ, endX, endZ, maxLeafTriangles, maxTreeDepth, depth + 1);
            }
            else
            {
                int centerZ = startZ + (sizeZ + 1) / 2;

                Left = new FFixAABBNode();
                Left.InitHeightfield(mesh, vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, startX, startZ, endX, centerZ, maxLeafTriangles, maxTreeDepth, depth + 1);

                Right = new FFixAABBNode();
                Right.InitHeightfield(mesh, vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, startX, centerZ, endX, endZ, maxLeafTriangles, maxTreeDepth, depth + 1);
            }

            // The parent box is built from both child boxes after they are finished, because this
            // node has no vertex scan of its own.
            AABB = new FFixAABB(Left.AABB, Right.AABB);
        }
    }

    // Helpers
    protected static FFixAABB GetAABB(FixVector3[] vertices, int[] indices)
    {
        FixVector3 v = vertices[indices[0]];
        var aabb = new FFixAABB(v, v);

        for (int i = 1; i < indices.Length; i++)
        {
            v = vertices[indices[i]];
            aabb.Include(v);
        }

        return aabb;
    }

    /// <summary>
    /// Partitions the triangles in triList by centroid position on splitAxis. It returns the index
    /// lists and boxes for both halves; Left gets floor(n/2) triangles and Right gets the rest (for
    /// example, 7 triangles split 3 and 4).
    /// </summary>
    protected void GetSplitForAxis(FAxis splitAxis, int[] triList, FixVector3[] vertices, int[] indices, out int[] leftIndices, out int[] rightIndices, out FFixAABB leftAABB, out FFixAABB rightAABB)
    {
        int triangleCount = triList.Length;
        int triangleCountL = triangleCount / 2;

        // The the tris into left/right list based on their position on the current split axis
        triList.QuickSelect(triangleCountL, (xIndex, yIndex) => {
            // Triangle k occupies indices[3k..3k+2], and the centroids are recomputed on every
            // comparison.
            FixVector3 xCentroid = FMathUtil.TriangleCentroid(vertices[indices[xIndex * 3 + 0]], vertices[indices[xIndex * 3 + 1]], vertices[indices[xIndex * 3 + 2]]);
            FixVector3 yCentroid = FMathUtil.TriangleCentroid(vertices[indices[yIndex * 3 + 0]], vertices[indices[yIndex * 3 + 1]], vertices[indices[yIndex * 3 + 2]]);
            return xCentroid.CompareAxis(splitAxis, yCentroid);
        });

        int triangleCountLeft = triangleCountL;
        int indexCountLeft = 3 * triangleCountLeft;
        leftIndices = new int[indexCountLeft];

        int vOut = 0;

        for (int dv = 0; dv < triangleCountLeft; dv++)
        {
            int i = triList[dv];
            leftIndices[vOut + 0] = indices[i * 3 + 0];
            leftIndices[vOut + 1] = indices[i * 3 + 1];
            leftIndices[vOut + 2] = indices[i * 3 + 2];
            vOut += 3;
        }

        int triangleCountRight = triangleCount - triangleCountL;
        int indexCountRight = 3 * triangleCountRight;
        rightIndices = new int[indexCountRight];

        vOut = 0;

        for (int dv = 0; dv < triangleCountRight; dv++)
        {
            int i = triList[dv + triangleCountLeft];
            rightIndices[vOut + 0] = indices[i * 3 + 0];
            rightIndices[vOut + 1] = indices[i * 3 + 1];
            rightIndices[vOut + 2] = indices[i * 3 + 2];
            vOut += 3;
        }

        // The boxes are computed from the final lists so the caller can compare volumes and hand
        // them to the child constructors.
        leftAABB = GetAABB(vertices, leftIndices);
        rightAABB = GetAABB(vertices, rightIndices);
    }

    /// <summary>
    /// Depth of the deepest node below this one, counting this node as depth. A childless node
    /// returns depth unchanged.
    /// </summary>
    public int GetMaxDepth(int depth = 0)
    {
        int leftDepth = depth;
        int rightDepth = depth;

        if (Left != null)
        {
            leftDepth = Left.GetMaxDepth(depth + 1);
        }
        if (Right != null)
        {
            rightDepth = Right.GetMaxDepth(depth + 1);
        }
        return Math.Max(leftDepth, rightDepth);
    }

    /// <summary>
    /// t carries the closest hit distance found so far across the whole traversal. Returns true
    /// when this subtree lowered t.
    /// </summary>
    public bool RayIntersect(FixVector3[] vertices, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref Fix64 t)
    {
        Fix64 tRayAABB;
        // Prunes the subtree when the ray misses the box, or when the box is entered beyond the
        // current best hit.
        if (!AABB.RayIntersect(rayOrigin, rayDirectionNormalized, out tRayAABB) || tRayAABB > t)
        {
            return false;
        }

        bool intersect = false;

        // Check left/right
        if (Left != null && Left.RayIntersect(vertices, rayOrigin, rayDirectionNormalized, ref t))
        {
            intersect = true;
        }
        if (Right != null && Right.RayIntersect(vertices, rayOrigin, rayDirectionNormalized, ref t))
        {
            intersect = true;
        }

        if (Indices != null)
        {
            int triangleCount = Indices.Length / 3;
            if (triangleCount <= 0)
            {
                return false;
            }

            // Check triangles
            for (int k = 0; k < triangleCount; k++)
            {
                Fix64 tRayTri = Fix64.Zero;
                bool rti = FMathUtil.RayIntersectTriangle(rayOrigin, rayDirectionNormalized, vertices[Indices[k * 3]], vertices[Indices[k * 3 + 1]], vertices[Indices[k * 3 + 2]], ref tRayTri);
                // The strict comparison keeps the first triangle found when two hits are at equal
                // distance.
                if (rti && tRayTri < t)
                {
                    t = tRayTri;
                    intersect = true;
                }
            }
        }

        return intersect;
    }

    // Serialization
    public static FFixAABBNode CreateFromBinReader(FBinReader reader)
    {
        var ret = new FFixAABBNode();
        ret.BinRead(reader);
        return ret;
    }

    /// <summary>
    /// Per-node layout: box, index count and indices (0 when there are none), then a flag and the
    /// left subtree, then a flag and the right subtree. BinRead reads in the same order.
    /// </summary>
    public void BinWrite(FBinWriter writer)
    {
        AABB.BinWrite(writer);
        if (Indices != null)
        {
            int n = Indices.Length;
            writer.Write(n);
            for (int i = 0; i < n; i++)
            {
                writer.Write(Indices[i]);
            }
        }
        else
        {
            writer.Write(0);
        }
        if (Left != null)
        {
            writer.Write(true);
            Left.BinWrite(writer);
        }
        else
        {
            writer.Write(false);
        }
        if (Right != null)
        {
            writer.Write(true);
            Right.BinWrite(writer);
        }
        else
        {
            writer.Write(false);
        }
    }

    public void BinRead(FBinReader reader)
    {
        AABB = FFixAABB.CreateFromBinReader(reader);

        // A count of 0 leaves Indices null, so an empty array is read back as null.
        int n = reader.ReadInt();
        if (n > 0)
        {
            Indices = new int[n];
            for (int i = 0; i < n; i++)
            {
                Indices[i] = reader.ReadInt();
            }
        }

        bool hasLeft = reader.ReadBool();
        if (hasLeft)
        {
            Left = CreateFromBinReader(reader);
        }

        bool hasRight = reader.ReadBool();
        if (hasRight)
        {
            Right = CreateFromBinReader(reader);
        }
    }
}

/// <summary>
/// Owns the vertex array and root node, and tracks build progress while a callback is set.
/// </summary>
public class FFixAABBTreeMesh
{
    public FixVector3[] Vertices { get { return mVertices; } }
    public FFixAABBNode Root { get { return mRoot; } }
    public bool SimpleXZSplit { get { return mSimpleXZSplit; } }

    protected FixVector3[] mVertices;
    protected FFixAABBNode mRoot;
    /// <summary>
    /// Non-null only while Init or InitHeightfield is building.
    /// </summary>
    protected Action<float> mProgressCallback;
    /// <summary>
    /// Expected total of indices that leaves will report, the denominator for progress.
    /// </summary>
    protected int mIndexCount;
    protected int mIndicesAdded;
    protected bool mSimpleXZSplit;

    public FFixAABBTreeMesh() { }

    public FFixAABBTreeMesh(FixVector3[] vertices, int[] indices, int maxLeafTriangles, int maxTreeDepth, bool simpleXZSplit, Action<float> progressCallback = null)
    {
        Init(vertices, indices, maxLeafTriangles, maxTreeDepth, simpleXZSplit, progressCallback);
    }

    /// <summary>
    /// indices are flat triples into vertices. The array reference is stored, not copied, so later
    /// changes by the caller affect ray queries.
    /// </summary>
    public void Init(FixVector3[] vertices, int[] indices, int maxLeafTriangles, int maxTreeDepth, bool simpleXZSplit, Action<float> progressCallback = null)
    {
        mVertices = vertices;
        mProgressCallback = progressCallback;
        mIndexCount = indices.Length;
        mIndicesAdded = 0;
        mSimpleXZSplit = simpleXZSplit;

        mRoot = new FFixAABBNode(this, vertices, indices, maxLeafTriangles, maxTreeDepth, 0);

        // Cleared so NodeProgress does nothing outside a build.
        mProgressCallback = null;
    }

    public static FFixAABBTreeMesh Create(FixVector3[] vertices, int[] indices, int maxLeafTriangles, int maxTreeDepth, bool simpleXZSplit, Action<float> progressCallback = null)
    {
        var ret = new FFixAABBTreeMesh(vertices, indices, maxLeafTriangles, maxTreeDepth, simpleXZSplit, progressCallback);
        return ret;
    }

    public static FFixAABBTreeMesh CreateFromHeightfield(FixVector3[] vertices, int vertexCountX, int vertexCountZ, Fix64 tileSizeX, Fix64 tileSizeZ, int maxLeafTriangles, int maxTreeDepth, Action<float> progressCallback = null)
    {
        var ret = new FFixAABBTreeMesh();
        ret.InitHeightfield(vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, maxLeafTriangles, maxTreeDepth, progressCallback);
        return ret;
    }

    public void InitHeightfield(FixVector3[] vertices, int vertexCountX, int vertexCountZ, Fix64 tileSizeX, Fix64 tileSizeZ, int maxLeafTriangles, int maxTreeDepth, Action<float> progressCallback = null)
    {
        mVertices = vertices;
        mProgressCallback = progressCallback;
        // For example, 5 x 4 vertices give 4 x 3 cells, 24 triangles and 72 indices.
        mIndexCount = (vertexCountX - 1) * (vertexCountZ - 1) * 2 * 3;
        mIndicesAdded = 0;

        mRoot = new FFixAABBNode();
        // The ranges end at count - 1 because each side has one fewer cell than vertices.
        mRoot.InitHeightfield(this, vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, 0, 0, vertexCountX - 1, vertexCountZ - 1, maxLeafTriangles, maxTreeDepth, 0);

        mProgressCallback = null;
    }

    // SERIALIZATION
    public static FFixAABBTreeMesh CreateFromBinReader(FBinReader reader)
    {
        var ret = new FFixAABBTreeMesh();
        ret.BinRead(reader);
        return ret;
    }

    /// <summary>
    /// Writes the vertex count, the vertices, then the node tree. It needs a built or deserialized
    /// tree.
    /// </summary>
    public void BinWrite(FBinWriter writer)
    {
        int n = mVertices.Length;
        writer.Write(n);
        for (int i = 0; i < n; i++)
        {
            writer.Write(mVertices[i]);
        }

        mRoot.BinWrite(writer);
    }

    public void BinRead(FBinReader reader)
    {
        int n = reader.ReadInt();
        mVertices = new FixVector3[n];
        for (int i = 0; i < n; i++)
        {
            mVertices[i] = reader.ReadFixVector3();
        }

        mRoot = FFixAABBNode.CreateFromBinReader(reader);
    }

    // RayIntersect
    public bool RayIntersect(FixVector3 pos, FixQuaternion rotation, FixVector3 scale, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        return RayIntersect(FixMatrix4x4.TRS(pos, rotation, scale), rayOrigin, rayDirectionNormalized, ref intersectionPoint);
    }

    public bool RayIntersect(FFixTransform transform, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        return RayIntersect(transform.Matrix, rayOrigin, rayDirectionNormalized, ref intersectionPoint);
    }

    /// <summary>
    /// The ray is moved into mesh space with the inverse matrix, tested there, and the hit point is
    /// mapped back, so intersectionPoint is returned in world space.
    /// </summary>
    public bool RayIntersect(FixMatrix4x4 localToWorld, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        // Get inverse matrix
        FixMatrix4x4 worldToLocal = localToWorld.inverse;

        // Transform ray into local space
        rayOrigin = worldToLocal.MultiplyPoint(rayOrigin);
        rayDirectionNormalized = worldToLocal.MultiplyVector(rayDirectionNormalized);

        // Do the ray intersection
        bool hit = RayIntersect(rayOrigin, rayDirectionNormalized, ref intersectionPoint);
        if (!hit)
        {
            return false;
        }

        // Transform back into world space
        intersectionPoint = localToWorld.MultiplyPoint(intersectionPoint);
        return true;
    }

    public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        Fix64 t = Fix64.Zero;
        bool hit = RayIntersect(rayOrigin, rayDirectionNormalized, ref t);
        if (!hit)
        {
            return false;
        }

        // The hit point is the origin moved t units along the given direction.
        intersectionPoint = rayOrigin + t * rayDirectionNormalized;
        return true;
    }

    public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref Fix64 t)
    {
        if (Root == null)
        {
            return false;
        }
        // The incoming t is overwritten with MaxValue so any hit counts as closer.
        t = Fix64.MaxValue;
        return Root.RayIntersect(mVertices, rayOrigin, rayDirectionNormalized, ref t);
    }

    /// <summary>
    /// Adds a leaf's index count and reports the fraction done. For example, 36 of 72 indices
    /// reports 0.5. It does nothing without a callback, and mIndicesAdded then stays unchanged.
    /// </summary>
    public void NodeProgress(int indexCount)
    {
        if (mProgressCallback != null)
        {
            mIndicesAdded += indexCount;
            mProgressCallback((float)mIndicesAdded / (float)mIndexCount);
        }
    }
}
