/*
 * Defines the animation tag types, one per AnimTagTypes value, each of which fills itself from an
 * XML element. Every LoadXml override first calls the base FAnimTag.LoadXml and returns false as
 * soon as that fails, then reads its own attributes or child elements. A false return signals that
 * the tag's data is unusable. Most fields are seeded by initializers or constructors and then
 * passed back into GetAttrib as the fallback argument. FAnimTagSpawn is the most involved:
 * depending on FConfigCore flags, it loads its prefab at parse time or defers the load until the
 * Prefab getter is first read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class FAnimTagSpawn : FAnimTag
{
	protected GameObject mPrefab;
	protected string mPrefabName;
	protected string mGOTree;
	protected string mSpawnAt;
	protected Vector3 mOffset;
	protected bool mUnique;
	protected bool mOrientAroundY;
	protected bool mOrientFacing;
	protected bool mIgnorePrefabRotation;
	protected bool mParentRotation;
	protected bool mUnitRotation;
	protected bool mBillboardTrackY;
	protected bool mRandomizeYRotation;
	protected FAttachMode mAttachMode;
	protected float mOffsetTowardCamera;
	protected FColorXformMode mColorXformMode;
	/// <summary>
	/// A negative value here is not final: for spawns that are not Unique, LoadXml replaces any
	/// lifespan below float.Epsilon with 10.
	/// </summary>
	protected float mLifespan = -1f;
	protected float mLifespanFadeTime = 0.25f;
	protected float mLifespanLingerTime = 1f;
	protected float mUIZOffset = 1f;
	protected bool mVirtualAttachmentAutoKill = true;
	protected float mMinScale = 1f;
	protected float mMaxScale = 1f;
	/// <summary>
	/// Holds the prefab name whose load is deferred; it stays empty when the prefab was loaded
	/// during LoadXml or when no Prefab attribute was given.
	/// </summary>
	private string mLoadOnDemand = string.Empty;

	public FAnimTagSpawn() : base(AnimTagTypes.Spawn)
	{
	}

	/// <summary>
	/// Reading this property can trigger a prefab load, so the first read after a deferred LoadXml
	/// may be slower than later reads.
	/// </summary>
	public GameObject Prefab
	{
		get
		{
			LoadIfNeeded();
			return mPrefab;
		}
	}

	public string PrefabName { get { return mPrefabName; } }
	public string GOTree { get { return mGOTree; } }
	public float Lifespan { get { return mLifespan; } }
	public float LifespanFadeTime { get { return mLifespanFadeTime; } }
	public float LifespanLingerTime { get { return mLifespanLingerTime; } }
	public string SpawnAt { get { return mSpawnAt; } }
	public float UIZOffset { get { return mUIZOffset; } }
	public Vector3 Offset { get { return mOffset; } }
	public bool Unique { get { return mUnique; } }
	public bool OrientAroundY { get { return mOrientAroundY; } }
	public bool OrientFacing { get { return mOrientFacing; } }
	public bool IgnorePrefabRotation { get { return mIgnorePrefabRotation; } }
	public bool ParentRotation { get { return mParentRotation; } }
	public bool UnitRotation { get { return mUnitRotation; } }
	public bool BillboardTrackY { get { return mBillboardTrackY; } }
	public bool VirtualAttachmentAutoKill { get { return mVirtualAttachmentAutoKill; } }
	public bool RandomizeYRotation { get { return mRandomizeYRotation; } }
	public float MinScale { get { return mMinScale; } }
	public float MaxScale { get { return mMaxScale; } }
	public FAttachMode AttachMode { get { return mAttachMode; } }
	public float OffsetTowardCamera { get { return mOffsetTowardCamera; } }
	public FColorXformMode ColorXformMode { get { return mColorXformMode; } }

	public override string ToString()
	{
		string text = "SpawnTag: ";
		if (mPrefabName != null)
			text = text + mPrefabName + " ";
		if (mGOTree != null)
			text += mGOTree;
		return text;
	}

	/// <summary>
	/// The load runs only while mPrefab is still null; if FUtil.LoadPrefab returns null, the next
	/// read of Prefab tries again.
	/// </summary>
	private void LoadIfNeeded()
	{
		if (mPrefab == null && mLoadOnDemand != string.Empty)
			mPrefab = FUtil.LoadPrefab(mLoadOnDemand);
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		// The flag is read once, so a single LoadXml call uses one consistent value both for the
		// prefab branch and for the validity check further down.
		bool loadOnDemand = FConfigCore.LoadOnDemandFX;
		string prefabName = FXmlElementExtensions.GetAttrib(root, "Prefab");
		if (prefabName != null)
		{
			if (loadOnDemand)
			{
				mLoadOnDemand = prefabName;
				mPrefab = null;
			}
			else
			{
				mPrefab = FUtil.LoadPrefab(prefabName);
				if (mPrefab == null)
				{
					// When an eager load fails, LoadIfAvailable turns the failure into a deferred
					// load instead of rejecting the whole tag.
					if (FConfigCore.LoadIfAvailable)
					{
						mLoadOnDemand = prefabName;
						mPrefab = null;
					}
					else
					{
						return false;
					}
				}
			}
			// The name is stored whichever branch ran, so ToString and PrefabName report it even
			// when the prefab itself is still unloaded.
			mPrefabName = prefabName;
		}
		mGOTree = FXmlElementExtensions.GetAttrib(root, "GOTree");
		// Rejects a tag with nothing to spawn. Example: with no Prefab and no GOTree attribute and
		// LoadOnDemandFX off, every term is true and LoadXml returns false. With LoadOnDemandFX
		// on, this check never fails.
		if (mPrefab == null && !loadOnDemand && mLoadOnDemand == string.Empty && mGOTree == null)
			return false;
		mLifespan = FXmlElementExtensions.GetAttrib(root, "Lifespan", mLifespan);
		mLifespanFadeTime = FXmlElementExtensions.GetAttrib(root, "LifespanFadeTime", mLifespanFadeTime);
		mLifespanLingerTime = FXmlElementExtensions.GetAttrib(root, "LifespanLingerTime", mLifespanLingerTime);
		mSpawnAt = FXmlElementExtensions.GetAttrib(root, "SpawnAt", (string)null);
		mUIZOffset = FXmlElementExtensions.GetAttrib(root, "UIZOffset", mUIZOffset);
		// Offset returns mOffset, so the current offset is the fallback value here, just as the
		// fields are on the neighbouring lines.
		mOffset = FXmlElementExtensionsUnityTypes.GetAttrib(root, "Offset", Offset);
		mUnique = FXmlElementExtensions.GetAttrib(root, "Unique", mUnique);
		mOrientAroundY = FXmlElementExtensions.GetAttrib(root, "OrientAroundY", mOrientAroundY);
		mOrientFacing = FXmlElementExtensions.GetAttrib(root, "OrientFacing", mOrientFacing);
		mIgnorePrefabRotation = FXmlElementExtensions.GetAttrib(root, "IgnorePrefabRotation", mIgnorePrefabRotation);
		mParentRotation = FXmlElementExtensions.GetAttrib(root, "ParentRotation", mParentRotation);
		mUnitRotation = FXmlElementExtensions.GetAttrib(root, "UnitRotation", mUnitRotation);
		mBillboardTrackY = FXmlElementExtensions.GetAttrib(root, "BillboardTrackY", mBillboardTrackY);
		mVirtualAttachmentAutoKill = FXmlElementExtensions.GetAttrib(root, "VirtualAttachmentAutoKill", mVirtualAttachmentAutoKill);
		mRandomizeYRotation = FXmlElementExtensions.GetAttrib(root, "RandomizeYRotation", mRandomizeYRotation);
		mMinScale = FXmlElementExtensions.GetAttrib(root, "MinScale", mMinScale);
		mMaxScale = FXmlElementExtensions.GetAttrib(root, "MaxScale", mMaxScale);
		// AttachMode is reset to None before the parse so that it starts from None on every load.
		// ColorXformMode is not reset and starts from whatever value it already holds.
		mAttachMode = FAttachMode.None;
		string attachMode = FXmlElementExtensions.GetAttrib(root, "AttachMode");
		FEnum.TryParse<FAttachMode>(attachMode, ref mAttachMode);
		string colorXformMode = FXmlElementExtensions.GetAttrib(root, "ColorXformMode");
		FEnum.TryParse<FColorXformMode>(colorXformMode, ref mColorXformMode);
		mOffsetTowardCamera = FXmlElementExtensions.GetAttrib(root, "OffsetTowardCamera", mOffsetTowardCamera);
		// Example: Lifespan is absent and Unique is false, so mLifespan stays -1, which is below
		// float.Epsilon, and becomes 10. A Unique spawn keeps -1.
		if (!mUnique && mLifespan < float.Epsilon)
			mLifespan = 10f;
		return true;
	}
}

public class FAnimTagCallMethod : FAnimTag
{
	protected string mMethodName;
	protected object[] mParams;

	public FAnimTagCallMethod() : base(AnimTagTypes.CallMethod)
	{
	}

	public string MethodName { get { return mMethodName; } }
	public object[] Params { get { return mParams; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		// A missing or empty Name rejects the tag, because there would be no method to call.
		mMethodName = FXmlElementExtensions.GetAttrib(root, "Name");
		if (string.IsNullOrEmpty(mMethodName))
			return false;
		// Attribute parameters are added first, in the fixed order string, float, int, bool. Child
		// elements follow in document order. Example: StringParam="a" FloatParam="2" plus a child
		// IntParam with Value="3" gives ["a", 2f, 3].
		List<object> parameters = new List<object>();
		string stringParam = FXmlElementExtensions.GetAttrib(root, "StringParam");
		if (stringParam != null)
			parameters.Add(stringParam);
		float floatParam = 0f;
		// The ref overload returns whether the attribute was read, which lets a missing FloatParam
		// add nothing instead of adding 0.
		if (FXmlElementExtensions.GetAttrib(root, "FloatParam", ref floatParam))
			parameters.Add(floatParam);
		int intParam = 0;
		if (FXmlElementExtensions.GetAttrib(root, "IntParam", ref intParam))
			parameters.Add(intParam);
		bool boolParam = false;
		if (FXmlElementExtensions.GetAttrib(root, "BoolParam", ref boolParam))
			parameters.Add(boolParam);
		foreach (XmlNode node in root.ChildNodes)
		{
			// Skipping non-element nodes such as text and comments guarantees that the as-cast
			// below yields a non-null XmlElement.
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement element = node as XmlElement;
			if (element.Name == "StringParam")
				parameters.Add(FXmlElementExtensions.GetAttrib(element, "Value"));
			else if (element.Name == "FloatParam")
				parameters.Add(FXmlElementExtensions.GetAttrib(element, "Value", 0f));
			else if (element.Name == "IntParam")
				parameters.Add(FXmlElementExtensions.GetAttrib(element, "Value", 0));
			else if (element.Name == "BoolParam")
				parameters.Add(FXmlElementExtensions.GetAttrib(element, "Value", false));
		}
		// An empty list is stored as null rather than as an empty array, so callers need to check
		// Params for null.
		if (parameters.Count > 0)
			mParams = parameters.ToArray();
		else
			mParams = null;
		return true;
	}
}

public class FAnimTagImpactEffect : FAnimTag
{
	protected string mImpactEffectName;
	public bool OnTarget;
	public bool FirstTargetOnly;
	protected string mSpawnAt;

	public FAnimTagImpactEffect() : base(AnimTagTypes.ImpactEffect)
	{
	}

	public string ImpactEffectName { get { return mImpactEffectName; } }
	public string SpawnAt { get { return mSpawnAt; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mImpactEffectName = FXmlElementExtensions.GetAttrib(root, "ImpactEffectName");
		// The effect name is required; without it the tag is rejected.
		if (string.IsNullOrEmpty(mImpactEffectName))
			return false;
		OnTarget = FXmlElementExtensions.GetAttrib(root, "OnTarget", OnTarget);
		FirstTargetOnly = FXmlElementExtensions.GetAttrib(root, "FirstTargetOnly", FirstTargetOnly);
		mSpawnAt = FXmlElementExtensions.GetAttrib(root, "SpawnAt");
		return true;
	}
}

public class FAnimTagPowerChargeEffect : FAnimTag
{
	protected string mBone;
	protected bool mPrimary;

	public FAnimTagPowerChargeEffect() : base(AnimTagTypes.PowerChargeEffect)
	{
	}

	public string Bone { get { return mBone; } }
	public override bool Primary { get { return mPrimary; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mBone = FXmlElementExtensions.GetAttrib(root, "Bone");
		// Primary defaults to true here and overrides the base property, which lets a tag say
		// whether it belongs to the primary side.
		mPrimary = FXmlElementExtensions.GetAttrib(root, "Primary", true);
		return true;
	}
}

public class FAnimTagPowerStartEffect : FAnimTag
{
	protected string mLaunchBone;
	protected bool mPrimary;

	public FAnimTagPowerStartEffect() : base(AnimTagTypes.PowerStartEffect)
	{
	}

	public string LaunchBone { get { return mLaunchBone; } }
	public override bool Primary { get { return mPrimary; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mLaunchBone = FXmlElementExtensions.GetAttrib(root, "LaunchBone");
		mPrimary = FXmlElementExtensions.GetAttrib(root, "Primary", true);
		return true;
	}
}

public class FAnimTagPowerEndEffect : FAnimTag
{
	protected string mBone;
	protected bool mPrimary;
	protected bool mFinishTargetEffectsOnRemove;

	public FAnimTagPowerEndEffect() : base(AnimTagTypes.PowerEndEffect)
	{
	}

	public string Bone { get { return mBone; } }
	public override bool Primary { get { return mPrimary; } }
	public bool FinishTargetEffectsOnRemove { get { return mFinishTargetEffectsOnRemove; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mBone = FXmlElementExtensions.GetAttrib(root, "Bone");
		mPrimary = FXmlElementExtensions.GetAttrib(root, "Primary", true);
		// Both Primary and FinishTargetEffectsOnRemove default to true when their attributes are
		// absent.
		mFinishTargetEffectsOnRemove = FXmlElementExtensions.GetAttrib(root, "FinishTargetEffectsOnRemove", true);
		return true;
	}
}

public class FAnimTagReact : FAnimTag
{
	protected string mName = string.Empty;
	protected bool mStart = true;

	public FAnimTagReact() : base(AnimTagTypes.React)
	{
	}

	public string Name { get { return mName; } }
	public bool Start { get { return mStart; } }
	/// <summary>
	/// End is derived from Start and has no stored value of its own, so a React tag is always
	/// exactly one of start or end.
	/// </summary>
	public bool End { get { return !mStart; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mName = FXmlElementExtensions.GetAttrib(root, "Name", mName);
		mStart = FXmlElementExtensions.GetAttrib(root, "Start", mStart);
		return true;
	}
}

public class FAnimTagWork : FAnimTag
{
	protected string mLaunchBone;
	protected bool mPrimary;

	public FAnimTagWork() : base(AnimTagTypes.Work)
	{
	}

	public string LaunchBone { get { return mLaunchBone; } }
	public override bool Primary { get { return mPrimary; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mLaunchBone = FXmlElementExtensions.GetAttrib(root, "LaunchBone");
		mPrimary = FXmlElementExtensions.GetAttrib(root, "Primary", true);
		return true;
	}
}

public class FAnimTagAttack : FAnimTag
{
	public FAnimTagAttack() : base(AnimTagTypes.Attack)
	{
	}

	public string LaunchBone { get; protected set; }
	/// <summary>
	/// AttackInfo is assigned only when an AttackInfo child element exists; otherwise it keeps its
	/// previous value, which is null on a new tag.
	/// </summary>
	public FAttackInfo AttackInfo { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		LaunchBone = FXmlElementExtensions.GetAttrib(root, "LaunchBone", LaunchBone);
		XmlElement attackInfo = FXmlElementExtensions.GetChild(root, "AttackInfo");
		if (attackInfo != null)
			AttackInfo = FAttackInfo.CreateFromXml(attackInfo);
		return true;
	}
}

public class FAnimTagFakeAttack : FAnimTag
{
	public FAnimTagFakeAttack() : base(AnimTagTypes.FakeAttack)
	{
	}

	public string LaunchBone { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		LaunchBone = FXmlElementExtensions.GetAttrib(root, "LaunchBone", LaunchBone);
		return true;
	}
}

public class FAnimTagHeal : FAnimTag
{
	public FAnimTagHeal() : base(AnimTagTypes.Heal)
	{
	}

	public string LaunchBone { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		LaunchBone = FXmlElementExtensions.GetAttrib(root, "LaunchBone", LaunchBone);
		return true;
	}
}

public class FAnimTagFootstep : FAnimTag
{
	protected string mBone;
	protected Fix64 mWarnDistance;
	protected Fix64 mStompDistance;

	public FAnimTagFootstep() : base(AnimTagTypes.Footstep)
	{
	}

	public string Bone { get { return mBone; } }
	public Fix64 WarnDistance { get { return mWarnDistance; } }
	public Fix64 StompDistance { get { return mStompDistance; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mBone = FXmlElementExtensions.GetAttrib(root, "Bone");
		// These are fixed-point defaults: WarnDistance falls back to Fix64.One and StompDistance
		// to Fix64.Half when the attributes are absent.
		mWarnDistance = FXmlElementExtensionsCoreUtilTypes.GetAttrib(root, "WarnDistance", Fix64.One);
		mStompDistance = FXmlElementExtensionsCoreUtilTypes.GetAttrib(root, "StompDistance", Fix64.Half);
		return true;
	}
}

/// <summary>
/// Holds the OnTarget flag shared by the three detach tags; each subclass's LoadXml calls this one
/// first, so OnTarget is read before its own fields.
/// </summary>
public class FAnimTagDetachSkinnedAttachmentBase : FAnimTag
{
	public bool OnTarget;

	public FAnimTagDetachSkinnedAttachmentBase(AnimTagTypes tagType) : base(tagType)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		OnTarget = FXmlElementExtensions.GetAttrib(root, "OnTarget", OnTarget);
		return true;
	}
}

public class FAnimTagDetachSkinnedAttachment : FAnimTagDetachSkinnedAttachmentBase
{
	protected string mName;

	public FAnimTagDetachSkinnedAttachment() : base(AnimTagTypes.DetachSkinnedAttachment)
	{
	}

	public string Name { get { return mName; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mName = FXmlElementExtensions.GetAttrib(root, "Name");
		return true;
	}
}

public class FAnimTagDetachSkinnedAttachmentsByTag : FAnimTagDetachSkinnedAttachmentBase
{
	protected List<string> mTagNames = new List<string>();

	public FAnimTagDetachSkinnedAttachmentsByTag() : base(AnimTagTypes.DetachSkinnedAttachmentsByTag)
	{
	}

	public List<string> TagNames { get { return mTagNames; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		// A tag name can come from the Name attribute and from any number of child Tag elements,
		// and empty names are skipped. The list is never cleared here, so a second LoadXml call
		// appends to the names already present.
		string tagName = FXmlElementExtensions.GetAttrib(root, "Name");
		if (!string.IsNullOrEmpty(tagName))
			mTagNames.Add(tagName);
		foreach (XmlElement child in FXmlElementExtensions.Elements(root, (string)null))
		{
			if (child.Name == "Tag")
			{
				tagName = FXmlElementExtensions.GetAttrib(child, "Name");
				if (!string.IsNullOrEmpty(tagName))
					mTagNames.Add(tagName);
			}
		}
		return true;
	}
}

public class FAnimTagDetachSkinnedAttachments : FAnimTagDetachSkinnedAttachmentBase
{
	/// <summary>
	/// -1 is the value used when the Count attribute is absent.
	/// </summary>
	public int Count = -1;

	public FAnimTagDetachSkinnedAttachments() : base(AnimTagTypes.DetachSkinnedAttachments)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		Count = FXmlElementExtensions.GetAttrib(root, "Count", Count);
		return true;
	}
}

public class FAnimTagTargetAnimation : FAnimTag
{
	protected string mAnimation;

	public FAnimTagTargetAnimation() : base(AnimTagTypes.TargetAnimation)
	{
	}

	public string Animation { get { return mAnimation; } }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		mAnimation = FXmlElementExtensions.GetAttrib(root, "Animation");
		return true;
	}
}

public class FAnimTagLaunchProjectile : FAnimTag
{
	public FAnimTagLaunchProjectile() : base(AnimTagTypes.LaunchProjectile)
	{
	}

	public string LaunchBone { get; protected set; }
	public string OnLandedEvent { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		LaunchBone = FXmlElementExtensions.GetAttrib(root, "LaunchBone");
		OnLandedEvent = FXmlElementExtensions.GetAttrib(root, "OnLandedEvent");
		return true;
	}
}

public class FAnimTagSequence : FAnimTag
{
	public FAnimTagSequence() : base(AnimTagTypes.Sequence)
	{
	}

	public string Name { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		Name = FXmlElementExtensions.GetAttrib(root, "Name");
		return true;
	}
}

public class FAnimTagBlock : FAnimTag
{
	public bool Unblock;
	public bool DisableProjectileEarlyExit;
	public bool DisableAttackEarlyExit;
	public float FixedDelay;

	public FAnimTagBlock() : base(AnimTagTypes.Block)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		Unblock = FXmlElementExtensions.GetAttrib(root, "Unblock", Unblock);
		FixedDelay = FXmlElementExtensions.GetAttrib(root, "FixedDelay", FixedDelay);
		DisableProjectileEarlyExit = FXmlElementExtensions.GetAttrib(root, "DisableProjectileEarlyExit", DisableProjectileEarlyExit);
		DisableAttackEarlyExit = FXmlElementExtensions.GetAttrib(root, "DisableAttackEarlyExit", DisableAttackEarlyExit);
		return true;
	}
}

public class FAnimTagEquip : FAnimTag
{
	public FAnimTagEquip() : base(AnimTagTypes.Equip)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		return true;
	}
}

public class FAnimTagEnableCollider : FAnimTag
{
	public FAnimTagEnableCollider() : base(AnimTagTypes.EnableCollider)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		return true;
	}
}

public class FAnimTagDisableCollider : FAnimTag
{
	public FAnimTagDisableCollider() : base(AnimTagTypes.DisableCollider)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		return true;
	}
}

public class FAnimTagEndAction : FAnimTag
{
	public FAnimTagEndAction() : base(AnimTagTypes.EndAction)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		return true;
	}
}

public class FAnimTagDropGear : FAnimTag
{
	public FixVector3 DropOffset;
	public FixVector3 DropForce;
	public FixVector3 DropAngularVelocity;

	public FAnimTagDropGear() : base(AnimTagTypes.DropGear)
	{
		DropOffset = FixVector3.zero;
		DropForce = FixVector3.zero;
		DropAngularVelocity = FixVector3.zero;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		// XmlElement.GetAttribute returns an empty string for a missing attribute, so Split yields
		// one part, the Length == 3 checks fail, and the vector keeps its constructor value of
		// zero.
		string[] offsetParts = root.GetAttribute("DropOffset").Split(',');
		string[] forceParts = root.GetAttribute("DropForce").Split(',');
		string[] angularParts = root.GetAttribute("DropAngularVelocity").Split(',');
		if (offsetParts.Length == 3)
		{
			// Components must be exactly three comma-separated numbers, such as "0,1.5,0". Parsing
			// uses the invariant culture, so the decimal point is always '.', and float.Parse
			// throws on a malformed part.
			DropOffset.SetFloat(
				float.Parse(offsetParts[0], CultureInfo.InvariantCulture),
				float.Parse(offsetParts[1], CultureInfo.InvariantCulture),
				float.Parse(offsetParts[2], CultureInfo.InvariantCulture));
		}
		if (forceParts.Length == 3)
		{
			DropForce.SetFloat(
				float.Parse(forceParts[0], CultureInfo.InvariantCulture),
				float.Parse(forceParts[1], CultureInfo.InvariantCulture),
				float.Parse(forceParts[2], CultureInfo.InvariantCulture));
		}
		if (angularParts.Length == 3)
		{
			DropAngularVelocity.SetFloat(
				float.Parse(angularParts[0], CultureInfo.InvariantCulture),
				float.Parse(angularParts[1], CultureInfo.InvariantCulture),
				float.Parse(angularParts[2], CultureInfo.InvariantCulture));
		}
		return true;
	}
}

public class FAnimTagBeginComboWindow : FAnimTag
{
	public FAnimTagBeginComboWindow() : base(AnimTagTypes.BeginComboWindow)
	{
		// The animation name starts as an empty string, not null, and that value is passed as the
		// fallback when the Animation attribute is read.
		Animation = string.Empty;
	}

	public string Animation { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		Animation = FXmlElementExtensions.GetAttrib(root, "Animation", Animation);
		return true;
	}
}

public class FAnimTagEndComboWindow : FAnimTag
{
	public FAnimTagEndComboWindow() : base(AnimTagTypes.EndComboWindow)
	{
		Animation = string.Empty;
	}

	public string Animation { get; protected set; }

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		Animation = FXmlElementExtensions.GetAttrib(root, "Animation", Animation);
		return true;
	}
}
