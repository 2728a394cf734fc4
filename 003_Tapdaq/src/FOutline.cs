/*
 * Objects carrying FOutlineHelper register in a static set while enabled, and FOutlineRenderer
 * reads that set before each camera renders. For each camera it rebuilds one command buffer that
 * draws every registered object's renderers, in the helper's color, into a temporary target. It
 * then runs a pass, a vertical blur and a horizontal blur, and writes the result onto the camera
 * target after image effects. Helpers whose objects were destroyed are collected during the loop
 * and removed only after it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Attached objects will render outlines. Uses command buffers and image effect blits.
/// </summary>
[ExecuteInEditMode]
public class FOutlineHelper : MonoBehaviour
{
	protected const float cVisibilityThreshold = .001f;

	[SerializeField]
	protected Color mOutlineColor = Color.white;

	public Color OutlineColor
	{
		get
		{
			return mOutlineColor;
		}
		set
		{
			if (mOutlineColor == value)
			{
				return;
			}
			mOutlineColor = value;

			// Alpha times the sum of RGB: a color (1, 0, 0, 0.0005) gives 0.0005, which is below
			// the 0.001 threshold, so the helper is unregistered.
			float visibility = mOutlineColor.a*(mOutlineColor.r + mOutlineColor.g + mOutlineColor.b);

			if (visibility < cVisibilityThreshold)
			{
				FOutlineRenderer.RemoveHelper(this);
			}
			else if (isActiveAndEnabled)
			{
				FOutlineRenderer.AddHelper(this);
			}
		}
	}

	public void OnEnable()
	{
		FOutlineRenderer.AddHelper(this);
	}

	public void OnDisable()
	{
		FOutlineRenderer.RemoveHelper(this);
	}
	
}

/// <summary>
/// Manages command buffer generation for FOutlineHelpers 
/// </summary>
[ExecuteInEditMode]
public class FOutlineRenderer : MonoBehaviour
{
	/// <summary>
	/// This set is shared by every renderer instance, and because it is a HashSet, repeated
	/// AddHelper calls for the same helper have no extra effect.
	/// </summary>
	public static HashSet<FOutlineHelper> OutlineHelpers = new HashSet<FOutlineHelper>();
	/// <summary>
	/// Destroyed helpers are queued here because the HashSet cannot be changed while
	/// SetupCommandBuffers iterates it.
	/// </summary>
	protected static List<FOutlineHelper> mHelpersToRemove = new List<FOutlineHelper>();

	public Mesh mCubeMesh;
	public Material OutlineMaterial;
	public Material Outline2Material;
	public Material BlurMaterial;

	/// <summary>
	/// Holds one buffer per camera, which is created once and then cleared and refilled on every
	/// render.
	/// </summary>
	protected Dictionary<Camera, CommandBuffer> mCameras = new Dictionary<Camera, CommandBuffer>();
	const CameraEvent cCameraEvent = CameraEvent.AfterImageEffects;

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
		if (mCameras == null) { return; }
		// Detaches each buffer only from cameras that still exist, but releases every buffer.
		foreach (var kvp in mCameras)
		{
			if (kvp.Key) {
				kvp.Key.RemoveCommandBuffer(cCameraEvent, kvp.Value);
			}
			kvp.Value.Release();
		}
		mCameras.Clear();
	}

	public void OnEditorUpdate()
	{
		OnPreRender();
	}

	public void OnPreRender()
	{
		// Camera.current is the camera about to render, so each camera gets its own buffer.
		Camera cam = Camera.current;
		if (!cam) { return; }

		SetupCommandBuffers(cam);
	}

	public static void AddHelper(FOutlineHelper helper)
	{
		OutlineHelpers.Add(helper);
	}
	public static void RemoveHelper(FOutlineHelper helper)
	{
		OutlineHelpers.Remove(helper);
	}

	public void SetupCommandBuffers(Camera cam)
	{
		bool enabled = gameObject.activeInHierarchy && this.enabled;

		// A renderer that is inactive or disabled tears down all its camera buffers instead of
		// drawing.
		if (!enabled)
		{
			OnDisable();
			return;
		}

		if (cam == null) { return; }

		CommandBuffer cb = null;
		if (mCameras.ContainsKey(cam))
		{
			cb = mCameras[cam];
			cb.Clear();
		}
		else
		{
			cb = new CommandBuffer();
			cb.name = "outlines";
			mCameras[cam] = cb;

			cam.AddCommandBuffer(cCameraEvent, cb);
		}

		int rt1ID = Shader.PropertyToID("_OutlineRT");
		int rt2ID = Shader.PropertyToID("_OutlineRT2");
		int outlineColorID = Shader.PropertyToID("_BXPOutlineColor");
		int blurOffsetID = Shader.PropertyToID("_BlurOffset");

		// The -1, -1 size means the temporary target matches the camera's pixel size.
		cb.GetTemporaryRT(rt1ID, -1, -1);
		cb.SetRenderTarget(rt1ID);
		// Clears only the color, to transparent black, so pixels left untouched by outline draws
		// add nothing.
		cb.ClearRenderTarget(false, true, new Color(0,0,0,0f));

		foreach (var helper in OutlineHelpers)
		{
			// Unity's overloaded null check is also true for destroyed components.
			if (helper == null)
			{
				mHelpersToRemove.Add(helper);
				continue;
			}

			GameObject go = helper.gameObject;
			if (go == null)
			{
				mHelpersToRemove.Add(helper);
				continue;
			}

			List<Renderer> renderers = new List<Renderer>();
			helper.gameObject.GetComponentsInChildren<Renderer>(renderers);

			for (int i = 0; i < renderers.Count; i++)
			{
				Renderer renderer = renderers[i];

				var layer = 1 << renderer.gameObject.layer;
				// Skips renderers whose layer the camera doesn't draw; layer 8 gives mask bit 256.
				if ((layer & Camera.current.cullingMask) == 0) { continue; }

				// The exact type is compared, so subclasses of these renderer types are not
				// skipped.
				if (renderer.GetType() == typeof(ParticleSystemRenderer) || renderer.GetType() == typeof(TrailRenderer))
				{
					continue;
				}

				cb.SetGlobalColor(outlineColorID, helper.OutlineColor);

				// Draws every submesh with pass 0 of Outline2Material.
				for (int sm=0, smc=renderer.sharedMaterials.Length; sm < smc; sm++)
				{
					cb.DrawRenderer(renderer, Outline2Material, sm, 0);
				}
			}
		}

		cb.GetTemporaryRT(rt2ID, -1, -1);
		// Pass 1 of Outline2Material processes the drawn shapes from rt1 into rt2.
		cb.Blit(rt1ID, rt2ID, Outline2Material, 1);

		// The vertical blur goes back into rt1, and the horizontal blur writes straight onto the
		// camera image.
		cb.SetGlobalVector(blurOffsetID, new Vector2(0, 1));
		cb.Blit(rt2ID, rt1ID, BlurMaterial, 0);
		cb.SetGlobalVector(blurOffsetID, new Vector2(1, 0));
		cb.Blit(rt1ID, BuiltinRenderTextureType.CameraTarget, BlurMaterial, 1);

		cb.ReleaseTemporaryRT(rt1ID);
		cb.ReleaseTemporaryRT(rt2ID);

		foreach (var helper in mHelpersToRemove)
		{
			OutlineHelpers.Remove(helper);
		}

		mHelpersToRemove.Clear();
	}
}
