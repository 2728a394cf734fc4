/*
 * Groups three GameObject references, an anchor offset and an animation definition; CanonicalSize
 * wraps the public mCanonicalSize field, which starts at (1, 1, 1).
 */
using UnityEngine;


public class FGOTreeInstance
{
	public GameObject Base { get; set; }
	public GameObject NonHolderBase { get; set; }
	public GameObject BasePrefab { get; set; }
	public Vector3 AnchorOffset { get; set; }
	public FAnimDef AnimDef { get; set; }

	public Vector3 mCanonicalSize = new Vector3(1.0f, 1.0f, 1.0f);

	public Vector3 CanonicalSize
	{
		get
		{
			return mCanonicalSize;
		}
		set
		{
			mCanonicalSize = value;
		}
	}
}
