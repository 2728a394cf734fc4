/*
 * Keeps at most one of several area objects active, chosen by object name, together with a shared
 * Scene root that is shown only while an area is active. The requested name lives in a static
 * field. A request made while no instance exists is therefore remembered and applied when the next
 * instance runs Start. DeactivateAll clears that request and hides every area and the Scene root.
 * ActivateArea records the request and applies it at once if an instance is live.
 */
using System.Collections.Generic;
using UnityEngine;


public class FPregameSceneManager : MonoBehaviour
{
	protected static FPregameSceneManager mInstance;
	public static FPregameSceneManager Instance
	{
		get
		{
			return mInstance;
		}
	}

	public GameObject Scene;

	public List<GameObject> AreaRoots = new List<GameObject>();

	protected static string mLastRequestedAreaName = null;
	protected GameObject mActiveArea = null;

	/// <summary>
	/// The pending name is copied first, because DeactivateAll wipes the static request; this
	/// instance then registers and reapplies it.
	/// </summary>
	public void Start()
	{
		string requestedName = string.Empty;
		if (!string.IsNullOrEmpty(mLastRequestedAreaName))
		{
			requestedName = mLastRequestedAreaName;
		}
		DeactivateAll();
		if (mInstance != null)
		{
		}
		mInstance = this;
		if (!string.IsNullOrEmpty(requestedName))
		{
			ActivateArea(requestedName);
		}
	}

	public static void DeactivateAll()
	{
		mLastRequestedAreaName = null;
		if (Instance == null
		    || Instance.AreaRoots == null)
		{
			return;
		}
		for (int i = 0; i < Instance.AreaRoots.Count; i++)
		{
			if (Instance.AreaRoots[i] == null)
			{
				continue;
			}
			Instance.AreaRoots[i].SetActive(false);
		}
		Instance.mActiveArea = null;
		if (Instance.Scene != null)
		{
			Instance.Scene.SetActive(false);
		}
	}

	public static void ActivateArea(string name)
	{
		mLastRequestedAreaName = name;
		if (Instance != null)
		{
			Instance.ActivateAreaInternal(name);
		}
	}

	/// <summary>
	/// Asking for the area that is already active does nothing. An unknown name leaves no area
	/// active and hides the Scene root.
	/// </summary>
	protected void ActivateAreaInternal(string name)
	{
		if (mActiveArea != null
		    && mActiveArea.name == name)
		{
			return;
		}
		if (mActiveArea != null)
		{
			mActiveArea.SetActive(false);
		}
		GameObject foundArea = FindArea(name);
		if (foundArea != null
		    && foundArea != null)
		{
			foundArea.SetActive(true);
			mActiveArea = foundArea;
		}
		else
		{
			mActiveArea = null;
		}
		if (Instance.Scene != null)
		{
			if (mActiveArea == null)
			{
				Instance.Scene.SetActive(false);
			}
			else
			{
				Instance.Scene.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Returns the first area whose name matches, skipping null slots; returns null when none
	/// matches.
	/// </summary>
	public GameObject FindArea(string name)
	{
		for (int i = 0; i < AreaRoots.Count; i++)
		{
			if (AreaRoots[i] == null)
			{
				continue;
			}
			if (AreaRoots[i].name == name)
			{
                return AreaRoots[i];
			}
		}
		return null;
	}

	public void OnDestroy()
	{
		mInstance = null;
	}
}
