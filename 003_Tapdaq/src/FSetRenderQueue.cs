using UnityEngine;

[ExecuteInEditMode]
public class FSetRenderQueue : MonoBehaviour
{
    public int RenderQueue = 4000; // the default render queue is 4000

    public void Update()
    {
        this.gameObject.SetMaterialRenderQueueRecursive(RenderQueue);
    }
}
