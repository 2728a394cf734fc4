/*
 * Registers recipes for champion and juggernaut body parts, run once by the static constructor
 * through the [GOTreeInit] marker. Each recipe loads one prefab, either as the base of a new tree
 * or as a skinned attachment onto an existing base, then records a canonical size and an anchor.
 * Champion parts attach to the "torso_LP001" mesh and juggernaut parts to
 * "Juggernaut001_Torso001". Size and anchor only take effect when the part is the base, because
 * both helpers return early in the attachment phase.
 */
using UnityEngine;

public partial class FGOTreeManager
{
	/// <summary>
	/// Found and invoked by reflection from the static constructor; nothing calls it directly.
	/// </summary>
	[GOTreeInit]
	public static void InitParts()
	{
		// Torsos
		Define("ChampionBody001", item =>
		{
			// Outside the attachment phase this calls Base with the mesh name, which loads the
			// prefab and records the default mesh. In the attachment phase it skins the prefab
			// onto that mesh of the current base. During enumeration it only records the prefab
			// path.
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBody001", "torso_LP001");
			// Stored unchanged on the instance, e.g. (2.7, 3.9, 2.4) here; ignored in the
			// attachment phase and during enumeration.
			CanonicalSize(2.7f, 3.9f, 2.4f);
			// Anchor negates its arguments, so this stores AnchorOffset (0.2, -2.8, -0.17).
			Anchor(-0.2f, 2.8f, 0.17f);
		});
		// Bodies 002 to 004 repeat the size and anchor of 001 and differ only in the prefab they
		// load.
		Define("ChampionBody002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBody002", "torso_LP001");
			CanonicalSize(2.7f, 3.9f, 2.4f);
			Anchor(-0.2f, 2.8f, 0.17f);
		});
		Define("ChampionBody003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBody003", "torso_LP001");
			CanonicalSize(2.7f, 3.9f, 2.4f);
			Anchor(-0.2f, 2.8f, 0.17f);
		});
		Define("ChampionBody004", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBody004", "torso_LP001");
			CanonicalSize(2.7f, 3.9f, 2.4f);
			Anchor(-0.2f, 2.8f, 0.17f);
		});
		// Heads
		Define("ChampionHead001", item =>
		{
			// Heads also attach to the torso mesh rather than to a head mesh of their own.
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionHead001", "torso_LP001");
			CanonicalSize(1.2f, 1.2f, 1.2f);
			Anchor(-0.1f, 1.9f, 0.3f);
		});
		Define("ChampionHead002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionHead002", "torso_LP001");
			CanonicalSize(1.2f, 1.2f, 1.2f);
			// Same size as head 001 but a higher anchor: the stored offset is (0.1, -2.5, -0.3)
			// against (0.1, -1.9, -0.3).
			Anchor(-0.1f, 2.5f, 0.3f);
		});
		// Legs
		Define("ChampionLegs001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionLegs001", "torso_LP001");
			CanonicalSize(3f, 4f, 2.5f);
			// A zero x argument leaves the stored x offset at 0: AnchorOffset becomes (0, -1,
			// -0.17).
			Anchor(0f, 1f, 0.17f);
		});
		// Arms right
		Define("ChampionArmRightEmpty", item =>
		{
			// Right-arm parts use positive x anchors, so their stored x offsets are negative, e.g.
			// (-0.5, -1.3, -0.17) here.
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightEmpty", "torso_LP001");
			CanonicalSize(1.8f, 2.6f, 1.6f);
			Anchor(0.5f, 1.3f, 0.17f);
		});
		Define("ChampionArmRightPistol001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightPistol001", "torso_LP001");
			CanonicalSize(2.58f, 3.75f, 2.3f);
			// Zero z argument, so this part's offset is (-1.5, -1.8, 0).
			Anchor(1.5f, 1.8f, 0f);
		});
		Define("ChampionArmRightRifle001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightRifle001", "torso_LP001");
			CanonicalSize(1.8f, 2.6f, 1.6f);
			Anchor(1.8f, 1.2f, 0.27f);
		});
		Define("ChampionArmRightRifle002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightRifle002", "torso_LP001");
			CanonicalSize(1.8f, 2.6f, 1.6f);
			Anchor(1.8f, 1.6f, 0.27f);
		});
		Define("ChampionArmRightRifle003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightRifle003", "torso_LP001");
			CanonicalSize(1.8f, 2.6f, 1.6f);
			Anchor(2f, 1.5f, 0.27f);
		});
		Define("ChampionArmRightRifle004", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightRifle004", "torso_LP001");
			CanonicalSize(1.8f, 2.6f, 1.6f);
			Anchor(2f, 1.2f, 0.27f);
		});
		Define("ChampionArmRightMinigun001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightMinigun001", "torso_LP001");
			CanonicalSize(3.5f, 4.5f, 3.25f);
			Anchor(2.2f, 1.5f, 0.27f);
		});
		Define("ChampionArmRightBeamCannon001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightBeamCannon001", "torso_LP001");
			CanonicalSize(3.5f, 4.5f, 3.25f);
			Anchor(2.2f, 1.5f, 0.17f);
		});
		Define("ChampionArmRightSword001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightSword001", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			// The first two right swords use a large z argument, giving an offset z of -5.5, and a
			// negative x, giving an offset x of +1.8.
			Anchor(-1.8f, 4.2f, 5.5f);
		});
		Define("ChampionArmRightSword002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightSword002", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(-1.6f, 3.7f, 5.5f);
		});
		Define("ChampionArmRightSword003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightSword003", "torso_LP001");
			// Queues a material swap inside the new tree; Build applies it after this recipe
			// returns, before textures and colours. The same swap appears in the matching left-arm
			// recipe.
			ReplaceMaterial("champ_arm_yellow", "Prefabs/BuilderChampion/ChampArms.Arms001.Standard.Thefian");
			CanonicalSize(3f, 4.3f, 2.64f);
			// Later swords (003 to 006) use z 2 instead of 5.5, so the stored offset z is -2.
			Anchor(0.5f, 2.7f, 2f);
		});
		Define("ChampionArmRightSword004", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightSword004", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(0.3f, 2.8f, 2f);
		});
		Define("ChampionArmRightSword005", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightSword005", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(0.3f, 2.8f, 2f);
		});
		Define("ChampionArmRightSword006", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightSword006", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(0.3f, 2.8f, 2f);
		});
		Define("ChampionArmRightPiston001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightPiston001", "torso_LP001");
			CanonicalSize(3.75f, 5.35f, 3.34f);
			// Piston and drill parts share the larger size (3.75, 5.35, 3.34) for both sides.
			Anchor(1f, 2.75f, 0f);
		});
		Define("ChampionArmRightDrill001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmRightDrill001", "torso_LP001");
			CanonicalSize(3.75f, 5.35f, 3.34f);
			Anchor(1.5f, 2f, 0f);
		});

		// Arms left
		Define("ChampionArmLeftEmpty", item =>
		{
			// Left-arm parts mirror the right-arm x sign: Anchor(-0.5, ...) stores x offset +0.5.
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftEmpty", "torso_LP001");
			CanonicalSize(1.8f, 2.6f, 1.6f);
			Anchor(-0.5f, 1.3f, 0.17f);
		});
		Define("ChampionArmLeftPistol001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftPistol001", "torso_LP001");
			CanonicalSize(2.58f, 3.75f, 2.3f);
			Anchor(-1.25f, 1.8f, 0f);
		});
		Define("ChampionArmLeftSword001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftSword001", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			// Stored offset here is (4.3, -4, -5.5); 002 differs only in y (3.7).
			Anchor(-4.3f, 4f, 5.5f);
		});
		Define("ChampionArmLeftSword002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftSword002", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(-4.3f, 3.7f, 5.5f);
		});
		Define("ChampionArmLeftSword003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftSword003", "torso_LP001");
			// Same material swap as the right sword 003 recipe.
			ReplaceMaterial("champ_arm_yellow", "Prefabs/BuilderChampion/ChampArms.Arms001.Standard.Thefian");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(-2.4f, 2.8f, 2f);
		});
		Define("ChampionArmLeftSword004", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftSword004", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(-2.5f, 2.8f, 2f);
		});
		Define("ChampionArmLeftSword005", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftSword005", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(-2.5f, 2.8f, 2f);
		});
		Define("ChampionArmLeftSword006", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftSword006", "torso_LP001");
			CanonicalSize(3f, 4.3f, 2.64f);
			Anchor(-2.5f, 2.8f, 2f);
		});
		Define("ChampionArmLeftPiston001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftPiston001", "torso_LP001");
			CanonicalSize(3.75f, 5.35f, 3.34f);
			Anchor(-1f, 2.75f, 0f);
		});
		Define("ChampionArmLeftDrill001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftDrill001", "torso_LP001");
			CanonicalSize(3.75f, 5.35f, 3.34f);
			Anchor(-1.2f, 1.8f, 0f);
		});
		Define("ChampionArmLeftDeflector001", item =>
		{
			// Registered under a Deflector name while loading the LeftShield001 prefab, so
			// enumeration reports the Shield001 path for this name.
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionArmLeftShield001", "torso_LP001");
			CanonicalSize(3.75f, 4.2f, 3.5f);
			Anchor(-2f, 2f, 0.17f);
		});

		// Back things
		Define("ChampionBackRightGrenade001", item =>
		{
			// Back parts keep the torso mesh target and use higher y anchors than arms, e.g.
			// offset y -3.4 here.
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackRightGrenade001", "torso_LP001");
			CanonicalSize(2.25f, 3.3f, 2f);
			Anchor(0.1f, 3.4f, 0.17f);
		});
		Define("ChampionBackLeftGrenade001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackLeftGrenade001", "torso_LP001");
			CanonicalSize(2.25f, 3.3f, 2f);
			Anchor(-0.8f, 3.4f, 0.17f);
		});
		Define("ChampionBackRightAmmoBox001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackRightAmmoBox001", "torso_LP001");
			CanonicalSize(2.75f, 3.3f, 2f);
			Anchor(0.3f, 3.5f, 0.17f);
		});
		Define("ChampionBackRightMissile001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackRightMissile001", "torso_LP001");
			CanonicalSize(1.35f, 1.95f, 1.2f);
			// Missile 001 parts use a smaller size (1.35, 1.95, 1.2) than the other back parts.
			Anchor(0f, 2f, 0.17f);
		});
		Define("ChampionBackLeftMissile001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackLeftMissile001", "torso_LP001");
			CanonicalSize(1.35f, 1.95f, 1.2f);
			Anchor(-0.5f, 2f, 0.17f);
		});
		Define("ChampionBackRightMissile002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackRightMissile002", "torso_LP001");
			CanonicalSize(1.92f, 2.88f, 1.72f);
			Anchor(0.25f, 4.3f, 0.17f);
		});
		Define("ChampionBackLeftMissile002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackLeftMissile002", "torso_LP001");
			CanonicalSize(1.92f, 2.88f, 1.72f);
			// Stored offset (1, -4.3, -0.17); the right-side 002 stores (-0.25, -4.3, -0.17).
			Anchor(-1f, 4.3f, 0.17f);
		});
		Define("ChampionBackRightShield001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackRightShield001", "torso_LP001");
			CanonicalSize(2.52f, 3.29f, 2.4f);
			// All three x, y, z arguments produce offset (0, -2.5, 0) for the right shield.
			Anchor(0f, 2.5f, 0f);
		});
		Define("ChampionBackLeftShield001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderChampion/PartChampionBackLeftShield001", "torso_LP001");
			CanonicalSize(2.52f, 3.29f, 2.4f);
			Anchor(-0.7f, 2.5f, 0f);
		});

		// Juggernaut body components
		Define("JuggernautBody001", item =>
		{
			// Juggernaut recipes switch the skin target to "Juggernaut001_Torso001"; attaching
			// them to a champion base would look up a mesh name that base was not given here.
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBody001", "Juggernaut001_Torso001");
			CanonicalSize(4.0f, 5.5f, 3.6f);
			Anchor(-0.5f, 3.4f, 0.17f);
		});
		Define("JuggernautBody002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBody002", "Juggernaut001_Torso001");
			// Identical size and anchor to body 001; only the prefab differs.
			CanonicalSize(4.0f, 5.5f, 3.6f);
			Anchor(-0.5f, 3.4f, 0.17f);
		});

		Define("JuggernautLegs001", item =>
		{
			// Legs 001 and 002 share size and anchor, giving offset (0.5, -1.5, -0.17).
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautLegs001", "Juggernaut001_Torso001");
			CanonicalSize(3.6f, 5f, 3f);
			Anchor(-0.5f, 1.5f, 0.17f);
		});
		Define("JuggernautLegs002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautLegs002", "Juggernaut001_Torso001");
			CanonicalSize(3.6f, 5f, 3f);
			Anchor(-0.5f, 1.5f, 0.17f);
		});

		Define("JuggernautArmRightEmpty", item =>
		{
			// Most juggernaut arms share the size (3.2, 4.6, 2.9); right arms anchor at x 1.5 or
			// 1.4 and left arms at -2 or -2.25.
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightEmpty", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftEmpty", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftEmpty", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2.0f, 3.3f, 0.17f);
		});

		Define("JuggernautArmRightMinigun001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightMinigun001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			// Minigun anchors are shifted slightly from the empty arms: x 1.4 gives offset x -1.4.
			Anchor(1.4f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftMinigun001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftMinigun001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			// Left minigun offset is (2.25, -3.3, -0.17).
			Anchor(-2.25f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightMinigun002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightMinigun002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.4f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftMinigun002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftMinigun002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2.25f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightMinigun003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightMinigun003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.4f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftMinigun003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftMinigun003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2.25f, 3.3f, 0.17f);
		});

		Define("JuggernautArmRightPiston001", item =>
		{
			// Piston 001 to 003 share identical values on each side.
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightPiston001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftPiston001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftPiston001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightPiston002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightPiston002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftPiston002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftPiston002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightPiston003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightPiston003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftPiston003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftPiston003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});

		Define("JuggernautArmRightBeamCannon001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightBeamCannon001", "Juggernaut001_Torso001");
			// Right beam cannon 001 uses height 4.1 while its left counterpart uses 5.1; later
			// beam cannons return to 4.6 on both sides.
			CanonicalSize(3.2f, 4.1f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftBeamCannon001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftBeamCannon001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 5.1f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightBeamCannon002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightBeamCannon002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftBeamCannon002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftBeamCannon002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightBeamCannon003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightBeamCannon003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftBeamCannon003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftBeamCannon003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightBeamCannon004", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightBeamCannon004", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftBeamCannon004", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftBeamCannon004", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightBeamCannon005", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightBeamCannon005", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftBeamCannon005", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftBeamCannon005", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});

		Define("JuggernautArmRightFlameThrower001", item =>
		{
			// Flamethrower recipes reuse the common arm size and anchors.
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightFlameThrower001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftFlameThrower001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftFlameThrower001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightFlameThrower002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightFlameThrower002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftFlameThrower002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftFlameThrower002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});
		Define("JuggernautArmRightFlameThrower003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmRightFlameThrower003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(1.5f, 3.3f, 0.17f);
		});
		Define("JuggernautArmLeftFlameThrower003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautArmLeftFlameThrower003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 3.3f, 0.17f);
		});

		Define("JuggernautBackRightMissile001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBackRightMissile001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			// Back missiles sit higher than any arm: offset y -4.8.
			Anchor(0f, 4.8f, 0.17f);
		});
		Define("JuggernautBackLeftMissile001", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBackLeftMissile001", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 4.8f, 0.17f);
		});
		Define("JuggernautBackRightMissile002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBackRightMissile002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			// The y argument 4.88 gives an offset y of -4.88, unlike the 4.8 of the other back
			// missiles.
			Anchor(0f, 4.88f, 0.17f);
		});
		Define("JuggernautBackLeftMissile002", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBackLeftMissile002", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(-2f, 4.8f, 0.17f);
		});
		Define("JuggernautBackRightMissile003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBackRightMissile003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			Anchor(0f, 4.8f, 0.17f);
		});
		Define("JuggernautBackLeftMissile003", item =>
		{
			SkinnedAttachmentOrBase("Prefabs/BuilderJuggernaut/PartJuggernautBackLeftMissile003", "Juggernaut001_Torso001");
			CanonicalSize(3.2f, 4.6f, 2.9f);
			// Last recipe registered; every name above is added once, since Define ignores
			// repeats.
			Anchor(-2f, 4.8f, 0.17f);
		});
	}
}
