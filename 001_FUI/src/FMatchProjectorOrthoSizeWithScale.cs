/*
 * Every frame, sets the Projector's orthographic size to half the average world scale; a scale of
 * (2,2,2) gives 1. Without a Projector, Update does nothing.
 */
using UnityEngine;

public class FMatchProjectorOrthoSizeWithScale : MonoBehaviour
{
	protected Projector mProjector;
	
	
	private void Start()
	{
		mProjector = GetComponent<Projector>();
	}
	
	private void Update()
	{
		if(mProjector == null)
		{
			return;
		}
		
		mProjector.orthographicSize = ((transform.lossyScale.x + transform.lossyScale.y + transform.lossyScale.z) / 3.0f) * 0.5f;
	}
}
