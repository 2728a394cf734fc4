using System;
using UnityEngine;

/// <summary>
/// Contains helper methods to use the physics defined layers.
/// </summary>
public class FPhysicsLayers {

	// Members

	protected const int cLayerMax = 32;

	/// <summary>
	/// Cached layer indices.
	/// </summary>
	protected static int[] mLayerIndices;
	
	/// <summary>
	/// Cached layer collision masks, agnostic of the given layer parameters.
	/// </summary>
	protected static int[] mLayerCollisionMasks;	//!< Cached layer collision masks, agnostic of the given layer parameters.
	
	// Properties

	public static int DefaultIndex { get { return mLayerIndices[(int)Layers.Default]; } }
	
	public static int TransparentFXIndex { get { return mLayerIndices[(int)Layers.TransparentFX]; } }
	
	public static int IgnoreRaycastIndex { get { return mLayerIndices[(int)Layers.IgnoreRaycast]; } }
	
	public static int WaterIndex { get { return mLayerIndices[(int)Layers.Water]; } }
	
	public static int UIIndex { get { return mLayerIndices[(int)Layers.UI]; } }
	
	public static int GroundIndex { get { return mLayerIndices[(int)Layers.Ground]; } }
	
	public static int HeroIndex { get { return mLayerIndices[(int)Layers.Hero]; } }
	
	public static int UnitIndex { get { return mLayerIndices[(int)Layers.Unit]; } }

	public static int ObstaclesIndex { get { return mLayerIndices[(int)Layers.Obstacles]; } }

	// Methods

	/// <summary>
	/// Initialize the cache
	/// </summary>
	static FPhysicsLayers() {		
		// Cache layers index
		string[] lLayerNames = Enum.GetNames(typeof(Layers));
		int lLayerCount = lLayerNames.Length;
		mLayerIndices = new int[lLayerCount];
		for (int i = 0; i < lLayerCount; ++i) {
			mLayerIndices[i] = LayerMask.NameToLayer(lLayerNames[i] == Layers.IgnoreRaycast.ToString() ? "Ignore Raycast" : lLayerNames[i]);
		}
		
		// Cache ignore collisions masks
		mLayerCollisionMasks = new int[cLayerMax];
		for (int i = 0; i < cLayerMax; ++i) {
			int lLayerMask = 0;
			for (int j = 0; j < cLayerMax; ++j) {
				if (!Physics.GetIgnoreLayerCollision(i, j)) {
					lLayerMask |= 1 << j;
				}
			}
			mLayerCollisionMasks[i] = lLayerMask;
		}
    }

	/// <summary>
	/// Gets the index of the given layer (the index used in layer callbacks, like OnTriggerEnter).
	/// </summary>
	/// <returns>The layer index.</returns>
	/// <param name="layer">Layer enum value.</param>
	public static int GetLayerIndex(Layers layer) {
		return mLayerIndices[(int)layer];
	}
	
	/// <summary>
	/// Gets the layer mask created from the given layer.
	/// </summary>
	/// <returns>The layer mask.</returns>
	/// <param name="layer">Layer enum value.</param>
	public static int GetLayerMask(Layers layer) {
		return 1 << GetLayerIndex(layer);
	}

	/// <summary>
	/// Gets the layer collision mask created from the given layer.
	/// </summary>
	/// <returns>The layer collision mask.</returns>
	/// <param name="layer">Layer enum value.</param>
	public static int GetLayerCollisionMask(Layers layer) {
		return GetLayerCollisionMaskByIndex(GetLayerIndex(layer));
	}
	
	/// <summary>
	/// Gets the layer collision mask created from the given layer index.
	/// </summary>
	/// <returns>The layer collision mask.</returns>
	/// <param name="index">Layer index.</param>
	public static int GetLayerCollisionMaskByIndex(int index) {
		return mLayerCollisionMasks[index];
	}
}
