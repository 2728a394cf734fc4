/*
 * Restricts a camera to a sub-rectangle of the viewport while keeping the image where it would sit
 * full-screen. The rectangle therefore acts as a clip window rather than a squeezed view.
 */
using UnityEngine;



public class FScissorRect : MonoBehaviour {

	protected Rect mScissorRect = new Rect(0,0,1,1);
	
	public Rect scissorRect
	{
		get{ return mScissorRect; }
		set {
			mScissorRect = value;
			SetScissorRect (this.GetComponent<Camera>(), mScissorRect);
		}
	}
	
	public static void SetScissorRect(Camera cam, Rect r)
	{
		// Clamps into the 0..1 viewport: x -0.2 with width 0.5 becomes x 0 and width 0.3. Width
		// and height are then capped at the right and top edges and kept at 0.0021 or more.
		if (r.x < 0) 
		{
			r.width += r.x;
			r.x = 0;
		}
		
		if (r.y < 0) 
		{
			r.height += r.y;
			r.y = 0;
		}
		
		r.width = Mathf.Min (1-r.x, r.width);
		r.height = Mathf.Min (1-r.y, r.height);

        if (r.width <= 0.0021f) r.width = 0.0021f;

        if (r.height <= 0.0021f) r.height = 0.0021f;

		// Set the rect value to perform CameraRelativeToPixel
		// within the real camera rect
		cam.rect = new Rect (0,0,1,1);
		
		cam.ResetProjectionMatrix ();
		Matrix4x4 normalMat = cam.projectionMatrix;
		
		cam.rect = r;
		
		// Remaps clip space so a point keeps its full-screen position inside r. With r.x 0.5 and
		// r.width 0.5, full-screen x 0 maps to -1, the rect's left edge.
		Matrix4x4 scaleMatrix = Matrix4x4.TRS (new Vector3 (1/r.width - 1, 1/r.height - 1, 0), Quaternion.identity, new Vector3 (1/r.width, 1/r.height, 1));
		Matrix4x4 translationMatrix = Matrix4x4.TRS (new Vector3 ((-r.x)*2/r.width, (-r.y)*2/r.height, 0), Quaternion.identity, Vector3.one);
		
		// Concatenate the projection matrix
		cam.projectionMatrix = translationMatrix * scaleMatrix * normalMat;
	}
}
