/*
 * Feeds a sepia amount into rendering. The base helper sets the shader global _SEPIA_GLOBAL to
 * SepiaFactor before its camera renders, resets it to zero afterward and raises ActionOnDestroy on
 * destruction. The world-camera subclass instead drives an FSepiaImageEffect on its object and
 * registers with Futile between Start and OnDestroy.
 */
using System;
using System.Collections;

using UnityEngine;

using UnityStandardAssets.ImageEffects;

public class FUISepiaCameraHelper : MonoBehaviour
{
	public event Action ActionOnDestroy;

	// Value is [0f,1f]
	[Range(0.0f, 1.0f)]
	public float SepiaFactor = 0.0f;
	public virtual void Start()
	{
	}
	public virtual void OnPreRender()
	{
		Shader.SetGlobalFloat( "_SEPIA_GLOBAL", SepiaFactor );

	}

	public virtual void OnPostRender()
	{
		Shader.SetGlobalFloat( "_SEPIA_GLOBAL", 0.0f );
	}

	public virtual void OnDestroy()
	{
		if ( ActionOnDestroy != null )
			ActionOnDestroy();
	}
}

[RequireComponent(typeof(FSepiaImageEffect))]
public class FUISepiaWorldCameraHelper : FUISepiaCameraHelper
{
	public override void Start()
	{
		base.Start();
		Futile.AddSepiaCameraHelper( this );
	}

	public override void OnPreRender()
	{
		FSepiaImageEffect imageEffect = gameObject.GetComponent<FSepiaImageEffect>();
		if (imageEffect == null)
			return;

		// Factors under 0.01 count as off, so the effect is disabled rather than run at a
		// near-zero amount.
		if ( SepiaFactor < 0.01f )
		{
			imageEffect.enabled = false;
			imageEffect.SepiaFactor = 0.0f;
		}
		else
		{
			// Enabling is deferred to end of frame by a coroutine, while the new factor is set at
			// once.
			if ( imageEffect.enabled == false )
				ExecuteAtEndOfFrame( () => { imageEffect.enabled = true; } );
			imageEffect.SepiaFactor = SepiaFactor;
		}
	}

	public override void OnPostRender()
	{
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Futile.RemoveSepiaCameraHelper( this );
	}

	public void ExecuteAtEndOfFrame( Action function )
	{
		StartCoroutine( DoExecuteAtEndOfFrame( function ) );
	}

	public IEnumerator DoExecuteAtEndOfFrame( Action function )
	{
		yield return new WaitForEndOfFrame();
		function();
	}
}
