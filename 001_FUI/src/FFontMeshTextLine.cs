using System.Collections.Generic;
using UnityEngine;

public class FFontMeshTextLine:MonoBehaviour {
	
	protected Mesh mMesh;
    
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
        mMesh.Clear();
        
        for(int i=0; i<line.LetterQuadGroups.Count; i+=1) {
            FLetterQuadGroup group=line.LetterQuadGroups[i];
            
            var quads=group.Quads;
            int quadCount=quads.Count;
            if(quadCount<=0) {
                continue;
                }
            
            Color groupColor=group.Color;
			FAtlas atlas=group.Atlas;
			Material material=new Material(Shader.Find("DordeLin/IXTENORUnlitAlphaVertexColor"));
			material.mainTexture=atlas.Texture;
			mMeshRenderer.material=material;
			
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
                triangles.Add(q*4);
                triangles.Add(q*4+1);
                triangles.Add(q*4+2);
                triangles.Add(q*4);
                triangles.Add(q*4+2);
                triangles.Add(q*4+3);
                }
            
            mMesh.vertices=vertices;
            mMesh.colors=colors;
            mMesh.uv=uvs;
            mMesh.SetTriangles(triangles.ToArray(), 0);
            }
        }
	}
