using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FColorSetter : MonoBehaviour
{
	public Color Color;
	protected Color mColor;
	private Color mDisplayedColor;
	
	public float TweenTime = 1.0f;
	protected Coroutine mRoutine;
	
	private void Start()
	{
		SyncColor();
	}
	
	private void Update()
	{
		if (Color != mColor)
		{
			SyncColor();
		}
	}
	
	protected void SyncColor()
	{
		Color prevColor = mDisplayedColor;
		mColor = Color;
		
		if (mRoutine != null)
		{
			StopCoroutine(mRoutine);
		}
		mRoutine = StartCoroutine(DoColorChange(prevColor));
	}
	
	protected IEnumerator DoColorChange(Color startColor)
	{
		float time = 0;
		mDisplayedColor = startColor;
		this.gameObject.SetColorRecursive(Color.Lerp(startColor, mColor, 0.0f));
		while (time < TweenTime)
		{
			yield return 0;
			time += Time.deltaTime;
			mDisplayedColor = Color.Lerp(startColor, mColor, time / TweenTime);
			this.gameObject.SetColorRecursive(mDisplayedColor);
		}
		mDisplayedColor = mColor;
		this.gameObject.SetColorRecursive(mColor);
	}
}
