/*
 * While enabled, registers its object with the refraction renderer and moves its whole hierarchy
 * onto layer 29, in edit mode as well.
 */
using UnityEngine;


[ExecuteInEditMode]
public class FRefractHelper : MonoBehaviour
{
	public const int cRefractLayer = 29;

	public void OnEnable()
	{
		FRefractionRenderer.AddHelper(this);
		gameObject.SetLayerRecursive(cRefractLayer);
	}

	public void OnDisable()
	{
		FRefractionRenderer.RemoveHelper(this);
	}
}
