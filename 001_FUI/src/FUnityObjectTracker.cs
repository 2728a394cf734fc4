/*
 * Takes snapshots of every loaded object of eight Unity types and compares them to show which
 * objects appeared between two points in time. FUnityObjectSample holds one array per type, filled
 * by Resources.FindObjectsOfTypeAll. CreateDiff builds a sample holding only the objects present
 * in the newer sample but not in the older one. FUnityObjectTracker keeps a current and a previous
 * sample, rotates them on each CreateSample, and stores the DiffSamples result for display as
 * text. All text is built in one static StringBuilder that each method clears before use.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class FUnityObjectSample
{
	public static StringBuilder StringBuilder
	{
		get
		{
			return mStringBuilder;
		}
	}

	public int TotalObjects
	{
		get
		{
			// Types skipped by Sample hold empty arrays, so they add zero to the total.
			return mAnimationClips.Length + mGameObjects.Length + mMaterials.Length + mMeshes.Length + mParticleSystems.Length + mShaders.Length + mTexture2Ds.Length + mTransforms.Length;
		}
	}

	public void Sample(string description, bool sampleAnimClip = true, bool sampleGameObject = true, bool sampleMaterial = true, bool sampleMesh = true, bool sampleParticleSystem = true, bool sampleShader = true, bool sampleTexture2D = true, bool sampleTransform = true) {
		// Null becomes string.Empty here, so the description is never null when it is formatted.
		mSampleDescription = (string.IsNullOrEmpty(description) ? string.Empty : description);

		mAnimationClips = (sampleAnimClip ? Resources.FindObjectsOfTypeAll<AnimationClip>() : new AnimationClip[0]);
		mGameObjects = (sampleGameObject ? Resources.FindObjectsOfTypeAll<GameObject>() : new GameObject[0]);
		mMaterials = (sampleMaterial ? Resources.FindObjectsOfTypeAll<Material>() : new Material[0]);
		mMeshes = (sampleMesh ? Resources.FindObjectsOfTypeAll<Mesh>() : new Mesh[0]);
		mParticleSystems = (sampleParticleSystem ? Resources.FindObjectsOfTypeAll<ParticleSystem>() : new ParticleSystem[0]);
		mShaders = (sampleShader ? Resources.FindObjectsOfTypeAll<Shader>() : new Shader[0]);
		mTexture2Ds = (sampleTexture2D ? Resources.FindObjectsOfTypeAll<Texture2D>() : new Texture2D[0]);
		mTransforms = (sampleTransform ? Resources.FindObjectsOfTypeAll<Transform>() : new Transform[0]);
	}

	/// <summary>
	/// Objects destroyed between the samples do not appear. Except keeps only the items of current
	/// that are missing from previous, and it also drops duplicates.
	/// </summary>
	public static FUnityObjectSample CreateDiff(FUnityObjectSample current, FUnityObjectSample previous)
	{
		var fUnityObjectSample = new FUnityObjectSample();
		StringBuilder.Length = 0;
		StringBuilder.AppendFormat("Delta between {0} and {1}", previous.mSampleDescription, current.mSampleDescription);
		fUnityObjectSample.mSampleDescription = StringBuilder.ToString();
		fUnityObjectSample.mAnimationClips = Enumerable.ToArray(Enumerable.Except(current.mAnimationClips, previous.mAnimationClips));
		fUnityObjectSample.mGameObjects = Enumerable.ToArray(Enumerable.Except(current.mGameObjects, previous.mGameObjects));
		fUnityObjectSample.mMaterials = Enumerable.ToArray(Enumerable.Except(current.mMaterials, previous.mMaterials));
		fUnityObjectSample.mMeshes = Enumerable.ToArray(Enumerable.Except(current.mMeshes, previous.mMeshes));
		fUnityObjectSample.mParticleSystems = Enumerable.ToArray(Enumerable.Except(current.mParticleSystems, previous.mParticleSystems));
		fUnityObjectSample.mShaders = Enumerable.ToArray(Enumerable.Except(current.mShaders, previous.mShaders));
		fUnityObjectSample.mTexture2Ds = Enumerable.ToArray(Enumerable.Except(current.mTexture2Ds, previous.mTexture2Ds));
		fUnityObjectSample.mTransforms = Enumerable.ToArray(Enumerable.Except(current.mTransforms, previous.mTransforms));
		return fUnityObjectSample;
	}

	public override string ToString()
	{
		StringBuilder.Length = 0;
		StringBuilder.AppendFormat("\n{0}\n", mSampleDescription);
		StringBuilder.AppendFormat("{0} Total\n", TotalObjects);
		StringBuilder.AppendFormat("\t{0} AnimationClip\n", mAnimationClips.Length);
		StringBuilder.AppendFormat("\t{0} GameObject\n", mGameObjects.Length);
		StringBuilder.AppendFormat("\t{0} Material\n", mMaterials.Length);
		StringBuilder.AppendFormat("\t{0} Mesh\n", mMeshes.Length);
		StringBuilder.AppendFormat("\t{0} ParticleSystem\n", mParticleSystems.Length);
		StringBuilder.AppendFormat("\t{0} Shader\n", mShaders.Length);
		StringBuilder.AppendFormat("\t{0} Texture2D\n", mTexture2Ds.Length);
		StringBuilder.AppendFormat("\t{0} Transform\n\n", mTransforms.Length);
		return StringBuilder.ToString();
	}

	/// <summary>
	/// Shared by every sample and by the tracker. Each user resets Length to 0 and copies the text
	/// out at once, so one call's text never carries into the next.
	/// </summary>
	static StringBuilder mStringBuilder = new StringBuilder(1024);

	string mSampleDescription = string.Empty;

	AnimationClip[] mAnimationClips = new AnimationClip[0];

	GameObject[] mGameObjects = new GameObject[0];

	Material[] mMaterials = new Material[0];

	Mesh[] mMeshes = new Mesh[0];

	ParticleSystem[] mParticleSystems = new ParticleSystem[0];

	Shader[] mShaders = new Shader[0];

	Texture2D[] mTexture2Ds = new Texture2D[0];

	Transform[] mTransforms = new Transform[0];
}

public class FUnityObjectTracker
{
	public string CurrentSampleString
	{
		get
		{
			return mCurrentSample.ToString();
		}
	}

	public string PreviouSampleString
	{
		get
		{
			return mPreviousSample.ToString();
		}
	}

	public string DiffSampleString
	{
		get
		{
			return mDiff.ToString();
		}
	}

	public void CreateSample(string comment = null, bool sampleAnimClip = true, bool sampleGameObject = true, bool sampleMaterial = true, bool sampleMesh = true, bool sampleParticleSystem = true, bool sampleShader = true, bool sampleTexture2D = true, bool sampleTransform = true)
	{
		// The older sample object is swapped into mCurrentSample and overwritten below. After the
		// call, current is the new snapshot and previous is the one taken before it.
		FCoreUtil.Swap<FUnityObjectSample>(ref mCurrentSample, ref mPreviousSample);
		// The counter starts at 0, so the first description is "Sample #1", or "Sample #1 -
		// comment" when a comment is given.
		mSampleCount++;
		FUnityObjectSample.StringBuilder.Length = 0;
		FUnityObjectSample.StringBuilder.AppendFormat("Sample #{0}", mSampleCount);
		if (!string.IsNullOrEmpty(comment))
		{
			FUnityObjectSample.StringBuilder.AppendFormat(" - {0}", comment);
		}
		mCurrentSample.Sample(FUnityObjectSample.StringBuilder.ToString(), sampleAnimClip, sampleGameObject, sampleMaterial, sampleMesh, sampleParticleSystem, sampleShader, sampleTexture2D, sampleTransform);
	}

	public void DiffSamples()
	{
		// Uses whatever the two latest samples are. After only one CreateSample the previous
		// sample is still empty, so the diff lists everything in current.
		mDiff = FUnityObjectSample.CreateDiff(mCurrentSample, mPreviousSample);
	}

	public void ClearSamples()
	{
		mCurrentSample = new FUnityObjectSample();
		mPreviousSample = new FUnityObjectSample();
		mDiff = new FUnityObjectSample();
	}

	public void UpdateAutoObjectDiff(Fix64 simDeltaTime)
	{
		// Intervals below one turn auto sampling off. The countdown starts at zero, so the first
		// enabled call samples at once. Example: with interval 5 and simDeltaTime 1, the first
		// call gives -1 and resets to 5, then the count runs 4, 3, 2, 1, 0 and samples again on
		// the fifth call after that.
		if (FConfig.AutoObjectDiffInterval >= Fix64.One)
		{
			mTimeUntilNextAutoDiff -= simDeltaTime;
			if (mTimeUntilNextAutoDiff <= Fix64.Zero)
			{
				// Works through FApp.UnityObjectTracker rather than this instance, so the samples
				// land in that tracker.
				FApp.UnityObjectTracker.CreateSample("AutoSample", true, true, true, true, true, true, true, true);
				FApp.UnityObjectTracker.DiffSamples();
				mTimeUntilNextAutoDiff = FConfig.AutoObjectDiffInterval;
			}
		}
	}

	protected int mSampleCount;

	protected Fix64 mTimeUntilNextAutoDiff = Fix64.Zero;

	protected FUnityObjectSample mCurrentSample = new FUnityObjectSample();

	protected FUnityObjectSample mPreviousSample = new FUnityObjectSample();

	protected FUnityObjectSample mDiff = new FUnityObjectSample();
}
