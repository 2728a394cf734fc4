/*
 * Image effect that sends SepiaFactor to the shader every frame and draws the camera image through
 * the material.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    public class FSepiaImageEffect : ImageEffectBase
    {
		[Range(0.0f, 1.0f)]
		public float SepiaFactor = 1.0f;

        // Called by camera to apply image effect
        void OnRenderImage (RenderTexture source, RenderTexture destination) 
		{	
			// Set on every render, so inspector changes show immediately.
			material.SetFloat("_SepiaFactor", SepiaFactor);

            Graphics.Blit (source, destination, material);
        }
    }
}
