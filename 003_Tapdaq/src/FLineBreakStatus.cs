/// <summary>
/// Describes the current position within a character as relates to line
/// breaking.
/// </summary>
public enum FLineBreakStatus : byte {
	/// <summary>
	/// Break is mandatory (found '\n')
	/// </summary>
	MustBreak = 0,
	/// <summary>
	/// Break is allowed, may be important for language reasons
	/// </summary>
	AllowBreak = 1,
	/// <summary>
	/// Break is not allowed
	/// </summary>
	NoBreak = 2,
	/// <summary>
	/// Break cannot fall within this character, check for surrogate pairs
	/// and join seqs
	/// </summary>
	InsideAChar = 3,
	MandatoryBreak = MustBreak
}
