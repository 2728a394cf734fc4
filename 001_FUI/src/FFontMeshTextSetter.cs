/*
 * Polls the public Text field each frame and, when it differs from the last value sent, passes it
 * to the FFontMesh that Start found on the same object.
 */
using UnityEngine;

public class FFontMeshTextSetter: MonoBehaviour {
    public string Text;
    
    protected FFontMesh mFontMesh=null;
    protected string mText=string.Empty;
    
    private void Start() {
        mFontMesh=GetComponent<FFontMesh>();
    }
    
    private void Update() {
        if(mFontMesh==null) {
            return;
        }
        
        if(Text!=mText) {
            mText=Text;
            mFontMesh.Text=mText;
            mFontMesh.UpdateMesh();
            }
        }
}
