/*
 * Renders a string as centered 3D text meshes: setting Text, BaseColor, BaseFontStyle or
 * BasePointSize to a new value rebuilds the single text span and then the mesh. UpdateSpans
 * resolves the font lazily from the Futile atlas manager. UpdateMesh lays the span out into quad
 * lines, scales them to TargetHeight and creates one FFontMeshTextLine child per line. The font is
 * resolved only through a property change, so UpdateMesh produces nothing until one has happened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FFontMesh:MonoBehaviour {
	
	protected FFont mFont;
    public float TargetHeight=1;
    
    protected List<FFontMeshTextLine> mLines=new List<FFontMeshTextLine>();
    protected string mText=String.Empty;
    [SerializeField]
    [HideInInspector]
    protected Color mBaseColor=Color.white;
    [SerializeField]
    [HideInInspector]
    protected string mBaseFontStyle="DefaultStyle";
    [SerializeField]
    [HideInInspector]
    protected int mBasePointSize=48;
    
    public string Text{
        get{
	            return mText;
	        }
        set{
	            if(mText!=value) {
	                mText=value;
			        UpdateSpans();
					UpdateMesh();
			    }
		    }
	    }
    
    public Color BaseColor{
        get{
	            return mBaseColor;
	        }
        set{
	            if(mBaseColor!=value) {
	                mBaseColor=value;
			        UpdateSpans();
					UpdateMesh();
			    }
		    }
	    }
    
    public string BaseFontStyle{
        get{
	            return mBaseFontStyle;
	        }
        set{
	            if(mBaseFontStyle!=value) {
	                mBaseFontStyle=value;
			        // Clearing the cached font makes UpdateSpans look it up again with the new
			        // style and size.
			        mFont=null;
			        UpdateSpans();
					UpdateMesh();
			    }
		    }
	    }
    
    public int BasePointSize{
        get{
	            return mBasePointSize;
	        }
        set{
	            if(mBasePointSize!=value) {
	                mBasePointSize=value;
	                mFont=null;
			        UpdateSpans();
					UpdateMesh();
			    }
		    }
	    }
    
    protected List<FTextSpan> mSpans=new List<FTextSpan>();
    public void Awake() {
        UpdateMesh();
    }
    
    public void UpdateMesh() {
		    // Old line objects are destroyed on every rebuild, before the early returns below, so
		    // a missing font or Futile instance leaves no text.
		    foreach(var line in mLines) {
			        Destroy(line.gameObject);
			    }
		    mLines.Clear();
		
		    if(Futile.Instance==null) {
			        return;
			    }
		
		    if(mFont==null) {
				return;
			    }

			FTextParams textParams=new FTextParams();
			bool hasColorGradient;
			List<FLetterQuadLine> quadLines=FTextBuilder.GetQuadInfoForText(mSpans, textParams, false, 1, false, mFont, out hasColorGradient, false, BasePointSize, FontStyle.Normal);
			if(quadLines==null||quadLines.Count<=0) {
				return;
			}
		
		    int lineCount=quadLines.Count;
		    float minY=float.MaxValue;
		    float maxY=float.MinValue;
		    float minX=float.MaxValue;
		    float maxX=float.MinValue;
		    // Union of all line bounds, used to center the whole block on the object's origin.
		    for(int i=0; i<lineCount; i+=1) {
			        var quadLine=quadLines[i];
			        minY=Math.Min(quadLine.Bounds.yMin, minY);
			        maxY=Math.Max(quadLine.Bounds.yMax, maxY);
			        minX=Math.Min(quadLine.Bounds.xMin, minX);
			        maxX=Math.Max(quadLine.Bounds.xMax, maxX);
			    }
			
			FMatrix matrix=new FMatrix();
			
			// Scaling by line height makes one line TargetHeight tall: a 50-unit line height with
			// TargetHeight 1 gives 0.02, and bounds spanning x 0..200 then give an x translation
			// of -2.
			float scale=TargetHeight/mFont.LineHeight;
			matrix.SetScale(scale, scale);
			matrix.Translate(-scale*0.5f*(minX+maxX), -scale*0.5f*(minY+maxY));
			
			for(int i=0; i<lineCount; i+=1) {
				var quadLine=quadLines[i];

				// Each line is shifted right by half the gap between the block width and its own
				// width, rounded to whole units, so lines center horizontally; a 200-wide block
				// and a 120-wide line give 40.
				quadLine.CalculateVectors(Mathf.Round((maxX-minX)*0.5f-(quadLine.Bounds.width*0.5f)), lineCount==1?0:-quadLine.Bounds.height/2, 1);

				var lineGO=new GameObject("FFontMeshTextLine_"+i);
			        lineGO.transform.parent=transform;
			        Vector3 position=Vector3.zero;
			lineGO.transform.localPosition=position;
			        lineGO.layer=gameObject.layer;
			        var fontMeshTextLine=lineGO.GetOrCreateComponent<FFontMeshTextLine>();
			        fontMeshTextLine.UpdateMesh(quadLine, matrix);
			        mLines.Add(fontMeshTextLine);
			    }
		}
    
    protected void UpdateSpans() {
	        if(Futile.Instance==null) {
	            return;
			    }
			if(mFont==null) {
			    mFont=Futile.AtlasManager.GetFontWithStyleAndSize(BaseFontStyle, mBasePointSize);
			    }
			if(mFont==null) {
				return;
				}
	        
	        mSpans.Clear();
	        FTextSpanString span=new FTextSpanString();
	        span.Text=mText;
	        span.Font=mFont;
	        span.Color=BaseColor;
	        mSpans.Add(span);
	    }
	}
