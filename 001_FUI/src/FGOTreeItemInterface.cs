/// <summary>
/// An item a GO tree is built for; its Randomizer seeds the build's random choices.
/// </summary>
public interface FGOTreeItemInterface
{
    int Randomizer { get; }
}
