using System;

/// <summary>
/// Marks an event as a signal and lists the types of the arguments it is raised with.
/// </summary>
public class SignalAttribute : Attribute
{
    public SignalAttribute(params Type[] argTypes)
    {
        ArgTypes = argTypes;
    }

    public Type[] ArgTypes { get; private set; }
}
