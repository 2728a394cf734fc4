/*
 * Hook game map: starts with an empty instruction and adds no fields of its own.
 */
using System.Xml;

public class FSalsaHookMap : FSalsaMap
{
    public FSalsaHookMap()
    {
    }

    public override bool LoadFromXML(XmlElement root)
    {
        InstructionString = string.Empty;

        if (base.LoadFromXML(root) == false)
        {
            return false;
        }

        return true;
    }
}
