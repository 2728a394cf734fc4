/*
The FDimNode provides the ability to take on known height and width dimensions
*/
using UnityEngine;

public class FDimNode : FNode
{

    public FDimNode() : base() {
	}
	
	public FDimNode(string name) : base(name) {
	}
	
    /// <summary>
    /// Width and Height both call SafeUpdateConstraints first and only then read Extents, so
    /// callers get the extents as they stand after that call.
    /// </summary>
    public override float Width {
        get {
            SafeUpdateConstraints();
            return Extents.width;
        }
    }

    public override float Height {
        get {
            SafeUpdateConstraints();
            return Extents.height;
        }
    }
}
