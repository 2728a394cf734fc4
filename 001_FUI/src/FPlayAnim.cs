/*
 * When Start runs, defers playing AnimName on this GameObject through
 * PelmeVioUtil.ExecuteAtEndOfFrame.
 */
using UnityEngine;


public class FPlayAnim : MonoBehaviour {

	public string AnimName;
	
	public void Start() {
		PelmeVioUtil.ExecuteAtEndOfFrame(() => {
			this.gameObject.PlayAnim(AnimName, 1f, true, -1f, 0.5f);
		});
	}
}
