/*
 * Builds a flat ribbon mesh from an ordered list of points and rebuilds it in Update whenever
 * mMeshDirty is set. With EmitDistance above epsilon it acts as a trail: new points are emitted as
 * the transform moves, old ones expire by Lifetime or are trimmed by MaxLength. Otherwise points
 * are placed directly through SetSegmentCount and SetSegment, or SetPath. Each point becomes two
 * vertices offset along the cross product of the line direction and UpVector, so the width lies
 * perpendicular to UpVector instead of facing the camera. Start must run first to create mMesh,
 * because UpdateMesh and Update do nothing while it is null.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLineRendererNoBillboard : MonoBehaviour {

    #region Fields

    public enum SimulationSpaceTypes {
        World,
        Local
    }

    /// <summary>
    /// Assigned as the renderer's sharedMaterial only in Start, so later changes to this field do
    /// not reach the renderer.
    /// </summary>
    public Material Material; // Duplicating this member, because we can't access the internal render material of MeshRenderer
    /// <summary>
    /// Evaluated at each point's age as a fraction of Lifetime, then multiplied by ColorOverLength
    /// evaluated at the point's position along the line from 0 to 1.
    /// </summary>
    public Gradient ColorOverTime;
    public Gradient ColorOverLength;
    /// <summary>
    /// Scales Width at the same age fraction; the default curve runs from 1 to 1, which keeps the
    /// width constant.
    /// </summary>
    public AnimationCurve WidthScaleOverTime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Shifts V coordinates by speed times elapsed time; any positive value also forces a mesh
    /// rebuild every frame.
    /// </summary>
    public float TextureScrollSpeed;
    public bool TextureScrollReverse;
    /// <summary>
    /// Local stores transform.localPosition and uses the points directly as mesh vertices; World
    /// stores transform.position and converts each vertex back with InverseTransformPoint.
    /// </summary>
    public SimulationSpaceTypes SimulationSpace;

    public float Width = 1.0f;
    public float Lifetime = -1.0f; // Lifetime of segments, values <= 0 disable expiry
    /// <summary>
    /// Spacing between emitted trail points; above epsilon it turns on trail mode, where
    /// SetSegmentCount and SetSegment are ignored.
    /// </summary>
    public float EmitDistance = -1.0f;
    public float MaxLength = -1.0f; // Max length of the line, values <= 0 disable the limit
    public float TextureScale = 1.0f; // How many times the texture repeats along the line
    public Vector3 UpVector = Vector3.up; // The line width is always drawn perpendicular to this vector

    /// <summary>
    /// In trail mode the last element is the moving spot that tracks the transform with StartTime
    /// -1, and the second-to-last is the newest emitted point.
    /// </summary>
    protected List<FLineRendererSegment> mSegments;
    protected Mesh mMesh;
    protected float mStartTime;
    /// <summary>
    /// Counts points removed from the front, so the UV offset moves one stride per removal and the
    /// texture stays attached to the surviving points.
    /// </summary>
    protected int mOldestSegmentOffset;
    protected bool mMeshDirty;

    #endregion

    #region Methods

    // Creates/destroys segments to make sure that the segment count matches
    public void SetSegmentCount(int count) {
        // Direct placement works only when both trail emission and expiry are off; otherwise the
        // call leaves the list untouched.
        if (this.EmitDistance > FMath.Epsilon || this.Lifetime > FMath.Epsilon) {
            return;
        }

        // An unchanged count returns early without marking the mesh dirty.
        if (this.mSegments != null && this.mSegments.Count == count) {
            return;
        }

        // Create initial
        if (this.mSegments == null) {
            this.mSegments = new List<FLineRendererSegment>(count);
            for (int i = 0; i < count; ++i) {
                this.mSegments.Add(new FLineRendererSegment());
            }
        }
        // Expand existing
        else if (count > this.mSegments.Count) {
            for (int i = 0, CountDiff = count - this.mSegments.Count; i < CountDiff; ++i) {
                this.mSegments.Add(new FLineRendererSegment());
            }
        }
        // Remove some
        else if (count < this.mSegments.Count) {
            int RemoveCount = this.mSegments.Count - count;
            // Shrinking keeps the first count points and drops the tail.
            this.mSegments.RemoveRange(count, RemoveCount);
        }

        this.mMeshDirty = true;
    }

    /// <summary>
    /// Lays five points evenly from start to end in fixed-point math, then overwrites y with an
    /// arch. With lerp i/4 giving 0, .25, .5, .75 and 1, the heights are 0.01, 0.3, 0.4, 0.3 and
    /// 0.01, so the arch sits at absolute heights whatever the endpoints' y.
    /// </summary>
    public void SetPath(FixVector3 startPosition, FixVector3 endPosition) {
        int segmentCount = 5;

        this.SetSegmentCount(segmentCount);

        Fix64 floorHeight = (Fix64)0.010f;
        FixVector3 pos = startPosition;
        Fix64 midHeight = (Fix64)0.400f;
        FixVector3 diff = endPosition - startPosition;
        for (int i = 0; i < segmentCount; i += 1) {
            Fix64 lerp = (Fix64)i / (Fix64)(segmentCount - 1);
            pos = startPosition + (diff * lerp);

            if (i == 1 || i == 3) {
                pos.y = midHeight * (Fix64)0.75f;
            } else if (i == 2) {
                pos.y = midHeight;
            } else {
                pos.y = floorHeight;
            }

            this.SetSegment(i, pos.ToVector3());
        }

        // The texture repeats once per unit of the start-to-end distance, including any height
        // difference between the endpoints, and scrolls reversed at speed 1.
        this.TextureScale = (float)diff.magnitude;
        this.TextureScrollSpeed = 1.0f;
        this.TextureScrollReverse = true;
    }

    // Updates a given segment's position
    public void SetSegment(int index, Vector3 pos) {
        // Expects SetSegmentCount to have created the list; an index outside it is ignored.
        if (this.EmitDistance > FMath.Epsilon || this.Lifetime > FMath.Epsilon) {
            return;
        }

        if (index < 0 || index >= mSegments.Count) {
            return;
        }


        mSegments[index].Position = pos;
        mMeshDirty = true;
    }

    #endregion

    #region Item Events

    /// <summary>
    /// Reuses or adds a MeshFilter and MeshRenderer and turns shadows off. It then creates a Mesh
    /// owned by this component, which OnDestroy destroys, and records the time baseline that
    /// scrolling uses.
    /// </summary>
    void Start() {
        MeshFilter mesh_filter = this.gameObject.GetComponent<MeshFilter>();
        if (mesh_filter == null) {
            mesh_filter = this.gameObject.AddComponent<MeshFilter>();
            if (mesh_filter == null) {
                return;
            }
        }

        MeshRenderer mesh_renderer = this.gameObject.GetComponent<MeshRenderer>();
        if (mesh_renderer == null) {
            mesh_renderer = this.gameObject.AddComponent<MeshRenderer>();
            if (mesh_renderer == null) {
                return;
            }
        }

        mesh_renderer.sharedMaterial = Material;
        mesh_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mesh_renderer.receiveShadows = false;

        mMesh = new Mesh();
        mesh_filter.sharedMesh = mMesh;

        mStartTime = GetCurrentTime();

        // If we have an emit distance, we want an initial pair of segments
        if (this.EmitDistance > FMath.Epsilon) {
            // Trail mode needs at least two points before UpdateSegments can measure movement.
            this.EmitInitialSegments();
        }
    }

    /// <summary>
    /// Seeds the trail with two points at the current transform position. The first is the anchor,
    /// stamped with the current time. The second is the moving spot with StartTime -1, which
    /// UpdateMesh treats as age 0 and the expiry loop never visits. Resetting mOldestSegmentOffset
    /// restarts the UVs from zero.
    /// </summary>
    protected void EmitInitialSegments() {
        if (this.mSegments == null) {
            this.mSegments = new List<FLineRendererSegment>();
        }
        this.mSegments.Clear();

        FLineRendererSegment SegParticleSpot = new FLineRendererSegment();
        if (this.SimulationSpace == SimulationSpaceTypes.Local) {
            SegParticleSpot.Position = this.gameObject.transform.localPosition;
        }
        else {
            SegParticleSpot.Position = this.gameObject.transform.position;
        }
        SegParticleSpot.StartTime = this.GetCurrentTime();
        this.mSegments.Add(SegParticleSpot);

        FLineRendererSegment SegInFrontOfUs = new FLineRendererSegment();
        if (this.SimulationSpace == SimulationSpaceTypes.Local) {
            SegInFrontOfUs.Position = this.gameObject.transform.localPosition;
        }
        else {
            SegInFrontOfUs.Position = this.gameObject.transform.position;
        }
        SegInFrontOfUs.StartTime = -1.0f;
        this.mSegments.Add(SegInFrontOfUs);

        this.mOldestSegmentOffset = 0;
        this.mMeshDirty = true;
    }

    void Update() {
        if (this.mMesh == null) {
            return;
        }

        if (this.EmitDistance > FMath.Epsilon) {
            // The moving spot follows the transform, so the trail is rebuilt every frame even when
            // no point is emitted.
            this.UpdateSegments();
            this.mMeshDirty = true;
        }

        // Always mark the mesh dirty if we have an animated UV or color
        if (this.Lifetime > FMath.Epsilon || this.TextureScrollSpeed > FMath.Epsilon) {
            this.mMeshDirty = true;
        }

        this.UpdateMesh();
    }

    public void UpdateMesh() {
        if (this.mMesh == null) {
            return;
        }

        if (this.mMeshDirty == false) {
            return;
        }

        // Clear the mesh
        if (this.mSegments == null || this.mSegments.Count < 2) {
            this.mMesh.Clear();
            this.mMeshDirty = false;
            return;
        }

        // Each point gives two vertices and each span between points two triangles, or six
        // indices; five points give 10 vertices and 24 indices.
        int LineCount = this.mSegments.Count;
        int VertexCount = LineCount * 2;
        int IndexCount = (LineCount - 1) * 6;

        Vector3[] Vertices = new Vector3[VertexCount];
        Color[] Colors = new Color[VertexCount];
        Vector2[] UVs = new Vector2[VertexCount];
        Vector2[] UVs2 = new Vector2[VertexCount];
        int[] Indices = new int[IndexCount];

        float t = GetCurrentTime() - this.mStartTime;
        float TextureScrollOffset = this.TextureScrollSpeed * t;
        if (this.TextureScrollReverse) {
            TextureScrollOffset *= -1.0f;
        }
        // UVStride is a sort of weird way to handle segment emission/expiration, as expired segments are really removed et al
        float UVStride = 0.0f;
        // With MaxLength set, the stride divides TextureScale by the largest possible point count,
        // so texture density stays fixed while the trail grows. For example, MaxLength 10 and
        // EmitDistance 2 give ceil(5)+2 = 7. Otherwise the texture is stretched over the actual
        // LineCount-1 spans.
        if (this.MaxLength > FMath.Epsilon) {
            int MaxSegments = Mathf.CeilToInt(this.MaxLength / this.EmitDistance) + 2;
            UVStride = this.TextureScale / MaxSegments;
        }
        else {
            UVStride = this.TextureScale / (LineCount - 1);
        }
        float TextureOffset = TextureScrollOffset + ((float)this.mOldestSegmentOffset * UVStride);

        int VertexIndex = 0;
        for (int i = 0; i < LineCount; ++i) {
            // Calculate normal we'll use for our extruded verts
            Vector3 NormalNext = Vector3.zero;
            // End points use the direction of their single adjacent span, while inner points
            // average the forward and backward span directions to form a miter. A direction
            // parallel to UpVector gives a zero cross product, so both vertices of that point
            // coincide.
            Vector3 Normal;
            if (i == 0) {
                NormalNext = this.mSegments[i + 1].Position - this.mSegments[i].Position;
                NormalNext.Normalize();
                Normal = Vector3.Cross(NormalNext, this.UpVector).normalized;
            }
            else if (i == LineCount - 1) {
                NormalNext = this.mSegments[i].Position - this.mSegments[i - 1].Position;
                NormalNext.Normalize();
                Normal = Vector3.Cross(NormalNext, this.UpVector).normalized;
            }
            else {
                Vector3 NormalPrev = this.mSegments[i + 1].Position - this.mSegments[i].Position;
                NormalPrev.Normalize();
                Vector3 NormalNextTemp = this.mSegments[i].Position - this.mSegments[i - 1].Position;
                NormalNextTemp.Normalize();
                NormalNext = NormalPrev + NormalNextTemp;
                NormalNext.Normalize();
                Normal = Vector3.Cross(NormalNext, this.UpVector).normalized;

                // Make sure the dot doesn't get so small it messes up the miter, thresh of 0.1 was arbitrarily chosen
                float DotProdInv = Vector3.Dot(NormalPrev, NormalNext);
                if (DotProdInv < 0.1f) {
                    DotProdInv = 0.1f;
                }
                // Dividing by the dot of the forward span and the averaged direction lengthens the
                // offset at bends, so the ribbon keeps its width. A 90 degree turn gives a dot of
                // about 0.707, or a 1.41 times offset, and the 0.1 floor caps the stretch at 10
                // times.
                Normal *= (1.0f / DotProdInv);
            }

            // Age fraction from 0 to 1; it stays 0 when Lifetime is off or the point has a
            // negative StartTime, as the moving spot does.
            float SegmentTime = 0.0f;
            if (this.Lifetime > FMath.Epsilon && this.mSegments[i].StartTime >= 0.0f) {
                SegmentTime = Mathf.Clamp(((this.GetCurrentTime() - this.mSegments[i].StartTime) / this.Lifetime), 0.0f, 1.0f);
            }
            // The first point, which is the oldest in a trail, gets 0 and the last gets 1.
            float UVSegmentNormalized = i / (float)(LineCount - 1);
            float TextureOffsetSegment = TextureOffset + i * UVStride;
            float WidthScale = this.WidthScaleOverTime.Evaluate(SegmentTime);
            float RenderedLineWidth = this.Width * WidthScale;

            Color ColorTemporalTemp = Color.white;
            if (this.ColorOverTime != null) {
                ColorTemporalTemp = this.ColorOverTime.Evaluate(SegmentTime);
            }
            Color ColorSpatialTemp = Color.white;
            if (this.ColorOverLength != null) {
                ColorSpatialTemp = this.ColorOverLength.Evaluate(UVSegmentNormalized);
            }
            Color CurrentColor = ColorTemporalTemp * ColorSpatialTemp;

            // The point plus half the width gets U 0 and the point minus half the width gets U 1;
            // uv2 carries the signed half width and the full width.
            Vector3 normHalfWidth = Normal * (RenderedLineWidth * 0.5f);
            if (this.SimulationSpace == SimulationSpaceTypes.Local) {
                Vertices[VertexIndex] = this.mSegments[i].Position + normHalfWidth;
            }
            else {
                Vertices[VertexIndex] = this.gameObject.transform.InverseTransformPoint(this.mSegments[i].Position + normHalfWidth);
            }
            Colors[VertexIndex] = CurrentColor;
            UVs[VertexIndex].Set(0.0f, TextureOffsetSegment);
            UVs2[VertexIndex].Set(-0.5f * RenderedLineWidth, RenderedLineWidth);
            VertexIndex += 1;

            if (this.SimulationSpace == SimulationSpaceTypes.Local) {
                Vertices[VertexIndex] = this.mSegments[i].Position - normHalfWidth;
            }
            else {
                Vertices[VertexIndex] = this.gameObject.transform.InverseTransformPoint(this.mSegments[i].Position - normHalfWidth);
            }
            Colors[VertexIndex] = CurrentColor;
            UVs[VertexIndex].Set(1.0f, TextureOffsetSegment);
            UVs2[VertexIndex].Set(0.5f * RenderedLineWidth, RenderedLineWidth);
            VertexIndex += 1;
        }

        // For span i, the vertices 2i and 2i+1 join 2i+2 and 2i+3 in triangles (2i, 2i+2, 2i+3)
        // and (2i, 2i+3, 2i+1); for i = 0 these are 0,2,3 and 0,3,1.
        int IndexMergePair = 0;
        for (int i = 0; i < LineCount - 1; ++i) {
            int IndexCurrent = i * 2;
            Indices[IndexMergePair++] = IndexCurrent;
            Indices[IndexMergePair++] = IndexCurrent + 2;
            Indices[IndexMergePair++] = IndexCurrent + 3;

            Indices[IndexMergePair++] = IndexCurrent;
            Indices[IndexMergePair++] = IndexCurrent + 3;
            Indices[IndexMergePair++] = IndexCurrent + 1;
        }

        // Clearing first drops the old triangles, so assigning vertex arrays of a different length
        // does not clash with stale indices.
        this.mMesh.Clear();
        this.mMesh.vertices = Vertices;
        this.mMesh.colors = Colors;
        this.mMesh.uv = UVs;
        this.mMesh.uv2 = UVs2;
        this.mMesh.SetTriangles(Indices, 0);
        this.mMeshDirty = false;
    }

    protected void UpdateSegments() {
        // Emit initial segments
        if (this.mSegments == null) {
            this.EmitInitialSegments();
            if (this.mSegments == null) {
                return;
            }
        }

        // Update initial position
        if (this.mSegments.Count < 2) {
            return;
        }

        // Expire segments
        if (this.Lifetime > FMath.Epsilon) {
            // -3 because I need to skip the particle spot and the hypothetical spot
            for (int i = this.mSegments.Count - 3; i >= 0; --i) {
                // The loop walks backward so RemoveAt does not shift indices still to be checked.
                // It starts at Count-3, skipping the newest emitted point and the moving spot, so
                // those two always survive expiry.
                float SegmentAge = this.GetCurrentTime() - this.mSegments[i].StartTime;
                if (SegmentAge > this.Lifetime) {
                    this.mSegments.RemoveAt(i);
                    this.mOldestSegmentOffset += 1;
                    this.mMeshDirty = true;
                }
            }
        }

        // Place the hypothetical spot
        Vector3 TransformPosition = Vector3.zero;
        if (this.SimulationSpace == SimulationSpaceTypes.Local) {
            TransformPosition = this.gameObject.transform.localPosition;
        }
        else {
            TransformPosition = this.gameObject.transform.position;
        }
        // The moving spot is moved onto the transform each frame, and new points are measured from
        // the newest emitted point before it.
        this.mSegments[this.mSegments.Count - 1].Position = TransformPosition;
        Vector3 LastSegmentPos = this.mSegments[this.mSegments.Count - 2].Position;

        // Emit segments
        Vector3 TransformDifference = TransformPosition - LastSegmentPos;

        float TransformDifferenceMagnitude = TransformDifference.magnitude;
        TransformDifference.Normalize();

        // A move of 5.5 with EmitDistance 2 emits two points, at 2 and 4 along the direction. The
        // remaining 1.5 carries over because the next frame measures again from the last emitted
        // point.
        int NumSegmentToEmit = Mathf.FloorToInt(TransformDifferenceMagnitude / this.EmitDistance);
        if (NumSegmentToEmit <= 0) {
            return;
        }

        float LastStartTime = this.mSegments[this.mSegments.Count - 2].StartTime;
        float StartTimeDelta = this.GetCurrentTime() - LastStartTime;
        for (int i = 1; i <= NumSegmentToEmit; ++i) {
            FLineRendererSegment SegToEmit = new FLineRendererSegment();
            SegToEmit.Position = LastSegmentPos + TransformDifference * (i * this.EmitDistance);
            // Start times are spread evenly between the previous point's time and now; with two
            // new points they land halfway and at now.
            SegToEmit.StartTime = LastStartTime + StartTimeDelta * i / NumSegmentToEmit;

            // Inserting before the last element keeps the moving spot at the end.
            this.mSegments.Insert(this.mSegments.Count - 1, SegToEmit);
            this.mMeshDirty = true;
        }

        // Chop off the oldest segments to satisfy our MaxLength parameter
        if (this.MaxLength > FMath.Epsilon) {
            // Keeps at most ceil(MaxLength/EmitDistance)+2 points, moving spot included, by
            // removing from the front. For example, 9 points with a limit of 7 removes indices 1
            // and 0. A zero or negative excess skips the loop, and trimming runs only on frames
            // that emit, because the method returns earlier otherwise.
            int MaxSegments = Mathf.CeilToInt(this.MaxLength / this.EmitDistance) + 2;
            int SegmentsToDelete = this.mSegments.Count - MaxSegments;

            for (int i = SegmentsToDelete - 1; i >= 0; --i) {
                this.mSegments.RemoveAt(i);
                this.mOldestSegmentOffset += 1;
                this.mMeshDirty = true;
            }
        }
    }

    public void OnDestroy() {
        if (this.mMesh != null) {
            // The mesh was created in code rather than loaded as an asset, so this component frees
            // it.
            Destroy(this.mMesh);
            this.mMesh = null;
        }
    }

    public bool IsDone() {
        if (this.mSegments == null) {
            return true;
        }

        if (this.mSegments.Count < 2) {
            return true;
        }

        // Reads the newest emitted point; once it is older than Lifetime every earlier point is
        // too, so the whole trail has expired.
        float DeathAge = this.GetCurrentTime() - this.mSegments[this.mSegments.Count - 2].StartTime;
        if (this.Lifetime > FMath.Epsilon && DeathAge > this.Lifetime) {
            return true;
        }

        return false;
    }

    // Official no-op, this doesn't sync to any time source.
    protected float GetCurrentTime() {
        // Every time-based value here, meaning scroll offset, point ages and emitted start times,
        // reads from this method.
        return 0.0f;
    }

    /// <summary>
    /// Creates either gradient if it is missing, then gives both a two-key gradient with the same
    /// color and alpha at each end, so each evaluates to that one color.
    /// </summary>
    public void SetSimpleColor(Color color) {
        GradientColorKey[] GKeys = new GradientColorKey[2] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) };
        GradientAlphaKey[] AKeys = new GradientAlphaKey[2] { new GradientAlphaKey(color.a, 0.0f), new GradientAlphaKey(color.a, 1.0f) };

        if (this.ColorOverTime == null) {
            this.ColorOverTime = new Gradient();
        }
        if (this.ColorOverLength == null) {
            this.ColorOverLength = new Gradient();
        }

        this.ColorOverTime.SetKeys(GKeys, AKeys);
        this.ColorOverLength.SetKeys(GKeys, AKeys);
    }

    #endregion
}
