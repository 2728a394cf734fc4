/*
 * Drop game map: adds a Shots count read from an optional Rules child.
 */
using System.Xml;

public class FSalsaDropMap : FSalsaMap
{
	public int Shots;

	public FSalsaDropMap ()
	{
	}

	public override bool LoadFromXML (XmlElement root)
	{
        // Set before the base load, so an InstructionString attribute on the map overrides this
        // localized default.
        InstructionString = FLoc.GetString("Drop.GetReady.Instructions.Short", false);

        if (base.LoadFromXML (root) == false)
		{
			return false;
		}

		XmlElement rules = root.GetChild("Rules");
		if (rules != null)
		{
			// If the attribute is missing, Shots keeps its current value, which starts at 0.
			Shots = rules.GetAttrib("Shots", Shots);
		}

		return true;
	}
}
