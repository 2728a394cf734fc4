/// <summary>
/// Base for input events that lets only the first non-null handler claim an event. It records that
/// handler's name, or UNNAMED-HANDLER when the name is null.
/// </summary>
public abstract class FBaseInputEvent
{
    private const string cUnnamedHandler = "UNNAMED-HANDLER";

    public bool Consumed { get; protected set; }

    public string ConsumedBy { get; protected set; }

    public bool Consume(FInputHandlerInterface handler)
    {
        if (!Consumed && handler != null)
        {
            string handlerName = handler.InputHandlerName;
            Consumed = true;
            ConsumedBy = handlerName != null ? handlerName : cUnnamedHandler;
            return true;
        }
        return false;
    }
}
