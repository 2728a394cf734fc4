/// <summary>
/// Takes a string and returns it with its defines resolved.
/// </summary>
public interface IResolveDefines
{
    string ResolveDefines(string value);
}
