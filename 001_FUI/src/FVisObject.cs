/*
 * Wraps a Unity GameObject that shows something in an FWorld, and gives position, rotation, centre
 * points, animation, sound and fade-out on top of it while tolerating a missing GameObject.
 * Assigning GO refreshes the cached centre transforms. Init clears GO, resets the animation speed
 * and seeds the randomizer. Animation goes through an FAnimRunner component added on first use,
 * with this object set as its tag responder. FireTag routes sound tags to the sound manager and
 * impact or spawn tags to FImpactEffect. DelayedDispose destroys the GameObject and clears the
 * reference.
 */
using UnityEngine;

public partial class FVisObject : FGOTreeItemInterface, IDelayedDispose, IAnimTagResponder
{
	protected GameObject mGO;
	protected int mRandomizer;

	/// <summary>
	/// Last position set while a GameObject existed; Position and Center fall back to it once GO is
	/// null.
	/// </summary>
	private Vector3 mPositionCache = Vector3.zero;

	public FVisObject(FWorld visWorld)
	{
		World = visWorld;
	}

	public FVisObject(FWorld visWorld, GameObject go)
		: this(visWorld)
	{
		GO = go;
	}

	public FWorld World
	{
		get;
		protected set;
	}
	
	public virtual int LogID { get { return -1; } }
	

	public GameObject GO
	{
		get { return mGO; }
		set
		{
			mGO = value;
			UpdateCachedTransforms();
		}
	}

	public Transform TargetingCenterTransform
	{
		get;
		protected set;
	}

	public Transform CenterTransform
	{
		get;
		protected set;
	}

	public float AnimSpeed
	{
		get;
		protected set;
	}

	public FAnimDef AnimDef
	{
		get;
		protected set;
	}

	public void OverrideAnimDef(FAnimDef animDef)
	{
		AnimDef = animDef;
	}


	public int Randomizer
	{
		get { return mRandomizer; }
		set
		{
			// Setting the same value does nothing, so RandomizerChanged fires only on a real
			// change.
			if (mRandomizer == value)
				return;

			mRandomizer = value;
			RandomizerChanged();
		}
	}


	public FixVector3 PositionFixVector3
	{
		get { return Position.ToFixVector3(); }
		set { SetPosition(value.ToVector3(), true, false); }
	}

	public Vector3 Position
	{
		get
		{
			if (mGO == null)
				return mPositionCache;
			return mGO.transform.position;
		}
		set { SetPosition(value, true, false); }
	}

	public virtual void SetPosition(Vector3 position, bool boundToGround = true, bool force = false)
	{
		// Without a GameObject the call is ignored and the position cache is not updated.
		if (mGO == null)
			return;

		mGO.transform.position = position;
		mPositionCache = position;
	}

	public Vector3 Center
	{
		get
		{
			if (mGO == null)
				return mPositionCache;
			return CenterTransform.position;
		}
	}

	public FixVector3 TargetingCenter
	{
		get
		{
			// Without a targeting bone, aims one unit above the object's position.
			if (TargetingCenterTransform == null)
				return PositionFixVector3 + FixVector3.up;
			return TargetingCenterTransform.position.ToFixVector3();
		}
	}

	public virtual Vector3 Forward
	{
		get
		{
			if (mGO == null)
				return FUtil.Vec3Min;

			return mGO.transform.forward;
		}
		set
		{
			if (mGO == null)
				return;

			mGO.transform.forward = value;
			// Rebuilding the rotation from the forward vector with LookRotation keeps world up as
			// the up direction.
			mGO.transform.rotation = Quaternion.LookRotation(Forward);
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return GetRotation(false);
		}
		set
		{
			if (mGO == null)
				return;

			mGO.transform.rotation = value;
		}
	}

	public Quaternion GetRotation(bool quiet)
	{
		if (mGO == null)
		{
			// quiet suppresses the error log so callers can probe a missing GameObject without
			// noise.
			if (!quiet)
				FLog.Error("Bad GameObject!");
			return Quaternion.identity;
		}

		return mGO.transform.rotation;
	}


	public virtual int CrystalVanityID
	{
		get { return 0; }
	}

	public virtual string HarvestStage
	{
		get { return string.Empty; }
	}


	public virtual void Init()
	{
		GO = null;
		AnimSpeed = 1.0f;
		// Assigns the field directly, so RandomizerChanged is not called here; setting GO to null
		// above also clears both cached centre transforms.
		mRandomizer = FRandom.Generic.NextInt();
	}

	public FFadeLifespan BeginFadeLifespan(float delaySeconds, float fadeSeconds, float lingerSeconds)
	{
        if (GO == null)
            return null;

		FFadeLifespan fadeLifespan = GO.AddComponent<FFadeLifespan>();
		fadeLifespan.FadeDelay = delaySeconds;
		fadeLifespan.FadeTime = fadeSeconds;
		fadeLifespan.Linger = lingerSeconds;
		return fadeLifespan;
	}

	public virtual void DelayedDispose()
	{
		if(mGO == null)
		{
			FLog.Error("FVisObject: mGo has already been destroyed");
			return;
		}

		// Detaching first takes the object out of its parent's hierarchy at once, since Destroy
		// only takes effect later in the frame.
		mGO.transform.parent = null;
		GameObject.Destroy(mGO);
		GO = null;
	}

	public void SetForward(Vector3 f)
	{
		// Signed yaw about world up: f = (1,0,0) gives 90 degrees because the cross product's y is
		// positive, and (-1,0,0) gives -90.
		float angle = Vector3.Angle(Vector3.forward, f);
		if (Vector3.Cross(Vector3.forward, f).y < 0.0f)
			angle = -angle;

		SetRotation(Quaternion.AngleAxis(angle, Vector3.up));
	}

