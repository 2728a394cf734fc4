/*
 * A sprite that carries a second atlas element as a mask: SetMask looks the element up, copies its
 * corner UVs into a second UV set when it differs from the current mask, and always switches to
 * the mask shader.
 */
using UnityEngine;

public class FMaskedSprite : FSprite
{
	protected string mMaskName;

	public FMaskedSprite() : base()
	{
		
	}
	
	public FMaskedSprite(string elementName) : base(elementName)
	{
		
	}
	
	public FMaskedSprite(string name, string elementName) : base(name, elementName)
	{
		
	}
	
	public void SetMask(string mask)
	{
	    mMaskName = mask;
	    
		FAtlasElement newMaskElement = Futile.AtlasManager.GetElementWithName(mask, false);
		
		if((object)newMaskElement != (object)mMaskElement)
		{
		    SecondUVsList = new Vector2[4];
		    
			// Corners go clockwise from top-left, one UV per quad vertex.
			SecondUVsList[0] = newMaskElement.uvTopLeft;
			SecondUVsList[1] = newMaskElement.uvTopRight;
			SecondUVsList[2] = newMaskElement.uvBottomRight;
			SecondUVsList[3] = newMaskElement.uvBottomLeft;
			
			AlphaIsDirty = true;
			UpdateLocalVertices();
			
			mMaskElement = newMaskElement;
			SecondUVs = true;
		}
		
		mShader = FShader.DefaultMaskShader;
	}
}
