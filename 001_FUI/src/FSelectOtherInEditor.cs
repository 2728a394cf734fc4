using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FSelectOtherInEditor : MonoBehaviour
{
	public GameObject SelectInstead;
}
