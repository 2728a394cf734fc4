/// <summary>
/// Chooses whether a color transform is off or is taken from the source or the target.
/// </summary>
public enum FColorXformMode {
	None,
	Source,
	Target
}
