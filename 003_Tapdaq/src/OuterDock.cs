/// <summary>
/// This enum is used to determine the Alignment/Docking of the UiRect.
/// </summary>
public enum OuterDock
{
	/// <summary>
	/// Aligns the NDockable to the top left corner
	/// </summary>
	TopLeft = 0,
	/// <summary>
	/// Aligns the NDockable to the top and centers it
	/// </summary>
	Top,
	/// <summary>
	/// Aligns the NDockable to the top and sticks it to the left
	/// </summary>
	TopAlignLeft,
	/// <summary>
	/// Aligns the NDockable to the top and sticks it to the right
	/// </summary>
	TopAlignRight,
	/// <summary>
	/// Aligns the NDockable to the top right corner
	/// </summary>
	TopRight,
	/// <summary>
	/// Aligns the NDockable horizontally on the far left
	/// </summary>
	Left,
	/// <summary>
	/// Aligns the NDockable vertically to the left aligned to the top
	/// </summary>
	LeftAlignTop,
	/// <summary>
	/// Aligns the NDockable vertically to the left aligned to the bottom
	/// </summary>
	LeftAlignBottom,
	/// <summary>
	/// Aligns the NDockable horizontally on the far right
	/// </summary>
	Right,
	/// <summary>
	/// Aligns the NDockable vertically to the right aligned to the top
	/// </summary>
	RightAlignTop,
	/// <summary>
	/// Aligns the NDockable vertically to the right alighned to the bottom
	/// </summary>
	RightAlignBottom,
	/// <summary>
	/// Aligns the NDockable horizontally on the bottom left
	/// </summary>
	BottomLeft,
	/// <summary>
	/// Aligns the NDockable horizontally at the bottom and centers it on x axis
	/// </summary>
	Bottom,
	/// <summary>
	/// Aligns the NDockable horizontally at the bottom and sticks it to the left
	/// </summary>
	BottomAlignLeft,
	/// <summary>
	/// Aligns the NDockable horizontally at the bottom and sticks it to the right
	/// </summary>
	BottomAlignRight,
	/// <summary>
	/// Aligns the NDockable horizontally at the bottom right
	/// </summary>
	BottomRight,
	LeftMiddle = Left,
	RightMiddle = Right,
	Below = Bottom
}