	public void SetRotation(Quaternion q)
	{
		if (mGO == null)
			return;

		mGO.transform.rotation = q;
	}

	public void TurnOn()
	{
		if (mGO != null)
			mGO.SetActive(true);
	}

	public void TurnOff()
	{
		if (mGO != null)
			mGO.SetActive(false);
	}


	// Animation
	public void ProcessSpawnTag(FAnimTagSpawn spawnTag, FVisObject source, FVisObject target)
	{
		FImpactEffect.ProcessSpawnTagOnSource(spawnTag, source, target, Vector3.zero, Quaternion.identity);
	}

	public void ProcessImpactEffectTag(FAnimTagImpactEffect tag, FVisObject source, FVisObject target)
	{
		// When the effect is not on the target, source and target swap places for the call.
		if (tag.OnTarget)
			FImpactEffect.ProcessImpactEffectTag(tag, source, target);
		else
			FImpactEffect.ProcessImpactEffectTag(tag, target, source);
	}

	public void SetAnimSpeed(float speed)
	{
		if (mGO == null)
			return;

		AnimSpeed = speed;
		mGO.SetAnimSpeed(speed);
	}

	public bool PlayAnim(string animName, float animSpeed, int actionID)
	{
		return PlayAnim(animName, animSpeed, actionID, true, -1.0f, false);
	}

	public bool PlayAnim(string animName, float animSpeed, int actionID, bool crossfade, float startAnimTimeNormalized, bool force)
	{
		int animType = FAnimDefManager.GetAnimTypeID(animName);
		return PlayAnim(animType, animSpeed, actionID, crossfade, startAnimTimeNormalized, force);
	}

	public bool PlayAnim(int animType, float animSpeed, int actionID, bool crossfade, float startAnimTimeNormalized, bool force)
	{
		if (mGO == null || AnimDef == null)
			return false;

		if (AnimDef.GetAnimSet(animType) == null)
			return false;

		// The runner is added lazily and receives AnimDef only when it is created here.
		FAnimRunner runner = mGO.GetComponent<FAnimRunner>();
		if (runner == null)
		{
			runner = mGO.AddComponent<FAnimRunner>();
			runner.AnimDef = AnimDef;
		}

		// If the same animation is still running and not forced, it is not restarted; only the
		// action ID and playback speed are updated.
		if (!force && runner.CurrentAnimTypeID == animType && !runner.AnimComplete())
		{
			runner.SetCurrentAnimActionID(actionID);
			runner.gameObject.SetAnimSpeed(animSpeed);
			return true;
		}

		// Registering as tag responder lets the runner send animation tags back to this object.
		runner.TagResponder = this;
		FAnimState state = runner.PlayAnim(animType, -1, animSpeed, actionID, crossfade, startAnimTimeNormalized);
		if (state == null || runner.AnimEntry == null)
			return false;

		AnimSpeed = animSpeed;
		return true;
	}

	public bool SetAnimTime(float time, float speed)
	{
		FAnimRunner runner = mGO.GetComponent<FAnimRunner>();
		if (runner == null)
		{
			FLog.Error("No animation to set time for.");
			return false;
		}

		runner.gameObject.SetAnimTimeAndSpeed(time, speed);
		return true;
	}

	public virtual void FireTag(FAnimTag tag, int actionID)
	{
		switch (tag.TagType)
		{
		case AnimTagTypes.Sound:
			FAnimTagSound soundTag = tag as FAnimTagSound;
			if (soundTag != null)
			{
				// The voice-over sound set is used only when voice-over is enabled and the tag
				// names one; otherwise the plain set is used.
				string soundSetName = FApp.PlayerData.EnableVO && !string.IsNullOrEmpty(soundTag.SoundSetNameVO) ? soundTag.SoundSetNameVO : soundTag.SoundSetName;
				if (!string.IsNullOrEmpty(soundSetName))
					PlaySoundSet(soundSetName);
			}
			break;
		case AnimTagTypes.ImpactEffect:
			FAnimTagImpactEffect impTag = tag as FAnimTagImpactEffect;
			// Tags fired from this object's own animation have no target, so null is passed.
			if (impTag != null)
				ProcessImpactEffectTag(impTag, this, null);
			break;
		case AnimTagTypes.Spawn:
			FAnimTagSpawn spawnTag = tag as FAnimTagSpawn;
			if (spawnTag != null)
				ProcessSpawnTag(spawnTag, this, null);
			break;
		}
	}

	public virtual void FireLoopTag(int actionID)
	{
	}

	public virtual void FireEndTag(int actionID)
	{
	}


	// Sound
	public bool PlaySoundSet(string soundSetName)
	{
		if (!FCoreUtil.Valid(soundSetName) || GO.transform == null)
			return false;

		FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, GO.transform.position, 1.0f, 1.0f, false);
		return true;
	}


	// Utility
	public virtual void RandomizerChanged()
	{
	}

	protected void UpdateCachedTransforms()
	{
		if (GO == null)
		{
			TargetingCenterTransform = null;
			CenterTransform = null;
			return;
		}

		Transform t = GO.transform;
		// Each search takes the first name found in priority order; the two lookups differ only in
		// their first choice.
		TargetingCenterTransform = t.FindPriorityMatchRecursive(t, new string[] { "CenterOfMass", "Bone_Pelvis", "Bone_Body", "Bone_Master" });
		CenterTransform = t.FindPriorityMatchRecursive(t, new string[] { "VisualCenter", "Bone_Pelvis", "Bone_Body", "Bone_Master" });
	}
}
