/*
 * Turns one laid-out text line into a Unity mesh with one submesh per non-empty letter-quad group,
 * each drawn with its own material whose texture is that group's atlas. The mesh and materials are
 * created here, reused across calls and destroyed in OnDestroy. Materials are matched to submeshes
 * by index and the list only grows, so only the first N are assigned to the renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class FFontMeshTextLine:MonoBehaviour {
	
	protected Mesh mMesh;
	protected List<Material> mMaterials;
    
    protected MeshFilter mMeshFilter;
    protected MeshRenderer mMeshRenderer;
    
    public void UpdateMesh(FLetterQuadLine line, FMatrix matrix) {
        mMeshFilter=gameObject.GetOrCreateComponent<MeshFilter>();
        mMeshRenderer=gameObject.GetOrCreateComponent<MeshRenderer>();
        
        if(mMesh==null) {
            mMesh=new Mesh();
            mMesh.MarkDynamic();
            }
        mMeshFilter.sharedMesh=mMesh;
        // Clearing before setting new vertices keeps old triangle indices from pointing past a
        // new, possibly shorter vertex array.
        mMesh.Clear();
        
        List<Vector3> allVertices=new List<Vector3>();
        List<Color> allColors=new List<Color>();
        List<Vector2> allUvs=new List<Vector2>();
        List<int[]> allTriangles=new List<int[]>();
        if(mMaterials==null) {
            mMaterials=new List<Material>();
            }
        
        for(int i=0; i<line.LetterQuadGroups.Count; i+=1) {
            FLetterQuadGroup group=line.LetterQuadGroups[i];
            
            var quads=group.Quads;
            int quadCount=quads.Count;
            if(quadCount<=0) {
                continue;
                }
            
            Color groupColor=group.Color;
			FAtlas atlas=group.Atlas;
			// Indexing by allTriangles.Count rather than i keeps materials aligned with submeshes
			// when empty groups are skipped.
			if(allTriangles.Count>=mMaterials.Count) {
				mMaterials.Add(new Material(Shader.Find("DordeLin/IXTENORUnlitAlphaVertexColor")));
				}
			Material material=mMaterials[allTriangles.Count];
			material.mainTexture=atlas.Texture;
			
            int vertexCount=quadCount*4;
            Vector3[] vertices=new Vector3[vertexCount];
            Vector2[] uvs=new Vector2[vertexCount];
            Color[] colors=new Color[vertexCount];
            int vert=0;
            int v1=vert+1;
            int v2=vert+2;
            int v3=vert+3;
            for(int q=0;q<quadCount;++q) {
                FLetterQuad quad=quads[q];
                
                // Corners go top-left, top-right, bottom-right, bottom-left, each mapped through
                // the matrix with z 0; the triangle list below relies on this order.
                matrix.ApplyVector3FromLocalVector2(ref vertices[vert], quad.topLeft, 0);
                matrix.ApplyVector3FromLocalVector2(ref vertices[v1], quad.topRight, 0);
                matrix.ApplyVector3FromLocalVector2(ref vertices[v2], quad.bottomRight, 0);
                matrix.ApplyVector3FromLocalVector2(ref vertices[v3], quad.bottomLeft, 0);
                
                uvs[vert]=quad.uvTopLeft;
                uvs[v1]=quad.uvTopRight;
                uvs[v2]=quad.uvBottomRight;
                uvs[v3]=quad.uvBottomLeft;
                
                colors[vert]=groupColor;
                colors[v1]=groupColor;
                colors[v2]=groupColor;
                colors[v3]=groupColor;
                
                vert+=4;
                v1+=4;
                v2+=4;
                v3+=4;
                }
            
            List<int> triangles=new List<int>();
            for(int q=0; q<quadCount; ++q) {
                // Two triangles per quad, (0,1,2) and (0,2,3), relative to the quad's first
                // vertex.
                triangles.Add(q*4);
                triangles.Add(q*4+1);
                triangles.Add(q*4+2);
                triangles.Add(q*4);
                triangles.Add(q*4+2);
                triangles.Add(q*4+3);
                }
            
            // Indices are built per group, so they are shifted by the vertices already gathered;
            // after a 3-quad group the next group starts at 12.
            int baseVertex=allVertices.Count;
            for(int t=0; t<triangles.Count; ++t) {
                triangles[t]+=baseVertex;
                }
            allVertices.AddRange(vertices);
            allColors.AddRange(colors);
            allUvs.AddRange(uvs);
            allTriangles.Add(triangles.ToArray());
            }
        
        mMesh.vertices=allVertices.ToArray();
        mMesh.colors=allColors.ToArray();
        mMesh.uv=allUvs.ToArray();
        // At least one submesh is kept even with no groups, in which case the renderer gets an
        // empty material array.
        mMesh.subMeshCount=Mathf.Max(1, allTriangles.Count);
        for(int s=0; s<allTriangles.Count; ++s) {
            mMesh.SetTriangles(allTriangles[s], s);
            }
        mMeshRenderer.sharedMaterials=mMaterials.GetRange(0, allTriangles.Count).ToArray();
        }
    
    /// <summary>
    /// The mesh and materials were created at runtime and are not freed with the object, so they
    /// are destroyed explicitly.
    /// </summary>
    private void OnDestroy() {
        if(mMesh!=null) {
            Destroy(mMesh);
            }
        if(mMaterials!=null) {
            for(int m=0; m<mMaterials.Count; ++m) {
                Destroy(mMaterials[m]);
                }
            }
        }
	}
