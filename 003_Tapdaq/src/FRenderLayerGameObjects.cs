/*
 * Renders a stage layer made of individual GameObjectNode objects instead of one mesh. Each node
 * gets its own material render queue, built as 3000 + layer depth + the node's index +
 * HackDepthOffset. Open clears the node set and registers the layer with the current camera. Add
 * then gives each new node its queue, and UpdateRenderQueue renumbers every node when the depth
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class FRenderLayerGameObjects : FRenderLayer {

	public int HackDepthOffset =0;
	
	public FRenderLayerGameObjects (FStage stage ) : base(stage) { 

		this.UpdateTransform();
	}
	
	public HashSet<GameObjectNode> mGameObjectNodes = new HashSet<GameObjectNode>();
    
    /// <summary>
    /// Each node takes its own queue slot, so this layer spans as many depths as it holds nodes.
    /// </summary>
    public override int NumDepthsUsed{ get{ return mGameObjectNodes.Count; } }

    public override void Clear() { 
        mGameObjectNodes.Clear();
    }

    public override void Open() { 
        Clear();
        mGameObject.layer = 31;
        Futile.AddCurrentCameraRenderLayer(this);
    }

    public override void Close() { 
        
    }
    public override void Update() { }

	protected override void RecalculateBounds() {
		
	}

	public override string ComputeName() {
		
		if (mGameObject.activeSelf ) {
			return string.Format("FRenderLayer {0} ({1}) (GameObjects)",  mDepth,mStage.Name ) ;
		} else {
			return string.Format("FRenderLayer X ({0}) (GameObjects)", mStage.Name );
		}		
	}

    public override void UpdateRenderQueue() {

        int offset = 0;
        // Offsets 0, 1, 2… follow the set's enumeration order.
        foreach (GameObjectNode node in this.mGameObjectNodes) {
            UpdateObjectRenderQueue(node, offset++, 31);
        }
    }

	protected void UpdateObjectRenderQueue(GameObjectNode obj, int index, int newLayer) {
		
        int insertedLayers = 0;

        obj.SetMaterialRenderQueue(3000 + this.mDepth + index + insertedLayers + HackDepthOffset, newLayer);
	}

    public void Add(GameObjectNode gameObjectNode, Color color, Color tintColor) {

        int index = mGameObjectNodes.Count;

        // Example: with depth 5, two nodes already held and HackDepthOffset 0, the queue is 3007.
        // A node that is already in the set is not added again, but it still receives this queue.
        int q = 3000 + mDepth + index + HackDepthOffset;


        mGameObjectNodes.Add(gameObjectNode);

        gameObjectNode.SetMaterialMisc(q, color, tintColor, 31);
	}

    public override void SetCameraLayer(int layer) {
        foreach (GameObjectNode node in this.mGameObjectNodes) {
            node.SetCameraLayer(layer);
        }
    }

}
