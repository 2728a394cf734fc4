using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class FDamageStateEntry
{
	[Range(0.0f, 1.0f)]
	public float HealthPercentage;
	
	public GameObject GameObjectToEnable;
}
