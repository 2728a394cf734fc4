using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


// ----------------------------------------------------------------------------
/// <summary>
/// A in game audio track/clip.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class FAudioHelper : MonoBehaviour
{
	#region PublicMembers

	public PositionalExistSoundEntry mPositionalExist = null;		// optional sound data for positional attenuation
	#endregion

	#region ProtectedMembers

	protected float mBaseVolume = 1.0f;

	protected bool mInWorld = true;

	protected float mStartFadePct = 1.0f;
	protected float mEndFadePct = 1.5f;

	#endregion

	#region Properties

	/// <summary>
	/// I am sometimes attached to a GameObject and want to track it, if specified.
	/// </summary>
	public GameObject TrackGameObject { get; set; }

	#endregion

	// ----------------------------------------------------------------------------
	/// <summary>
	/// Do not do initialization here because we are using the pool.
	/// Awake is not guaranteed to be called so don't depend on it.
	/// </summary>
	void Start()
	{
	}

	
	// ------------------------------------------------------------------------
	// Coroutine that fades the track out to 0 volume over the given time.
	protected IEnumerator DoFadeOut(float baseVolume, float fadeTime, bool releaseWhenDone, bool stopWhenDone)
	{
		float fadeTimeRemaining = fadeTime;

		while (fadeTimeRemaining > 0.0f)
		{
			float ratio = (fadeTimeRemaining / fadeTime);
			ratio = FMath.smoothstep(ratio);
			GetComponent<AudioSource>().volume = ratio * baseVolume;
			fadeTimeRemaining -= Time.deltaTime;

			yield return null;
		}

		if (releaseWhenDone || stopWhenDone)
		{
			GetComponent<AudioSource>().Stop();
		}

		if (releaseWhenDone)
		{
			Release();
		}
	}

	
	// ------------------------------------------------------------------------
	// Coroutune that start the track playing y fading in over time and then 
	// plays it at the specified target volume.
	protected IEnumerator DoFadeIn(float targetVolume, float fadeTime, float startDelayTime, bool restartTrackIfPlaying)
	{
		// make sure track is stopped if we are delaying starting
		if (startDelayTime > 0.0f)
		{
			GetComponent<AudioSource>().Stop();
		}

		// wait till the delay time is up
		float delayTimeRemaining = startDelayTime;
		while (delayTimeRemaining > 0.0f)
		{
			delayTimeRemaining -= Time.deltaTime;
			yield return null;
		}

		// start playing the track at 0 volume
		if (restartTrackIfPlaying || !(GetComponent<AudioSource>().isPlaying))
		{
			GetComponent<AudioSource>().Play();
		}

		float fadeTimeRemaining = fadeTime;
		while (fadeTimeRemaining > 0.0f)
		{
			float ratio = (fadeTimeRemaining / fadeTime);
			ratio = FMath.smoothstep(ratio);
			GetComponent<AudioSource>().volume = (1.0f - ratio) * targetVolume;
			fadeTimeRemaining -= Time.deltaTime;

			yield return null;
		}

		GetComponent<AudioSource>().volume = targetVolume;
		mBaseVolume = targetVolume;
	}


	// ------------------------------------------------------------------------
	/// <summary>
	/// The no longer used tracks gets cleaned up.
	/// </summary>
	public void OnReleaseObject()
	{
		GetComponent<AudioSource>().Stop();
		GetComponent<AudioSource>().clip = null;
		GetComponent<AudioSource>().pitch = 1.0f;
		GetComponent<AudioSource>().volume = 1.0f;
		GetComponent<AudioSource>().loop = false;

		TrackGameObject = null;

		StopAllCoroutines();
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Play a clip at a given position and then optionally self-release.
	/// If alwaysPlay is true then we will call GetComponent<AudioSource>().Play() IF we started out silent
	/// because .Play() makes it so we won't be silent.
	/// </summary>
	public void PlayAtPoint(AudioClip clip,
		Vector3 position,
		float volume,
		float pitch,
		bool looping = false,
		bool selfDestruct = true,
		bool inWorld = false,
		float minAttenuateDistance = 1.0f,
		float maxAttenuateDistance = 1.5f,
		bool alwaysPlay = false)
	{
		if (clip == null)
		{
			if (selfDestruct)
			{
				Release();
			}
			return;
		}

		transform.position = position;
		GetComponent<AudioSource>().clip = clip;
		GetComponent<AudioSource>().volume = volume;
		GetComponent<AudioSource>().pitch = pitch;
		GetComponent<AudioSource>().loop = looping;
		GetComponent<AudioSource>().panStereo = 0.0f;

		mBaseVolume = volume;
		mInWorld = inWorld;

		mStartFadePct = minAttenuateDistance;
		mEndFadePct = maxAttenuateDistance;

		if (alwaysPlay || volume > FMath.Epsilon)
		{
			// We compute it before starting to play in order to be silent for positional 
			// sounds that are out of range.
			ComputeFadePan();

			GetComponent<AudioSource>().Play();
		}

		if (selfDestruct)
		{
			StartCoroutine(WaitThenRelease());
		}
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Play a clip at a given position and then optionally self-release.
	/// </summary>
	public void PlayAtGameObject(AudioClip clip,
		GameObject parentGO,
		float volume,
		float pitch,
		bool looping = false,
		bool selfDestruct = true,
		bool inWorld = false,
		float minAttenuateDistance = 1.0f,
		float maxAttenuateDistance = 1.5f)
	{
		if (clip == null)
		{
			if (selfDestruct)
			{
				Release();
			}

			return;
		}

		TrackGameObject = parentGO;

		GetComponent<AudioSource>().clip = clip;
		GetComponent<AudioSource>().volume = volume;
		GetComponent<AudioSource>().pitch = pitch;
		GetComponent<AudioSource>().loop = looping;
		GetComponent<AudioSource>().panStereo = 0.0f;

		mBaseVolume = volume;
		mInWorld = inWorld;

		mStartFadePct = minAttenuateDistance;
		mEndFadePct = maxAttenuateDistance;

		if (volume > FMath.Epsilon)
		{
			// We compute it quickly NOW before Play() in order to avoid the sound sounding
			// like it was playing at max volume for 1 frame before we get to the next Update().
			ComputeFadePan();

			GetComponent<AudioSource>().Play();
		}

		if (selfDestruct)
		{
			StartCoroutine(WaitThenRelease());
		}
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Set the volume immediately.
	/// </summary>
	public void SetVolume(float volume)
	{
		StopAllCoroutines();

		if (!(GetComponent<AudioSource>().isPlaying))
		{
			GetComponent<AudioSource>().Play();
		}
		GetComponent<AudioSource>().volume = volume;
		mBaseVolume = volume;
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Fade the track out.
	/// </summary>
	public void FadeOut(float fadeTime, bool releaseWhenDone, bool stopWhenDone = true)
	{
		StopAllCoroutines();
		StartCoroutine(DoFadeOut(GetComponent<AudioSource>().volume, fadeTime, releaseWhenDone, stopWhenDone));
	}


	// ------------------------------------------------------------------------
	/// <summary>
	/// Fade the track in to target volume
	/// </summary>
	public void FadeIn(float fadeTime, float targetVolume, float startDelayTime, bool restartTrackIfPlaying = true)
	{
		StopAllCoroutines();
		if (startDelayTime > 0.0f)
		{
			GetComponent<AudioSource>().Stop();
		}
		StartCoroutine(DoFadeIn(targetVolume, fadeTime, startDelayTime, restartTrackIfPlaying));
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Makes the track return to the pool to be recycled.
	/// </summary>
	public void Release()
	{
		FApp.SoundManager.ReleaseHelper(this);
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Waits till the track is done and then self destructs.
	/// </summary>
	protected IEnumerator WaitThenRelease()
	{
		float pitch = Mathf.Abs(GetComponent<AudioSource>().pitch);
		float clipLength = GetComponent<AudioSource>().clip.length;
		float waitTime = (pitch > 0.0f ? clipLength / pitch : clipLength) + 0.1f;
		yield return new WaitForSeconds(waitTime);

		Release();
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// We update the position in case we are tracking an GameObject.
	/// </summary>
	public void Update()
	{
		// We don't want to do attenuation calculations until we are playing.
		// Since we are pooled we do not want to rely on Awake/Start to set us up.
		if (!(GetComponent<AudioSource>().isPlaying))
		{
			return;
		}

		if (TrackGameObject != null)
		{
			transform.position = TrackGameObject.transform.position;
		}

		ComputeFadePan();
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Compute the fading and panning values given the input context and world position.
	/// </summary>
	protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan, out float distSS)
	{
		fade = 1.0f;
		pan = 0.0f;
		distSS = 0.0f;

		if (FApp.World == null)
		{
			return;
		}

		Vector3 ssPosition = FUtil.WorldToCenteredViewportPoint(Camera.main, pos);

		float x = ssPosition.x;
		float y = ssPosition.y;

		distSS = Mathf.Sqrt((x * x) + (y * y));

		// We fade towards the edges of the screen.
		// Some sounds will say constant, or fall off even further.
		float distSSabs = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
		fade = Mathf.Clamp((mEndFadePct - distSSabs) / (mEndFadePct - mStartFadePct), 0.0f, 1.0f);

		// We pan in towards the left/right of the screen.
		pan = x * 0.75f;
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Modify the volume and panning values to 
	/// </summary>
	protected void ComputeFadePan()
	{
		if (mInWorld && FApp.World != null)
		{
			float fade = 0.0f;
			float pan = 0.0f;

			if (mPositionalExist != null && mPositionalExist.Positions.Count > 0)
			{
				// Compute a weighted average volume and panning for all the positions.

				float totalWeight = 0.0f;

				for (int index = 0; index < mPositionalExist.Positions.Count; index++)
				{
					float fadeTemp = 1.0f;
					float panTemp = 0.0f;
					float distSS = 0.01f;
					ComputeScreenSpaceFadePan(mPositionalExist.Positions[index], out fadeTemp, out panTemp, out distSS);

					distSS = Mathf.Max(distSS, 0.01f);

					float weight = 1.0f / distSS;

					fade += (fadeTemp * weight);
					pan += (panTemp * weight);
					totalWeight += weight;
				}

				fade /= totalWeight;
				pan /= totalWeight;

				mPositionalExist.SetVolume(fade);
				GetComponent<AudioSource>().panStereo = pan;
			}
			else
			{
				// Compute the volume and panning for a single position.

				float distSS = 0.01f;

				ComputeScreenSpaceFadePan(transform.position, out fade, out pan, out distSS);

				// Base volume gets combined with faded.
				GetComponent<AudioSource>().volume = mBaseVolume * fade;
				GetComponent<AudioSource>().panStereo = pan;
			}
		}
	}

	
	// ------------------------------------------------------------------------
	public void OnDestroy()
	{
		if (FPluginRelay.IsAppShuttingDown)
		{
			// We do not return this object to the pool an any of those systems have already been torn down. Nothing to do.
			return;
		}
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Return a debug string about the track.
	/// </summary>
	public string GetDebugInfo()
	{
		AudioSource src = GetComponent<AudioSource>();

		if (src == null)
		{
			return "null";
		}

		string output = string.Format("{0} vol: {1:N2}", (src.clip != null ? src.clip.name : "null"), src.volume);
		if (src.isPlaying)
		{
			output += string.Format(" playing {0:N1}/{1:N1}", src.time, src.clip.length);
		}
		else
		{
			output += " stopped";
		}
		
		return output;
	}
}
