using UnityEngine;

public class FAnimateUVOffset : MonoBehaviour 
{
	/*
	 * This script will animate the UV offset of a material over a given time in 2 axis.
	 * The two UV axis animation rates are integers and can turn negative and positive for any direction.
	 */ 

    public int						MaterialIndex		 	= 0;
	public Vector2					UVAnimationRate  		= new Vector2( 0.0f, 1.0f );
    public string[]					Textures				= { "_MainTex", "_BumpMap" };
	public bool						Animate					= true;
	public float					AnimSpeed				= 1f;

	protected Vector2				mUVOffset  				= Vector2.zero;


	void LateUpdate()
	{
		if (Animate == false) return;
		mUVOffset += (AnimSpeed * UVAnimationRate * Time.deltaTime);

		//	keep it from growing indefinitely, could cause floating point issues        	
		if( mUVOffset.x > 10.0f ) mUVOffset.x -= 10.0f;
		if( mUVOffset.y > 10.0f ) mUVOffset.y -= 10.0f;
		if( mUVOffset.x < -10.0f ) mUVOffset.x += 10.0f;
		if( mUVOffset.y < -10.0f ) mUVOffset.y += 10.0f;
		
		if (GetComponent <Renderer>().enabled == false) return;
		
		if( MaterialIndex < 0 || MaterialIndex >= GetComponent <Renderer>().materials.Length )
			return;
		
    	if( Textures == null ) 
    		return;

		for ( int i = 0; i < Textures.Length; i++ )
		{
			GetComponent <Renderer>().materials[ MaterialIndex ].SetTextureOffset( Textures[i], mUVOffset );
		}
		
  	}    
}
