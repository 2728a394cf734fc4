/*
 * A component that declares only an empty parameterless constructor and has no fields or methods.
 */
using UnityEngine;

public class FProjectorMaterialIsUnique : MonoBehaviour
{
	public FProjectorMaterialIsUnique()
	{

	}
}
