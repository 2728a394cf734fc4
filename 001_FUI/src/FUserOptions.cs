/*
 * Keeps the player's action-to-key bindings in a static dictionary and saves them as XML through
 * an FSaveFile. Init must run first: it creates the save file, loads it and, when the text parses,
 * hands the document element to Load, which passes each Keymap child to LoadKeymap.
 * ChangeUserKeymapping and ClearUserKeymapping each write the whole mapping back at once through
 * Save and SaveKeymap. The saved file has an Options root holding one Keymap element, with one
 * Action child per binding.
 */
using TorneVik;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class FUserOptions
{
	protected const string sProfilesFilename = "PlayerOptions.xml";

	// Player-defined input mapping
	public static Dictionary<string, KeyCode> UserKeymapping { get { return mUserKeymapping; } }

	protected static FSaveFile sSaveFile = null;


	protected static Dictionary<string, KeyCode> mUserKeymapping = new Dictionary<string, KeyCode>();


    private FUserOptions()
    {}

	public static void Init()
	{
		sSaveFile = new FSaveFile(sProfilesFilename);

		sSaveFile.Load();
		string fileData = sSaveFile.DataAsUTF8String;
		if (fileData != null)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// Unparsable XML is swallowed here, so a damaged file leaves the mapping as it was and
			// startup carries on.
			try
			{
				xmlDoc.LoadXml(fileData);
				XmlElement node = xmlDoc.DocumentElement;
				if (node == null)
				{

				}
				else
					Load(node);
			}
			catch (Exception)
			{
			}
		}
	}

	// Player-defined input mapping
	public static void ChangeUserKeymapping(Dictionary<string, KeyCode> mapping)
	{
		if (mapping == null)
			return;

		// The caller's dictionary itself becomes the live mapping, so later edits to it show up
		// here but are not written until the next Save.
		mUserKeymapping = mapping;
		Save();
	}

	// Player-defined input mapping
	public static void ClearUserKeymapping()
	{
		mUserKeymapping.Clear();
		Save();
	}

	// Player-defined input mapping
	public static bool IsActionDefinedByUser(string action)
	{
		if (!FCoreUtil.Valid(action))
			return false;
		// A binding to KeyCode.None counts as not set by the user.
		if (UserKeymapping == null || !UserKeymapping.ContainsKey(action) || UserKeymapping[action] == KeyCode.None)
			return false;
		return true;
	}


	/// <summary>
	/// Relies on sSaveFile from Init and rewrites the file from scratch with the current mapping.
	/// </summary>
	protected static void Save()
	{
		XmlElement xmlRoot = FCoreUtil.CreateXmlDoc("Options");
		xmlRoot.AppendChild(SaveKeymap(xmlRoot.OwnerDocument));
		sSaveFile.Save(xmlRoot);
	}

	protected static void Load(XmlElement root)
	{
		foreach (XmlNode childNode in root.ChildNodes)
		{
			XmlElement childElement = childNode as XmlElement;
			if (childElement == null)
				continue;

			if (childNode.Name == "Keymap")
				LoadKeymap(childElement);
		}
	}

	protected static void LoadKeymap(XmlElement root)
	{
		// Clearing first makes the file replace the bindings in memory rather than merge with
		// them.
		mUserKeymapping.Clear();
		foreach (XmlNode childNode in root.ChildNodes)
		{
			XmlElement childElement = childNode as XmlElement;
			if (childElement == null)
				continue;

			if (childNode.Name == "Action")
			{
				string action = childElement.GetAttrib("Name", string.Empty);
				string mappedKey = childElement.GetAttrib("Key", string.Empty);
				// Entries failing the FCoreUtil.Valid check, or whose key does not parse as a
				// KeyCode, are skipped. When an action appears twice, the first accepted entry
				// wins.
				if (!FCoreUtil.Valid(action))
					continue;
				if (mUserKeymapping.ContainsKey(action))
					continue;
				if (!FCoreUtil.Valid(mappedKey))
					continue;
				KeyCode convertedKey = KeyCode.None;
				if (!FEnum.TryParse<KeyCode>(mappedKey, ref convertedKey))
					continue;
				mUserKeymapping.Add(action, convertedKey);
			}
		}
	}

	public static XmlElement SaveKeymap(XmlDocument doc)
	{
		XmlElement rootElement = doc.CreateElement("Keymap");
		foreach (KeyValuePair<string, KeyCode> mapping in mUserKeymapping)
			rootElement.AddChild("Action", string.Empty, new object[] { "Name", mapping.Key, "Key", mapping.Value });
		return rootElement;
	}
}
