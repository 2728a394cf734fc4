/*
 * Holds one glyph or inline image of laid-out text: its source rect, four corner positions and
 * UVs. CalculateVectors turns the rect and a text offset into corner positions. ResetDefaults
 * clears the style fields before the quad goes back to the pool.
 */
using UnityEngine;

public class FLetterQuad {
	public FCharInfo charInfo;
	
	public Rect rect;
	
	public Vector2 topLeft;
	public Vector2 topRight;
	public Vector2 bottomRight;
	public Vector2 bottomLeft;
	
	public Vector2 uvTopLeft;
	public Vector2 uvTopRight;
	public Vector2 uvBottomRight;
	public Vector2 uvBottomLeft;
	public float rotation;
	public FShader shader;
	public bool IsImage;
	
	public float trimLeftNormalized;
	public float trimBottomNormalized;
	public float trimWidthNormalized;
	public float trimHeightNormalized;

	public FLetterQuad() {}

	public Vector2 Center {
		// Midpoint of the bottom-left and top-right corners, so it is only current after
		// CalculateVectors.
		get { return new Vector2(0.5f * (bottomLeft.x+topRight.x), 0.5f*(bottomLeft.y+topRight.y)); }
	}

	public void CalculateVectors(float offsetX, float offsetY, float textScale) {
		float modWidth = 0;
		float modHeight= 0;
		
		if(IsImage) {
			// For images, the normalized trim moves and shrinks the rect. For example, width 10,
			// trimLeft 0.2 and trimWidth 0.6 shift xMin by 2 and give xMax 2 - 4, so a width of 6.
			offsetX += rect.width * trimLeftNormalized;
			offsetY += rect.height * trimBottomNormalized;
			
			modWidth = -rect.width * (1-trimWidthNormalized);
			modHeight = -rect.height * (1-trimHeightNormalized);
		}


		float xMin = rect.xMin + offsetX;
		float xMax = rect.xMax + offsetX + modWidth;
		float yMax = rect.yMax + offsetY + modHeight;
		float yMin = rect.yMin + offsetY;

		topLeft.x = xMin;
		topLeft.y = yMax;

		topRight.x = xMax;
		topRight.y = yMax;
		
		bottomRight.x = xMax;
		bottomRight.y = yMin;
		
		bottomLeft.x = xMin;
		bottomLeft.y = yMin;
	}
	
	/// <summary>
	/// Only the style fields are reset; rect, corners and UVs keep their old values.
	/// </summary>
	public void ResetDefaults() {
		IsImage = false;
		rotation = 0;
		shader = null;
	}
}
