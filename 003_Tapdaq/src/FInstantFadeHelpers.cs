/*
 * Runs HandleInstantFade on each object that ApplyFunctionRecursive visits, starting from the
 * given GameObject.
 */
using UnityEngine;

public static class FInstantFadeHelpers {
	public static void HandleInstantFades(this GameObject obj) {
		obj.ApplyFunctionRecursive(
			delegate (GameObject go) {
				FInstantFade instantFadeComp = go.GetComponent<FInstantFade>();
				// Objects without an FInstantFade component are skipped.
				if (instantFadeComp == null) {
					return;
				}

				instantFadeComp.HandleInstantFade();
			});
	}
}
