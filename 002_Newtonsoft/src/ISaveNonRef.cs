/// <summary>
/// An object the savegame writes by value; it saves and loads its own fields.
/// </summary>
public interface ISaveNonRef
{
    void Save(FSavegameWriter writer);
    void Load(FSavegameReader reader);
}
