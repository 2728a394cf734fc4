/// <summary>
/// Names the easing curves a tween can follow; Linear is 0, the default.
/// </summary>
public enum GoEaseType
{
    Linear,
    SineIn,
    SineInOut,
    QuadIn,
    QuadOut,
    QuadInOut,
    QuintIn,
    ExpoOut,
    BackIn,
    BackOut
}
