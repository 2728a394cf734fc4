// Stand-in for UnityEngine.Mesh and MeshFilter: mesh data kept in memory (vertices, uvs, colours, sub-mesh triangles, bounds); nothing is uploaded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private Vector3[] mNormals = new Vector3[0];
        private Vector4[] mTangents = new Vector4[0];
        private Color[] mColors = new Color[0];
        // Replaced, never changed in place, so a copy made by Instantiate shares nothing that changes.
        private Vector4[][] mUVs = new Vector4[4][];
        private int[][] mSubMeshes = { new int[0] };
        private Bounds mBounds;

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])mVertices.Clone(); }
            set { mVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])mNormals.Clone(); }
            set { mNormals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])mTangents.Clone(); }
            set { mTangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])mColors.Clone(); }
            set { mColors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public Vector2[] uv
        {
            get { return GetUVArray(0); }
            set { SetUVArray(0, value); }
        }

        public Vector2[] uv2
        {
            get { return GetUVArray(1); }
            set { SetUVArray(1, value); }
        }

        private Vector2[] GetUVArray(int channel)
        {
            Vector4[] src = mUVs[channel] ?? new Vector4[0];
            Vector2[] result = new Vector2[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                result[i] = new Vector2(src[i].x, src[i].y);
            }
            return result;
        }

        private void SetUVArray(int channel, Vector2[] value)
        {
            Vector4[] dest = null;
            if (value != null)
            {
                dest = new Vector4[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    dest[i] = new Vector4(value[i].x, value[i].y, 0f, 0f);
                }
            }
            SetUVChannel(channel, dest);
        }

        private void SetUVChannel(int channel, Vector4[] value)
        {
            Vector4[][] uvs = (Vector4[][])mUVs.Clone();
            uvs[channel] = value;
            mUVs = uvs;
        }

        public int subMeshCount
        {
            get { return mSubMeshes.Length; }
            set
            {
                int[][] subs = new int[Math.Max(value, 0)][];
                for (int i = 0; i < subs.Length; i++)
                {
                    subs[i] = i < mSubMeshes.Length ? mSubMeshes[i] : new int[0];
                }
                mSubMeshes = subs;
            }
        }

        /// <summary>All sub-meshes' triangles; setting it makes one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in mSubMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                // Indices are not checked against the vertex count here; Unity logs an error and
                // rejects triangles that reference vertices out of range.
                mSubMeshes = new int[][] { value != null ? (int[])value.Clone() : new int[0] };
                RecalculateBounds();
            }
        }

        public Bounds bounds
        {
            get { return mBounds; }
            set { mBounds = value; }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored: all data is dropped either way, while Unity keeps the
        /// vertex attribute layout when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            mVertices = new Vector3[0];
            mNormals = new Vector3[0];
            mTangents = new Vector4[0];
            mColors = new Color[0];
            mUVs = new Vector4[4][];
            mSubMeshes = new int[][] { new int[0] };
            mBounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>A hint for frequent updates: nothing to do here.</summary>
        public void MarkDynamic()
        {
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            mVertices = inVertices.ToArray();
        }

        public void SetTangents(List<Vector4> inTangents)
        {
            mTangents = inTangents.ToArray();
        }

        public void SetColors(List<Color> inColors)
        {
            mColors = inColors.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            SetUVArray(channel, uvs.ToArray());
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            SetUVChannel(channel, uvs.ToArray());
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetTriangles(triangles, submesh, true);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= mSubMeshes.Length)
            {
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            }
            int[][] subs = (int[][])mSubMeshes.Clone();
            // As with the triangles setter, nothing checks that the indices stay within the
            // vertices, a check Unity makes.
            subs[submesh] = (int[])triangles.Clone();
            mSubMeshes = subs;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles.ToArray(), submesh, true);
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= mSubMeshes.Length)
            {
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            }
            return (int[])mSubMeshes[submesh].Clone();
        }

        public void RecalculateBounds()
        {
            if (mVertices.Length == 0)
            {
                mBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = mVertices[0];
            Vector3 max = mVertices[0];
            foreach (Vector3 v in mVertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            mBounds = new Bounds((min + max) * 0.5f, max - min);
        }

    }

    public class MeshFilter : Component
    {
        private Mesh mSharedMesh;
        private bool mOwnsMesh;

        public Mesh sharedMesh
        {
            get { return mSharedMesh; }
            set
            {
                mSharedMesh = value;
                mOwnsMesh = false;
            }
        }

        /// <summary>This filter's own copy of the mesh (made on first use, as the engine does).</summary>
        public Mesh mesh
        {
            get
            {
                if (mSharedMesh == null)
                {
                    mSharedMesh = new Mesh();
                    mOwnsMesh = true;
                }
                else if (!mOwnsMesh)
                {
                    mSharedMesh = (Mesh)Instantiate(mSharedMesh);
                    mOwnsMesh = true;
                }
                return mSharedMesh;
            }
            set
            {
                mSharedMesh = value;
                mOwnsMesh = true;
            }
        }
    }
}
