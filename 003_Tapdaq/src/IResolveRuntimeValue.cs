/// <summary>
/// Takes a string and returns its form as resolved at runtime.
/// </summary>
public interface IResolveRuntimeValue {
	string ResolveRuntime( string value );
}
