using UnityEngine;


public class FAppInit : MonoBehaviour
{
	public FAppInit()
	{
	}

	void Awake()
	{
		FApp.Init();
	}
}
