/*
 * Holds label geometry grouped by atlas and shader pair, keeping one entry of parallel vertex
 * lists per pair, created on first request.
 */
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;


/// <summary>
/// The lists are parallel: index i in each one belongs to the same vertex. VertexCount counts
/// Vertices only.
/// </summary>
public class FLabelGeomCacheEntry {
    public List<Vector3> Vertices = new List<Vector3>();
    public List<Color> Colors = new List<Color>();
    public List<Vector4> Colors2 = new List<Vector4>();
    public List<Vector2> UVs = new List<Vector2>();
    public List<Vector2> UV2 = new List<Vector2>();
    public List<Vector2> UV3 = new List<Vector2>();
    public List<Vector4> UV4 = new List<Vector4>();

    public int VertexCount => this.Vertices.Count;
}

public class FLabelGeomCache {

    public Dictionary<FTuple<FAtlas, FShader>, FLabelGeomCacheEntry> Entries = new Dictionary<FTuple<FAtlas, FShader>, FLabelGeomCacheEntry>();

    /// <summary>
    /// Starts true; Clear empties Entries without changing it.
    /// </summary>
    public bool IsDirty = true;

    public void Clear() {
        this.Entries.Clear();
    }

    public FLabelGeomCacheEntry GetOrCreateEntry(FAtlas atlas, FShader shader) {
        FTuple<FAtlas, FShader> key = new FTuple<FAtlas, FShader>(atlas, shader);
        // A key not yet stored yields null, and a new empty entry is stored, so repeated calls
        // with the same pair return the same entry.
        FLabelGeomCacheEntry entry = this.Entries.Get(key);
        if (entry == null) {
            entry = new FLabelGeomCacheEntry();
            this.Entries[key] = entry;
        }
        return entry;
    }
}
