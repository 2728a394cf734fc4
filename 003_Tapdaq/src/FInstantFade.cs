using UnityEngine;

// Should be on an object that wants to fade in or out instantly.
public class FInstantFade : MonoBehaviour {
	public bool IncludeChildren = true;
	public bool InstantFadeLights = true;
	
	public void HandleInstantFade() {
		if (InstantFadeLights) {
			if (IncludeChildren) {
				foreach (Light lightComp in GetComponentsInChildren<Light>()) {
					lightComp.enabled = false;
				}					
			} else {
				Light lightComp = GetComponent<Light>();				
				if (lightComp) {
					lightComp.enabled = false;
				}
			}
		}			
	}


}
