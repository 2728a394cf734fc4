/*
 * Shares the hovered unit statically; ParseSpecialXMLTag splits a node's dotted name and returns
 * null.
 */
using System.Xml;

public static class FTextMarkupContext
{
	public static FUnit HoverUnit { get; set; }

	public static string ParseSpecialXMLTag(XmlNode node)
	{
		string[] sub = node.Name.Split(new char[] { '.' });
		if (sub.Length < 1)
			return null;

		string baseName = sub[0];

		return null;
	}
}
