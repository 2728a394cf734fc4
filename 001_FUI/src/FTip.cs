/// <summary>
/// A numbered tip whose name and detail text start empty until the caller fills them.
/// </summary>
public class FTip
{
	public FTip(int id)
	{
		Initialize(id);
	}

	public int ID					{ get; set; }
	public string Name				{ get; set; }
	public string Details			{ get; set; }

	public void Initialize(int id)
	{
		ID = id;
		Name = string.Empty;
		Details = string.Empty;
	}
}
