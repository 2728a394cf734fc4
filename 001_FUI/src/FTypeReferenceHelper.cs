/*
 * Declares a class with no methods whose only members are protected fields, one for each
 * referenced type: UnityEngine components and assets, Cinemachine camera types, a trail type from
 * PigeonCoopToolkit.Effects.Trails, a sepia image effect and many project types. The class itself
 * never assigns them, so each holds null unless a derived class sets it. The using directives
 * above are what let the Cinemachine and SmoothTrail field types resolve.
 */
using UnityEngine;
using Cinemachine;
using PigeonCoopToolkit.Effects.Trails;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// To add a type, add one more protected field. Removing a using directive breaks compilation of
/// every field whose type it brings in, such as the Cinemachine fields.
/// </summary>
public class FTypeReferenceHelper
{
	/// <summary>
	/// Field names are mRefTo, then the type's namespace with dots turned into underscores, then
	/// the type name. Types with no namespace prefix, like the project types further down, are
	/// named mRefTo plus the bare type name.
	/// </summary>
	protected GameObject mRefToUnityEngine_GameObject;

	protected Transform mRefToUnityEngine_Transform;

	protected Light mRefToUnityEngine_Light;

	protected FlareLayer mRefToUnityEngine_FlareLayer;

	protected Texture2D mRefToUnityEngine_Texture2D;

	protected Camera mRefToUnityEngine_Camera;

	protected FSepiaImageEffect mRefToUnityStandardAssets_ImageEffects_FSepiaImageEffect;

	protected FUISepiaWorldCameraHelper mRefToFUISepiaWorldCameraHelper;

	/// <summary>
	/// This field and the other Cinemachine_ fields resolve through the Cinemachine using
	/// directive.
	/// </summary>
	protected CinemachineBrain mRefToCinemachine_CinemachineBrain;

	protected CinemachineVirtualCamera mRefToCinemachine_CinemachineVirtualCamera;

	protected CinemachineImpulseListener mRefToCinemachine_CinemachineImpulseListener;

	protected Shader mRefToUnityEngine_Shader;

	protected CinemachinePipeline mRefToCinemachine_CinemachinePipeline;

	protected CinemachineFramingTransposer mRefToCinemachine_CinemachineFramingTransposer;

	protected Animator mRefToUnityEngine_Animator;

	protected FCameraScreenXSmoother mRefToFCameraScreenXSmoother;

	protected AnimationClip mRefToUnityEngine_AnimationClip;

	/// <summary>
	/// This is the only field that needs the PigeonCoopToolkit.Effects.Trails using directive.
	/// </summary>
	protected SmoothTrail mRefToPigeonCoopToolkit_Effects_Trails_SmoothTrail;

	protected Mesh mRefToUnityEngine_Mesh;

	protected Material mRefToUnityEngine_Material;

	protected Animation mRefToUnityEngine_Animation;

	protected SkinnedMeshRenderer mRefToUnityEngine_SkinnedMeshRenderer;

	protected PhysicsMaterial2D mRefToUnityEngine_PhysicsMaterial2D;

	protected CinemachineFixedSignal mRefToCinemachine_CinemachineFixedSignal;

	protected SpriteRenderer mRefToUnityEngine_SpriteRenderer;

	protected Rigidbody2D mRefToUnityEngine_Rigidbody2D;

	protected FRigidBody2DPause mRefToFRigidBody2DPause;

	protected CircleCollider2D mRefToUnityEngine_CircleCollider2D;

	protected FHookControlUnit mRefToFHookControlUnit;

	protected DistanceJoint2D mRefToUnityEngine_DistanceJoint2D;

	protected CinemachineCollisionImpulseSource mRefToCinemachine_CinemachineCollisionImpulseSource;

	protected FHookWorldCollisionShake mRefToFHookWorldCollisionShake;

	protected LineRenderer mRefToUnityEngine_LineRenderer;

	protected PolygonCollider2D mRefToUnityEngine_PolygonCollider2D;

	protected Sprite mRefToUnityEngine_Sprite;

	protected MeshFilter mRefToUnityEngine_MeshFilter;

	protected FHookWorldCollisionFX mRefToFHookWorldCollisionFX;

	protected ParticleSystem mRefToUnityEngine_ParticleSystem;

	protected ParticleSystemRenderer mRefToUnityEngine_ParticleSystemRenderer;

	protected MeshRenderer mRefToUnityEngine_MeshRenderer;

	protected MeshCollider mRefToUnityEngine_MeshCollider;

	protected FRotateForever mRefToFRotateForever;

	protected Rigidbody mRefToUnityEngine_Rigidbody;

	protected Cloth mRefToUnityEngine_Cloth;

	protected BoxCollider2D mRefToUnityEngine_BoxCollider2D;

	protected FPlaySoundSetOnCollision2D mRefToFPlaySoundSetOnCollision2D;

	protected FImpactForceAdder mRefToFImpactForceAdder;

	protected FHook mRefToFHook;

	protected FHookAirShaft mRefToFHookAirShaft;

	protected FOffsetCameraLeft mRefToFOffsetCameraLeft;

	protected FLaserField mRefToFLaserField;

	protected FHookLoseTrigger mRefToFHookLoseTrigger;

	protected FHookWinTrigger mRefToFHookWinTrigger;

	protected FHookComboTrigger mRefToFHookComboTrigger;

	protected FOffsetCameraRight mRefToFOffsetCameraRight;

	protected FCannon mRefToFCannon;

	protected FBeamRenderer mRefToFBeamRenderer;

	protected FRandomizeAnimStartTime mRefToFRandomizeAnimStartTime;

	protected FCameraShake mRefToFCameraShake;

	protected FLightFlicker mRefToFLightFlicker;

	protected FFadeLifespan mRefToFFadeLifespan;

	protected FHookAcidDropTrigger mRefToFHookAcidDropTrigger;

	protected FHookSpawnObject mRefToFHookSpawnObject;

	protected FImpactForceMultiplier mRefToFImpactForceMultiplier;

	protected BoxCollider mRefToUnityEngine_BoxCollider;

	/// <summary>
	/// Both 3D types (BoxCollider, Rigidbody, MeshCollider) and 2D physics types appear, so the
	/// class references both physics modules.
	/// </summary>
	protected FForceInArea mRefToFForceInArea;
}
