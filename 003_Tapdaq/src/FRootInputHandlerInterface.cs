/// <summary>
/// Extends the input handler contract with an integer priority for root handlers.
/// </summary>
public interface FRootInputHandlerInterface : FInputHandlerInterface
{
	int GetRootInputHandlerPriority();
}
