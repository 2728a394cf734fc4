/*
 * Starts the app's initialization coroutine when this component wakes.
 */
using UnityEngine;


public class FAppInit : MonoBehaviour
{
	public FAppInit()
	{
	}

	void Awake()
	{
		StartCoroutine(FApp.Init());
	}
}
