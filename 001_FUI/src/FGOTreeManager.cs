/*
 * Builds composite GameObjects from named recipes: each recipe is a delegate registered with
 * Define that calls the static helpers here (Base, the attachment helpers, Anchor, CanonicalSize,
 * colour, material and texture replacement, AnimDef). Build resets the shared static fields, runs
 * the recipe so the helpers fill mTempTreeInstance and queue replacements and colours, then
 * applies the queued work, starts an animation and clears the statics again. EnumerateObject runs
 * the same recipe with mEnumerationMode on, so the helpers only record prefab names and anim defs
 * and build nothing. Because all of this state is static, a build started inside a recipe would
 * overwrite the outer build's state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public partial class FGOTreeManager
{
	/// <summary>
	/// Recipes by name; Define adds to it and GetBuilder, Build and EnumerateObject read from it.
	/// </summary>
	public static Dictionary<string, FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();
	/// <summary>
	/// The instance being filled by the running recipe. Build creates it, and sets it back to null
	/// both on success and on failure, so the helpers only work while a recipe runs.
	/// </summary>
	public static FGOTreeInstance mTempTreeInstance = null;
	public static string mDefaultMeshName = null;
	public static string mBaseSlotName = null;
	/// <summary>
	/// When set, Anchor, CanonicalSize, AnimDef and the colour helpers do nothing, and the *OrBase
	/// helpers attach to the existing base instead of creating one.
	/// </summary>
	public static bool mAttachmentPhase = false;
	public static Vector3 mPosition = new Vector3();
	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();
	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();
	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();
	public static Dictionary<GameObject, string> mSlotPerGameObject = new Dictionary<GameObject, string>();
	public static FGOTreeItemInterface mTempItem = null;
	public static FRandom mTempItemRandom = null;
	private static Dictionary<string, bool> LOD1Status = new Dictionary<string, bool>();
	/// <summary>
	/// While true, each helper returns early (mostly with null) after recording what it would load
	/// into the two sets below.
	/// </summary>
	protected static bool mEnumerationMode = false;
	public static HashSet<string> mEnumeratedPrefabs = new HashSet<string>();
	public static HashSet<FAnimDef> mEnumeratedAnimDefs = new HashSet<FAnimDef>();

	static FGOTreeManager()
	{
		// Every static method marked [GOTreeInit] in any part of this partial class is invoked
		// once here, which is how the recipe files register their Define calls. GetMethods returns
		// methods in no guaranteed order, so init methods must not depend on each other.
		MethodInfo[] methods = typeof(FGOTreeManager).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		foreach (MethodInfo currentMethod in methods)
		{
			object[] attribs = currentMethod.GetCustomAttributes(typeof(GOTreeInit), false);
			if (attribs.Length > 0)
			{
				currentMethod.Invoke(null, null);
			}
		}
	}
	
	public static void EnumerateObject(string name, ref HashSet<string> prefabs, ref HashSet<FAnimDef> anims)
	{
		if (!mBuilders.ContainsKey(name))
		{
			return;
		}
		FGOTreeBuilder b = mBuilders[name];
		if (b == null || b.BuildMethod == null)
		{
			return;
		}
		try
		{
			// Sets are cleared before and after use so one enumeration's results never leak into
			// the next; the catch path resets the same state so a throwing recipe cannot leave
			// enumeration mode switched on.
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
			mEnumerationMode = true;
			FGOTreeEnumerationItem enumItem = new FGOTreeEnumerationItem();
			enumItem.CrystalVanityID = 0;
			enumItem.HarvestStage = string.Empty;
			enumItem.Relationship = Relationship.Player;
			b.BuildMethod(enumItem);
			prefabs.UnionWith(mEnumeratedPrefabs);
			anims.UnionWith(mEnumeratedAnimDefs);
			mEnumerationMode = false;
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			mEnumerationMode = false;
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
		}
	}

	/// <summary>
	/// A second Define with a name already registered is ignored, so the first registration wins.
	/// </summary>
	public static void Define(string name, FGOTreeBuilder.BuildMethodDelegate buildMethod)
	{
		if (mBuilders.Get(name) != null)
		{
			return;
		}
		mBuilders.Add(name, new FGOTreeBuilder(buildMethod));
	}

	public static FGOTreeBuilder GetBuilder(string name)
	{
		FGOTreeBuilder b = mBuilders.Get(name);
		if (b == null)
		{
		}
		return b;
	}

	public static GameObject Base(string name, bool mirrorX = false, string attachToMeshName = null)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(name);
			return null;
		}
		bool eightBitMode = false;
		if (!eightBitMode)
		{
			mTempTreeInstance.BasePrefab = FUtil.LoadPrefab(name);
		}
		if (mTempTreeInstance.BasePrefab == null)
		{
			throw new Exception("Can't build GOTree with missing prefab: "+name);
		}
		// Create holder
		if (mirrorX)
		{
			// Mirroring uses an empty holder at mPosition with the clone as its child; the clone's
			// x scale is negated, e.g. (1, 1, 1) becomes (-1, 1, 1). Base is the holder,
			// NonHolderBase is the flipped clone, so attachments added later sit inside the
			// mirrored object.
			mTempTreeInstance.Base = new GameObject();
			mTempTreeInstance.Base.transform.position = mPosition;
			GameObject tbase = mTempTreeInstance.BasePrefab.Clone();
			tbase.transform.parent = mTempTreeInstance.Base.transform;
			mTempTreeInstance.Base.name = tbase.name + " holder";
			mTempTreeInstance.NonHolderBase = tbase;
			Vector3 tScale = tbase.transform.localScale;
			tbase.transform.localScale = new Vector3(-tScale.x, tScale.y, tScale.z);
			tbase.transform.localPosition = Vector3.zero;
		}
		else
		{
			mTempTreeInstance.Base = mTempTreeInstance.BasePrefab.Clone(mPosition);
			mTempTreeInstance.NonHolderBase = mTempTreeInstance.Base;
		}
		// Record child mesh name
		SkinnedMeshRenderer smr = mTempTreeInstance.BasePrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName);
		if (smr != null)
		{
			mDefaultMeshName = smr.name;
		}
		return mTempTreeInstance.Base;
	}

	public static void ReplaceTexture(string oldTexture, string newTexture)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject root = mTempTreeInstance.Base;
		// Root is whatever Base holds at call time; if it is still null, Build later falls back to
		// NonHolderBase. The replacement itself is only applied after the recipe returns.
		mTempReplaceTextures.Add(new FReplaceTextureEntry(root, oldTexture, newTexture));
	}

	public static void ReplaceMaterial(string oldMaterial, string newMaterial)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject root = mTempTreeInstance.Base;
		mTempReplaceMaterials.Add(new FReplaceMaterialEntry(root, oldMaterial, newMaterial));
	}

	public static GameObject Attachment(string attachPointName, string attachmentName)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		// Attaches to the unmirrored-handle clone, not the holder, so a mirrored base also mirrors
		// its attachments.
		return mTempTreeInstance.NonHolderBase.AddAttachment(attachPointName, attachmentName, mTempTreeInstance.BasePrefab, false);
	}

	public static GameObject AttachmentOrBase(string attachPointName, string attachmentName)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		if (mAttachmentPhase)
		{
			return Attachment(attachPointName, attachmentName);
		}
		else
		{
			return Base(attachmentName);
		}
	}

	public static GameObject SkinnedAttachmentOrBase(string attachmentName, string attachToMeshName = null)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		if (mAttachmentPhase)
		{
			return SkinnedAttachment(attachmentName, attachToMeshName);
		}
		return Base(attachmentName, false, attachToMeshName);
	}

	public static GameObject SkinnedAttachment(string attachmentName, string attachToMeshName, params string[] tags)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		// A null mesh name falls back to the one recorded by Base, so Base must have run earlier
		// in the build.
		if (attachToMeshName == null)
		{
			attachToMeshName = mDefaultMeshName;
		}
		GameObject attachment = mTempTreeInstance.NonHolderBase.AddSkinnedAttachment(attachmentName, attachToMeshName);
		if (attachment == null)
		{
			return null;
		}
		if (tags != null)
		{
			foreach (string tag in tags)
			{
				attachment.AddSkinnedAttachmentTag(tag);
			}
			// Only the first tag is mapped to the mesh name in the base's FSlotBoneNames, and only
			// when FCoreUtil.Valid accepts that name; the remaining tags are only added to the
			// attachment.
			if (FCoreUtil.Valid(attachToMeshName) && tags.Length > 0)
			{
				string tag = tags[0];
				FSlotBoneNames slotBoneNames = mTempTreeInstance.NonHolderBase.GetOrCreateComponent<FSlotBoneNames>();
				if (slotBoneNames != null)
				{
					slotBoneNames.AddSlotMeshName(tag, attachToMeshName);
				}
			}
		}
		return attachment;
	}

	public static GameObject SlotBoneNames(string slotName, params string[] boneNameList)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		FSlotBoneNames sbn = mTempTreeInstance.Base.GetOrCreateComponent<FSlotBoneNames>();
		if (sbn != null)
		{
			sbn.AddSlotInfo(slotName, boneNameList);
		}
		return null;
	}

	public static void Anchor(float x, float y, float z)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		// The stored offset is the negation of the arguments: Anchor(-0.2, 2.8, 0.17) stores (0.2,
		// -2.8, -0.17).
		mTempTreeInstance.AnchorOffset = new Vector3(-x, -y, -z);
	}

	public static void CanonicalSize(float x, float y, float z)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTreeInstance.CanonicalSize = new Vector3(x, y, z);
	}

	public static void TransformColor1(Color color, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTransformColors.Add(new FTransformColorEntry(1, color, root));
	}

	public static void TransformColor2(Color color, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTransformColors.Add(new FTransformColorEntry(2, color, root));
	}

	public static void TransformColor3(Color color, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTransformColors.Add(new FTransformColorEntry(3, color, root));
	}

	public static void TransformColor1(string hexColor, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		TransformColor1(GetColorByNameOrHex(hexColor), root);
	}

	public static void TransformColor2(string hexColor, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		TransformColor2(GetColorByNameOrHex(hexColor), root);
	}

	public static void TransformColor3(string hexColor, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		TransformColor3(GetColorByNameOrHex(hexColor), root);
	}

	public static Color GetColorByNameOrHex(string str)
	{
		if (mEnumerationMode)
		{
			return Color.clear;
		}
		return FUtil.ColorFromHex(str);
	}

	public static void AnimDef(string animDefName)
	{
		if (mEnumerationMode)
		{
			FAnimDef ad = FAnimDefManager.GetAnimDef(animDefName);
			if (ad != null)
			{
				mEnumeratedAnimDefs.Add(ad);
			}
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTreeInstance.AnimDef = FAnimDefManager.GetAnimDef(animDefName);
	}

	public static void ScaleRelative(float scale)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject obj = mTempTreeInstance.Base;
		Vector3 compScale = obj.transform.localScale;
		// Multiplies the current scale of Base (the holder when mirrored), so ScaleRelative(2) on
		// (1, 1, 1) gives (2, 2, 2) and repeated calls compound.
		obj.transform.localScale = scale * compScale;
	}

	public static void ScaleAbsolute(float scale)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject obj = mTempTreeInstance.Base;
		// Overwrites the scale of Base outright; under mirroring this is the holder, so the
		// clone's negated x survives.
		obj.transform.localScale = new Vector3(scale, scale, scale);
	}

	public static FGOTreeInstance Build(string name, FGOTreeItemInterface item, FRandom random, Vector3 position = new Vector3(), int playAnimType = 0, float startAnimTimeNormalized = 0f)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		FGOTreeBuilder builder = GetBuilder(name);
		if (builder == null)
		{
			return null;
		}
		return Build(builder, item, random, position, playAnimType, startAnimTimeNormalized);
	}

	protected static FGOTreeInstance Build(FGOTreeBuilder builder, FGOTreeItemInterface item, FRandom random, Vector3 position = new Vector3(), int playAnimType = 0, float startAnimTimeNormalized = 0f)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		mTempTreeInstance = new FGOTreeInstance();
		mAttachmentPhase = false;
		mDefaultMeshName = null;
		mTempItem = item;
		int randomizer = -1;
		if (item != null)
		{
			randomizer = mTempItem.Randomizer;
		}
		// With no item the seed is -1, so RandomString picks follow one fixed sequence for
		// item-less builds.
		mTempItemRandom = new FRandom(randomizer);
		mPosition = position;
		mBaseSlotName = null;
		try
		{
			builder.BuildMethod(mTempItem);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			if (mTempTreeInstance != null && mTempTreeInstance.Base != null)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(mTempTreeInstance.Base);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(mTempTreeInstance.Base);
				}
			}
			mTempReplaceMaterials.Clear();
			mTempReplaceTextures.Clear();
			mTempTransformColors.Clear();
			mTempTreeInstance = null;
			mTempItem = null;
			mTempItemRandom = null;
			mDefaultMeshName = null;
			mBaseSlotName = null;
			mAttachmentPhase = false;
			mSlotPerGameObject.Clear();
			return null;
		}
		FGOTreeInstance retInstance = mTempTreeInstance;
		if (retInstance != null && retInstance.Base != null)
		{
			retInstance.NonHolderBase.AddTrailScalerRecursive();
			GameObject baseObj = mTempTreeInstance.NonHolderBase;
			if (Application.isPlaying)
			{
				PelmeVioUtil.ExecuteAtEndOfFrame(() =>
				{
					GameObject pRoot = baseObj;
					pRoot.ResetParticleSystemsRecursive(false);
				});
			}
			// Queued work is applied in a fixed order: material replacements, then texture
			// replacements, then colours. Each list is cleared after use so entries never carry
			// into the next build.
			foreach (FReplaceMaterialEntry entry in mTempReplaceMaterials)
			{
				GameObject root = entry.Root;
				if (root == null)
				{
					root = mTempTreeInstance.NonHolderBase;
				}
				root.ReplaceMaterialRecursive(entry.OldMaterial, entry.NewMaterial);
			}
			mTempReplaceMaterials.Clear();
			foreach (FReplaceTextureEntry entry in mTempReplaceTextures)
			{
				GameObject root = entry.Root;
				if (root == null)
				{
					root = mTempTreeInstance.NonHolderBase;
				}
				root.ReplaceTextureRecursive(entry.OldTexture, entry.NewTexture);
			}
			mTempReplaceTextures.Clear();
			foreach (FTransformColorEntry entry in mTempTransformColors)
			{
				string colorProp;
				// Index 1, 2 or 3 selects the property suffix; any other index is skipped. For
				// TransformColor2(c) the code sets "_Xform2" on materials during play and always
				// broadcasts "SetXform2" with c to components that handle it.
				switch (entry.TransformIndex)
				{
					case 1:
					{
						colorProp = "Xform1";
						break;
					}
					case 2:
					{
						colorProp = "Xform2";
						break;
					}
					case 3:
					{
						colorProp = "Xform3";
						break;
					}
					default:
					{
						continue;
					}
				}
				GameObject root = entry.Root;
				if (root == null)
				{
					root = mTempTreeInstance.NonHolderBase;
				}
				if (Application.isPlaying)
				{
					root.SetMaterialColorRecursive("_" + colorProp, entry.TransformColor);
				}
				root.BroadcastMessage("Set" + colorProp, entry.TransformColor, SendMessageOptions.DontRequireReceiver);
			}
			mTempTransformColors.Clear();
			if (mTempTreeInstance.AnimDef != null)
			{
				// Picks an anim entry for playAnimType, falling back to type 0 if none matches.
				// Sampling every Animation applies the first pose at once; when the def has no
				// "Summon" anim and the game is running, the same anim is started again at end of
				// frame.
				bool hasSummon = mTempTreeInstance.AnimDef.HasAnim(FAnimDefManager.GetAnimTypeID("Summon"));
				FAnimEntry ae = mTempTreeInstance.AnimDef.SelectForType(playAnimType, random);
				if (ae == null && playAnimType != 0)
				{
					// If there is no matching type fallback
					ae = mTempTreeInstance.AnimDef.SelectForType(0, random);
				}
				if (ae != null)
				{
					mTempTreeInstance.NonHolderBase.PlayAnimRecursive(ae.Name, 1f, false, startAnimTimeNormalized);
					Animation[] anims = mTempTreeInstance.NonHolderBase.GetComponentsInChildren<Animation>();
					foreach (var anim in anims)
					{
						anim.Sample();
					}
					if (!hasSummon && Application.isPlaying)
					{
						FPluginRelay.Instance.StartCoroutine(PlayAnimAtEndOfFrame(mTempTreeInstance.NonHolderBase, ae.Name, startAnimTimeNormalized));
					}
				}
			}
		}
		else
		{
		}
		mTempTreeInstance = null;
		mTempItem = null;
		mTempItemRandom = null;
		mDefaultMeshName = null;
		mBaseSlotName = null;
		mAttachmentPhase = false;
		mSlotPerGameObject.Clear();
		return retInstance;
	}

	public static IEnumerator PlayAnimAtEndOfFrame(GameObject target, string anim, float startAnimTimeNormalized)
	{
		// The target may have been destroyed before the frame ends, so it is checked after the
		// wait.
		yield return new WaitForEndOfFrame();
		if (target != null)
		{
			target.PlayAnimRecursive(anim, 1f, false, startAnimTimeNormalized);
		}
	}

	public static string RandomString(params string[] strings)
	{
		// Outside a build there is no random source, so an empty string is returned.
		if (mTempItemRandom == null)
		{
			return string.Empty;
		}
		int num = mTempItemRandom.RangeInt(0, strings.Length - 1);
		return strings[num];
	}

	public static string VariationString(params string[] strings)
	{
		// Variation is completely predetermined per item and stable under all circumstances.
		int randomizer = 0;
		if (mTempItem != null)
		{
			randomizer = mTempItem.Randomizer;
			if (randomizer < 0)
			{
				// Can't use negative numbers
				randomizer = -randomizer;
			}
		}
		// Needs at least one string, since the modulo divides by strings.Length. Example:
		// randomizer -7 becomes 7, and with three strings 7 % 3 = 1 selects strings[1]; the same
		// item always gets the same pick.
		int ind = randomizer % strings.Length;
		return strings[ind];
	}
}
