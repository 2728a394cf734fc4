/*
 * A serialized array of Transforms that FMultiBoneHelpers picks from.
 */
using UnityEngine;

public class FMultiBone : MonoBehaviour
{
	public Transform[] Bones;

	
}
