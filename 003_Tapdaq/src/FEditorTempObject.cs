/*
 * Awake, which also runs in edit mode, sets DontSave through ApplyFunctionRecursive, and
 * OnEditorSceneChanged destroys the GameObject immediately.
 */
using UnityEngine;


[ExecuteInEditMode]
public class FEditorTempObject : MonoBehaviour
{
    public void Awake()
    {
        gameObject.ApplyFunctionRecursive((obj) =>
        {
            obj.hideFlags = HideFlags.DontSave;
        });
    }

    public void OnEditorSceneChanged()
    {
        DestroyImmediate(gameObject);
    }

}
