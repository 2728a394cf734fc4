/// <summary>
/// Holds the item-building delegate, which is set once by the constructor and exposed only for
/// reading.
/// </summary>
public class FGOTreeBuilder
{
	protected BuildMethodDelegate mBuildMethod;

	public delegate void BuildMethodDelegate(FGOTreeItemInterface item);

	public FGOTreeBuilder(BuildMethodDelegate buildMethod)
	{
		this.mBuildMethod = buildMethod;
	}

	public BuildMethodDelegate BuildMethod
	{
		get
		{
			return mBuildMethod;
		}
	}

}
