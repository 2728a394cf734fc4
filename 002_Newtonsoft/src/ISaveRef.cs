/// <summary>
/// An object the savegame writes by reference (once, then by id); it saves and loads its own fields.
/// </summary>
public interface ISaveRef
{
    void SaveInternal(FSavegameWriter writer);
    void LoadInternal(FSavegameReader reader);
}
