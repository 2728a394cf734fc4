/*
 * Builds command buffers for each camera. One set copies the screen after forward transparent
 * rendering, blurs the copy in four separable passes, and publishes the sharp and blurred images
 * as global textures. The other set redraws every registered helper's renderers so their materials
 * can sample those textures. Helpers register themselves in the static RefractHelpers set. Each
 * camera gets its own Capture and Render pair, kept in mCameras. The buffer contents are rebuilt
 * each time SetupCommandBuffers runs, from OnPreRender or OnEditorUpdate, and OnDisable detaches
 * and releases every buffer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;


/// <summary>
/// Both buffers are attached to the same camera event with Capture first, so the blur is ready
/// before the helpers draw.
/// </summary>
public class FRefractCameraEntry
{
	public CommandBuffer Capture;
	public CommandBuffer Render;
}

[ExecuteInEditMode]
public class FRefractionRenderer : MonoBehaviour
{
	public static HashSet<FRefractHelper> RefractHelpers = new HashSet<FRefractHelper>();

	protected Dictionary<Camera, FRefractCameraEntry> mCameras = new Dictionary<Camera, FRefractCameraEntry>();
	/// <summary>
	/// Destroyed helpers found during the loop are collected here and removed afterwards, because
	/// the set cannot change inside its own foreach.
	/// </summary>
	protected static List<FRefractHelper> mHelpersToRemove = new List<FRefractHelper>();
	
	private Shader mBlurShader = null;
	private Material mMaterial = null;
	private const CameraEvent cCameraEvent = CameraEvent.AfterForwardAlpha;

	public void OnEnable()
	{
		if (mBlurShader == null) {
			mBlurShader = Shader.Find( "Hidden/SeparableGlassBlur" );
		}
	}
	
	public void OnDisable()
	{
		// Cameras that are already destroyed skip the detach step, but their buffers are still
		// released; SetupCommandBuffers also calls this when the component is inactive.
		foreach (var kp in mCameras)
		{
			if (kp.Key)
			{
				kp.Key.RemoveCommandBuffer(cCameraEvent, kp.Value.Capture);
				kp.Key.RemoveCommandBuffer(cCameraEvent, kp.Value.Render);
			}
			kp.Value.Capture.Release();
			kp.Value.Render.Release();
		}

		mCameras.Clear();
	}

	public void OnEditorUpdate()
	{
		OnPreRender();
	}

	public void OnPreRender()
	{
		Camera cam = Camera.current;
		if (!cam)
		{
			return;
		}
	
		SetupCommandBuffers(cam);
	}

	public static void AddHelper(FRefractHelper helper)
	{
		RefractHelpers.Add(helper);
	}

	public static void RemoveHelper(FRefractHelper helper)
	{
		RefractHelpers.Remove(helper);
	}

	public void SetupCommandBuffers(Camera cam)
	{
		bool isActive = gameObject.activeInHierarchy && this.enabled;
		if (!isActive) {
			OnDisable();
			return;
		}

		// Refraction renderer can be attached to a camera or calculated externally
		if (cam == null)
		{
			return;
		}

		// A null entry means this camera has no buffers yet; an existing pair is cleared and
		// refilled instead of being reallocated.
		FRefractCameraEntry entry = mCameras.Get(cam);
		if (entry != null) {
			entry.Capture.Clear();
			entry.Render.Clear();
		} else {

			entry = new FRefractCameraEntry();
			mCameras[cam] = entry;
			// Create new Command Buffers
			entry.Capture = new CommandBuffer();
			entry.Capture.name = "BlurRefractionCapture";
			entry.Render = new CommandBuffer();
			entry.Render.name = "BlurRefractionRender";

			// Capture happens after transparent objects have been drawn
			cam.AddCommandBuffer(cCameraEvent, entry.Capture);
			cam.AddCommandBuffer(cCameraEvent, entry.Render);
		}

		// The material is created once and flagged HideAndDontSave, so it is neither shown in the
		// hierarchy nor saved with the scene.
		if (!mMaterial) {

			mMaterial = new Material( mBlurShader );
			mMaterial.hideFlags = HideFlags.HideAndDontSave;
		}

		int uniqueID = Shader.PropertyToID("_ScreenCopyTexture");

		// Copy the screen and apply a blur
		entry.Capture.GetTemporaryRT( uniqueID, -1, -1, 0, FilterMode.Bilinear);

		// Copy the screen into the texture
		entry.Capture.Blit(BuiltinRenderTextureType.CurrentActive, uniqueID);

		// Create temporary textures for horizontal and vertical blur passes

		int tmp1 = Shader.PropertyToID( "_Temp1" );
		int tmp2 = Shader.PropertyToID( "_Temp2" );
		entry.Capture.GetTemporaryRT( tmp1, -2, -2, 0, FilterMode.Bilinear );
		entry.Capture.GetTemporaryRT( tmp2, -2, -2, 0, FilterMode.Bilinear );

		entry.Capture.Blit( uniqueID, tmp1 );

		// The offsets are in UV units. On a screen 1920 pixels wide, 2/1920 is about 0.00104 of
		// the width, and the second pair doubles the step to 4 pixels.
		entry.Capture.SetGlobalVector( "offsets", new Vector4( 2.0f / Screen.width, 0.0f, 0.0f, 0.0f ) );
		entry.Capture.Blit( tmp1, tmp2, mMaterial );
		entry.Capture.SetGlobalVector( "offsets", new Vector4( 0.0f, 2.0f / Screen.height, 0.0f, 0.0f ) );
		entry.Capture.Blit( tmp2, tmp1, mMaterial );

		entry.Capture.SetGlobalVector( "offsets", new Vector4( 4.0f / Screen.width, 0.0f, 0.0f, 0.0f ) );
		entry.Capture.Blit( tmp1, tmp2, mMaterial );
		entry.Capture.SetGlobalVector( "offsets", new Vector4( 0.0f, 4.0f / Screen.height, 0.0f, 0.0f ) );
		entry.Capture.Blit( tmp2, tmp1, mMaterial );

		// Set the blurred texture as a global for the refraction shader to read when refracting
		entry.Capture.SetGlobalTexture( "_GrabBlurTexture", tmp1 );
		entry.Capture.SetGlobalTexture( "_GrabUnblurredTexture", uniqueID );

		foreach (FRefractHelper helper in RefractHelpers) {
			if (helper == null) {
				// On rendering thread order of destruction does not determine this variable. so assume a null entry is actually destroyed.
				mHelpersToRemove.Add( helper );
				continue;
			} else {
				GameObject go = helper.gameObject;
				if (go == null) {
					mHelpersToRemove.Add( helper );
					continue;
				} else {

					// Each submaterial is drawn with its own index, so every submesh of a renderer
					// uses the material assigned to it.
					go.ApplyFunctionRecursive( ( GameObject obj ) => {

						Renderer r = obj.GetComponent<Renderer>();
						if (r == null) {
							return;
						}

						int count = r.sharedMaterials.Length;


						for (int i = 0; i < count; ++i) {
							entry.Render.DrawRenderer( r, r.sharedMaterials[i], i );
						}
					});
				}
			}
		}

		RefractHelpers.ExceptWith( mHelpersToRemove );
		mHelpersToRemove.Clear();
	}
}
