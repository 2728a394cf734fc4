/*
 * Describes one resource type read from an XML element: its name, localized display name, three
 * icon file names, flyoff text color and two flags. LoadXml fails only when the Name attribute is
 * empty; every other value gets a default.
 */
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using Debug = UnityEngine.Debug;
using UnityEngine;

public class FResourceType
{
	public int ID {
		get;
		set;
	}

	public string Name {
		get;
		set;
	}

	public string VisibleName {
		get;
		set;
	}

	public string Icon {
		get;
		set;
	}

	public string MediumIcon {
		get;
		set;
	}

	public string SmallIcon {
		get;
		set;
	}

	public UnityEngine.Color FlyoffTextColor {
		get;
		set;
	}

	public bool ShowInHUD {
		get;
		set;
	}

	public bool IsXP {
		get;
		set;
	}
	
	public FResourceType()
	{
	} 

    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttribute("Name");

        if(string.IsNullOrEmpty(Name))
        {
            return false;
        }
        
        // Localized through the key Resource.<Name>.VisibleName.
        VisibleName = FLoc.GetString("Resource." + Name + ".VisibleName", true);
        
        Icon = root.GetAttribute("Icon");
        // The check finds .png anywhere in the text, not only at the end.
        if(!Icon.Contains(".png"))
        {
            Icon += ".png";
        }
        
        MediumIcon = root.GetAttribute("MediumIcon");
        // Medium and small icons fall back to the already normalized Icon when their attribute is
        // not Valid.
        if(MediumIcon.Valid())
        {
	        if (!MediumIcon.Contains(".png"))
	        {
		        MediumIcon += ".png";
	        }
        }
        else
        {
	        MediumIcon = Icon;
        }
        
        SmallIcon = root.GetAttribute("SmallIcon");
        if(SmallIcon.Valid())
        {
	        if (!SmallIcon.Contains(".png"))
	        {
		        SmallIcon += ".png";
	        }
        }
        else
        {
	        SmallIcon = Icon;
        }

        // Read with defaults of false for IsXP and true for ShowInHUD.
        IsXP = root.GetAttrib("IsXP", false);

        ShowInHUD = root.GetAttrib("ShowInHUD", true);

		foreach (XmlNode cn in root.ChildNodes) {
			if (cn.NodeType != XmlNodeType.Element)
				continue;
			// Other child element names are ignored; without a FlyoffTextColor element the color
			// keeps its default.
			switch (cn.Name)
				{
				case "FlyoffTextColor":
					FlyoffTextColor = FUtil.ParseXMLColorNode(cn as XmlElement);
					break;
				}
		}

        return true;
    }
	
}
