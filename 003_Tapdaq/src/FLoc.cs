/*
 * Holds the game's localisation state as static fields: the device locale and language, the string
 * table, prefix remaps, image names, font colours and extra atlases. SetLocaleAndLanguage must run
 * before any lookup does anything useful. It picks a language folder by trying ever broader names
 * down to English and refills the strings through LoadStrings and LoadStringXml. It then lays the
 * image-name file of the chosen language over the English one. GetString, Format and the image and
 * colour getters only read the dictionaries filled there, and return an empty string on a miss. An
 * editor-side pass streams each string table back out with referenced="true" added for the IDs
 * gathered in mReferencedLocIDs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Xml;
using System.IO;
using UnityEngine;
#pragma warning disable 108 // Suppress ??? inherits from another member but does not use the "new" keyword.
 
public class FLoc
{
    /// <summary>
    /// Reset to null every time an image-name file is parsed.
    /// </summary>
    public static string FontXml = null;
 
    public static List<string> AdditionalAtlases
    {
        get { return mAdditionalAtlases; }
    }
 
    public static string LanguageDirectoryStem
    {
        get { return mLanguageDirectoryStem; }
    }
 
    /// <summary>
    /// Please use this instead of the normal binding (+=) because it makes sure you unbind and rebind properly when reloading domains. 
    /// </summary>
    public static event Func<XmlNode, string> SpecialXMLNodeFunc
    {
        // Removing before adding keeps the same handler from being registered twice when the
        // binding code runs again, so it is not invoked twice.
        add { mSpecialXMLNodeFunc -= value; mSpecialXMLNodeFunc += value; }
        remove { mSpecialXMLNodeFunc -= value; }
    }
 
    /// <summary>
    /// Filled by AddStringTable and loaded in this order. Because duplicate keys are dropped, the
    /// first table that defines a name wins.
    /// </summary>
    protected static List<string> mStringTableNames = new List<string>();
    /// <summary>
    /// Cleared at the start of every LoadStrings; holds only the tables of the language that was
    /// last attempted.
    /// </summary>
    protected static Dictionary<string, string> mStrings = new Dictionary<string, string>();
    /// <summary>
    /// Maps a name prefix to a replacement prefix for GetString's fallback; the first mapping read
    /// for a prefix wins.
    /// </summary>
    protected static Dictionary<string, string> mRemaps = new Dictionary<string, string>();
    /// <summary>
    /// Written through the indexer, so a later file overrides an earlier one; this is how the
    /// localised names override the English base.
    /// </summary>
    protected static Dictionary<string, string> mImageNames = new Dictionary<string, string>();
    protected static Dictionary<string, string> mFontColors = new Dictionary<string, string>();
    protected static List<string> mAdditionalAtlases = new List<string>();
    protected static string mLanguageDirectoryStem; // eg "Languages/en"
    protected static string mLanguageDirectory;
    protected static System.Globalization.CultureInfo mUICulture = System.Globalization.CultureInfo.InvariantCulture;
    protected static string mImageNamesLanguageDirectoryStem; // eg "Languages/en" or "Languages/zh-CN"
 
    /// <summary>
    /// IDs collected for MarkReferencedLocEntryInStringTable; kept free of duplicates by
    /// AddReferencedLocEntry.
    /// </summary>
    protected static List<string> mReferencedLocIDs = new List<string>();
 
    // Support for obtaining system language and locale.
    private static AndroidJavaClass mToolsObject = new AndroidJavaClass("com.dordelin.tools.salsa.IXTENORTools");
    protected static string mSystemLocale = null;
    protected static string mSystemLanguage = null;
    public static string SystemLocale
    {
        get
        {
            if (mSystemLocale == null)
            {
                // Asked once and cached. Underscores become hyphens, so "pt_BR" turns into
                // "pt-BR", and an empty answer falls back to "en-US".
                mSystemLocale = mToolsObject.CallStatic<string>("GetDefaultLocale");
                if (string.IsNullOrEmpty(mSystemLocale))
                {
                    mSystemLocale = "en-US";
                }
                else
                {
                    mSystemLocale = mSystemLocale.Replace("_", "-");
                }
            }
            return mSystemLocale;
        }
    }
    public static string SystemLanguage
    {
        get
        {
            if (mSystemLanguage == null)
            {
                mSystemLanguage = mToolsObject.CallStatic<string>("GetDefaultLanguage");
                if (string.IsNullOrEmpty(mSystemLanguage))
                {
                    mSystemLanguage = "en-US";
                }
                else
                {
                    mSystemLanguage = mSystemLanguage.Replace("_", "-");
 
                    // A bare "zh" is split by locale: "zh-CN" gives "zh-Hans", and any other
                    // locale, such as "zh-TW", gives "zh-Hant".
                    if (mSystemLanguage.Equals("zh"))
                    {
                        if (SystemLocale.Equals("zh-CN"))
                        {
                            mSystemLanguage = "zh-Hans";
                        }
                        else
                        {
                            mSystemLanguage = "zh-Hant";
                        }
                    }
                }
            }
            return mSystemLanguage;
        }
    }
 
    public static string SystemLanguage2CharISO
    {
        get
        {
            string language = SystemLanguage;
            // Takes the first two characters, so "zh-Hant" gives "zh"; anything shorter than two
            // characters gives "en".
            if (language.Length >= 2)
            {
                return language.Substring(0, 2);
            }
            return "en";
        }
    }
 
    protected static System.Globalization.CultureInfo mSystemCulture = null;
    public static System.Globalization.CultureInfo SystemCulture
    {
        get
        {
            // Built once: first from the locale, then from the language if that culture name is
            // rejected, and finally from "en-US".
            if (mSystemCulture == null)
            {
                try
                {
                    mSystemCulture = System.Globalization.CultureInfo.CreateSpecificCulture(SystemLocale);
                }
                catch
                {
                    try
                    {
                        mSystemCulture = System.Globalization.CultureInfo.CreateSpecificCulture(SystemLanguage);
                    }
                    catch
                    {
                        mSystemCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    }
                }
            }
            return mSystemCulture;
        }
    }
 
    /// <summary>
    /// Language whose folder actually loaded, which can differ from mDesiredLanguage, the one that
    /// was asked for.
    /// </summary>
    protected static string mUILanguage = "en";
    protected static string mUILanguageShort = "en";
    protected static string mDesiredLanguage = "en";
    public static System.Globalization.CultureInfo UICulture
    {
        get { return mUICulture; }
    }
    public static string UILanguage
    {
        get { return mUILanguage; }
    }
    public static string UILanguageShort
    {
        get { return mUILanguageShort; }
    }
    public static string DesiredLanguage
    {
        get { return mDesiredLanguage; }
    }
 
    /// <summary>
    /// Add the raw name of a string table you want to use with GetString(), GET ADDED IN PRIORITY ORDER.
    /// Multiple languages don't matter because a language reset will reload the ones you've added.
    /// </summary>
    public static void AddStringTable(string name)
    {
        // Takes effect at the next SetLocaleAndLanguage, which reloads every table named here.
        mStringTableNames.Add(name);
    }
 
    public static string GetString(string name, bool quiet = false)
    {
        string locString;
        // name must not be null, because Dictionary.TryGetValue throws on a null key.
        mStrings.TryGetValue(name, out locString);
        if (locString == null)
        {
            int len = name.Length;
            // Tries ever shorter prefixes, longest first. Example: "ui.shop.title" with the remap
            // "ui.shop." to "store." looks up "store.title". The whole name is never used as a
            // remap key, since i starts at len - 1.
            for (int i = len - 1; i >= 0; i--)
            {
                string remapfrom = name.Substring(0, i);
                string remapto = mRemaps.Get(remapfrom);
                if (remapto == null)
                    continue;
                string remainder = name.Substring(i, len - i);
                locString = mStrings.Get(remapto + remainder);
                if (locString != null)
                {
                    return locString;
                }
            }
            // A missing string gives an empty string, not the key and not null.
            return string.Empty; //Lots of places think this is ok, so they would log a warning all the time.
        }
        return locString;
    }
 
 
    public static string Format(string formatName, params object[] arguments) 
    {
        string format = GetString(formatName);
        try 
        {
            // Uses the UI culture, so "{0:N2}" with 1234.5 gives "1.234,50" under de-DE. A missing
            // key formats as an empty string.
            return string.Format(UICulture, format, arguments);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
 
    public static string FormatEscapeText(string formatName, params object[] arguments)
    {
        for (int i = 0; i < arguments.Length; ++i)
        {
            // Replaces the string arguments in place, so an array the caller passed directly is
            // changed; other types pass through unescaped.
            if (arguments[i] is string)
            {
                arguments[i] = FCoreUtil.EscapeXML((string)arguments[i]);
            }
        }
        return Format(formatName, arguments);
    }
 
    public static string FormatRaw(string rawFormatString, params object[] arguments)
    {
        try
        {
            return string.Format(UICulture, rawFormatString, arguments);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
 
    protected static string PseudoLocString(string str)
    {
        // Text that starts with markup is returned unchanged; anything else is wrapped, so "abc"
        // becomes "---abc---".
        if (str.StartsWith("<"))
        {
            return str;
        }
        return "---" + str + "---";
    }
 
 
 
    //
    // Image names
    //
 
    public static string GetImageName(string name, bool quiet = false)
    {
        // Returns an empty string when the name is unknown.
        string imageName;
        mImageNames.TryGetValue(name, out imageName);
        if (imageName == null)
        {
            return string.Empty;
        }
        return imageName;
    }
 
    public static string GetFontColorAsHexString(string fontColorName)
    {
        string fontColor;
        mFontColors.TryGetValue(fontColorName, out fontColor);
        if (fontColor == null)
        {
            return string.Empty;
        }
        return fontColor;
    }
 
    public static Color GetFontColor(string fontColorName, Color defaultColor)
    {
        Color fontColor = defaultColor;
        string hex = GetFontColorAsHexString(fontColorName);
        // The default is kept both for an unknown name and for an entry with empty text.
        if(!string.IsNullOrEmpty(hex))
        {
            fontColor = FUtil.ColorFromHex(hex);
        }
        return fontColor;
    }
 
    //
    // Resource loading
    //
    public static void SetLocaleAndLanguage(string locale, string language)
    {
        mUILanguage = language;
        mDesiredLanguage = language;
        try
        {
            // A culture name that CultureInfo rejects falls back to en-US formatting.
            mUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(locale);
        }
        catch
        {
            mUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
        }
 
        string newLanguageDirectoryStem = "Languages/";
 
        //
        // Strings
        //
        mLanguageDirectoryStem = newLanguageDirectoryStem + locale;
        // Folder fallback order: locale, language, the language's first part, the locale's first
        // part, then "en". Example: locale "pt-BR" with language "pt-PT" tries pt-BR, pt-PT, pt,
        // pt again, then en.
        bool success = LoadStrings();
        if (!success)
        {
            mLanguageDirectoryStem = newLanguageDirectoryStem + language;
            success = LoadStrings();
            if (!success)
            {
                mUILanguage = language.Split(new char[] { '-' })[0];
                mLanguageDirectoryStem = newLanguageDirectoryStem + mUILanguage;
                success = LoadStrings();
                if (!success)
                {
                    mUILanguage = locale.Split(new char[] { '-' })[0];
                    mLanguageDirectoryStem = newLanguageDirectoryStem + mUILanguage;
                    success = LoadStrings();
                    if (!success)
                    {
                        mLanguageDirectoryStem = newLanguageDirectoryStem + "en";
                        // On the English fallback, mUILanguage goes back to the requested
                        // language, so mUILanguageShort follows the request and not "en".
                        mUILanguage = language;
                        success = LoadStrings();
                    }
                }
            }
        }
        mUILanguageShort = mUILanguage.Split(new char[] { '-' })[0];
 
        //
        // Image names
        //
        // First we into english as a fallback, then try to load in the corresponding prefixed parts as overrides.
        success = LoadImageNames(newLanguageDirectoryStem + "en" + "/LocImageNames");
        // English is always loaded first, and the first of these folders that loads lays its
        // entries over it. Because every load clears the atlas list, only the last file loaded
        // decides the atlases.
        mImageNamesLanguageDirectoryStem = newLanguageDirectoryStem + locale;
        success = LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames");
        if (!success)
        {
            mImageNamesLanguageDirectoryStem = newLanguageDirectoryStem + language;
            success = LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames");
            if (!success)
            {
                string language2char = language.Split(new char[] { '-' })[0];
                mImageNamesLanguageDirectoryStem = newLanguageDirectoryStem + language2char;
                success = LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames");
                if (!success)
                {
                    string locale2char = locale.Split(new char[] { '-' })[0];
                    mImageNamesLanguageDirectoryStem = newLanguageDirectoryStem + locale2char;
                    // Skips loading "en" a second time, since it was already loaded as the base.
                    if (locale2char != "en")
                    {
                        success = LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames");
                        if (!success)
                        {
                            mImageNamesLanguageDirectoryStem = newLanguageDirectoryStem + "en";
                        }
                    }
                }
            }
        }
    }
 
    protected static bool LoadStrings()
    {
        // Returns false at the first table that is missing, so success means every registered
        // table loaded from this one folder; an empty table list counts as success.
        mStrings.Clear();
        mRemaps.Clear();
        if (mLanguageDirectoryStem == null)
        {
            return false;
        }
        foreach (string name in mStringTableNames)
        {
            bool success = LoadStringXml(name);
            if (!success)
            {
                return false;
            }
        }
        return true;
    }
 
    /// <summary>
    /// Returns false only when the text asset is missing. Strings default to C-style unescaping, so
    /// "\n" in the text becomes a newline, unless CEscape turns it off.
    /// </summary>
    protected static bool LoadStringXml(string filename) 
    {
        // Passing an XmlDocument into XmlReader.Create() invokes an XmlResolver to resolve the DTD reference if 
        // present in the document being read, in order to obtain things like entity declarations. DTD references 
        // cannot be resolved in Web Safe Player and an exception is thrown when trying to get the XML document 
        // object. So, 
        // 1. Use TextAsset as a text file so we can read it as a string.
        // 2. Read the string with stringReader, and parse the string with XmlReader.
        // 3. Reference doc: https://msdn.microsoft.com/en-us/library/microsoft.visualstudio.text.editor.xmlresolver(v=vs.120).aspx/
 
        string filepath = mLanguageDirectoryStem + "/" + filename;
        string xmlContent = FUtil.LoadTextAsset(filepath);
        if (xmlContent == null)
        {
            return false;
        }
 
        // Read XML content with StringReader.
        XmlReader reader = XmlReader.Create(new StringReader(xmlContent));
        // After open the xml asset, it is important to do reader.MoveToContent(), so that reader.Read() will be able to find the first 
        // node at xml (which is the root element). Otherwise a NullPointer exception will be triggered.
        reader.MoveToContent();
 
        // Loop through Xml node.
        bool advanced = false;
        while(advanced || reader.Read())
        {
            advanced = false;
            // Only check the element node.
            if (reader.NodeType == XmlNodeType.Element)
            {
                // Process "string node".
                if (reader.Name == "string")
                {
                    // Elements without a name are skipped.
                    string name = reader.GetAttribute("name");
                    if (name == null)
                    {
                        continue;
                    }
                    string cEscape = reader.GetAttribute("CEscape");
 
                    bool escape = true;
                    if (cEscape != null)
                    {
                        escape = FParse.ParseBool(cEscape, escape);
                    }
 
                    // Keeps any markup inside the element as text, so "<b>Hi</b>" is stored with
                    // its tags.
                    string val = reader.ReadInnerXml();
                    advanced = true;
                    if (escape)
                    {
                        val = Regex.Unescape(val);
                    }
                    try
                    {
                        // The exception on a duplicate key is swallowed, so the first definition
                        // is kept.
                        mStrings.Add(name, val);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else if (reader.Name == "remap")
                {
                    // Process "remap node".
                    string from = reader.GetAttribute("from");
                    if (from == null)
                    {
                        continue;
                    }
 
                    // A remap needs both from and to; if either is missing it is skipped.
                    string to = reader.GetAttribute("to");
                    if (to == null)
                    {
                        continue;
                    }
 
                    try
                    {
                        mRemaps.Add(from, to);
                    }
                    catch (ArgumentException)
                    {
                    }
                } 
            }
        }
 
        return true;
    }
 
    /// <summary>
    /// Reads from a loaded XML tree instead of a stream. Here CEscape is read with false as its
    /// default, the reverse of LoadStringXml.
    /// </summary>
    protected static void LoadStringsXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement el = node as XmlElement;
 
            string name = el.GetAttribute("name");
            string val = el.InnerText;
            if (name == null || val == null)
            {
                continue;
            }
 
            if (el.GetAttrib("CEscape", false))
            {
                val = Regex.Unescape(val);
            }
            try
            {
                mStrings.Add(name, val);
            }
            catch (ArgumentException)
            {
            }
        }
    }
 
    /// <summary>
    /// Returns false when the asset cannot be loaded, which moves the caller on to the next folder.
    /// </summary>
    protected static bool LoadImageNames(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return false;
        }
        LoadImageNamesXml(root);
        return true;
    }
 
    protected static void LoadImageNamesXml(XmlElement root)
    {
        // Reset on every parse, while image names and font colours build up across files.
        FontXml = null;
        mAdditionalAtlases.Clear();
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement el = node as XmlElement;
 
            if (node.Name == "Image")
            {
                string name = el.GetAttribute("Name");
                string val = el.InnerText;
                if (name != null && val != null)
                {
                    mImageNames[name] = val;
                }
            }
            else if (node.Name == "AdditionalAtlas")
            {
                string atlas = el.GetAttribute("Name");
                if(!string.IsNullOrEmpty(atlas))
                {
                    mAdditionalAtlases.Add(atlas);
                }
            }
            else if (node.Name == "FontColor")
            {
                string name = el.GetAttribute("Name");
                string val = el.InnerText;
                if (name != null && val != null)
                {
                    mFontColors[name] = val;
                }
            }
        }
    }
    //
    // Loc Editing (LAILoc)
    //
    // Only to be used by LAILoc.
    protected static void AddReferencedLocEntry(string entryID)
    {
        // Linear check that keeps each ID only once.
        if (!mReferencedLocIDs.Contains(entryID))
        {
            mReferencedLocIDs.Add(entryID);
        }
    }
    /// <summary>
    /// After writing all loc files, call this function to traverse the string table and mark all referenced loc entry as "referenced".
    /// </summary>
    public static void MarkReferencedLocEntryInStringTable()
    {
        // Rewrites each table of the current language folder into a "_temp" file under
        // Assets/Resources. It adds referenced="true" to each string whose name was collected and
        // that has no referenced attribute yet, then swaps the new file in. Tables that cannot be
        // opened are skipped.
        foreach(string stringtableName in mStringTableNames)
        {
            string stringtablePath = "Assets/Resources/" + mLanguageDirectoryStem + "/" + stringtableName + ".xml";
            // GetFileNameWithoutExtension also drops any folder part of the table name, so
            // "UI/Menu" puts "Menu_temp.xml" in the language root.
            string tempstringtablePath = "Assets/Resources/" + mLanguageDirectoryStem + "/" + Path.GetFileNameWithoutExtension(stringtableName) + "_temp.xml";
 
            XmlReader reader = null;
            XmlWriter writer = null;
            FileStream file = null;
            try
            {
                // A temp file left from an earlier run is removed first, so the writer starts from
                // an empty file.
                if (File.Exists(tempstringtablePath))
                {
                    File.Delete(tempstringtablePath);
                }
                // Any failure to open either file skips this table without touching it.
                file = File.Open(stringtablePath, FileMode.Open);
                reader = XmlReader.Create(file);
                writer = XmlWriter.Create(tempstringtablePath);
            }
            catch (Exception)
            {
                continue;
            }
 
            if(reader == null || writer == null)
            {
                continue;
            }
 
            // Handling the xml reading/writing.
            bool advanced = false;
            while (advanced || reader.Read())
            {
                advanced = false;
                // Only the declaration, elements, end tags and comments are copied; whitespace is
                // dropped and replaced by explicit newlines.
                if (reader.NodeType == XmlNodeType.XmlDeclaration)
                {
                    writer.WriteStartDocument();
                    writer.WriteRaw("\n");
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "string")
                    {
                        // Write <string> element.
                        string name = reader.GetAttribute("name");
                        writer.WriteStartElement(reader.Name);
                        // Write attributes.
                        writer.WriteAttributes(reader, true);
                        // Add "referenced" attribute.
                        // Some useful link on XmlReader/XmlWriter:
                        // https://msdn.microsoft.com/en-us/library/system.xml.xmltextwriter(v=vs.110).aspx
                        // https://msdn.microsoft.com/en-us/library/system.xml.xmltextreader(v=vs.110).aspx
                        if (mReferencedLocIDs.Contains(name) && reader.GetAttribute("referenced") == null)
                        {
                            writer.WriteAttributeString("referenced", "true");
                        }
                        // ReadInnerXml also consumes the end tag, so the loop never sees this
                        // element's EndElement, and it is closed here.
                        string val = reader.ReadInnerXml();
                        advanced = true;
                        val.Replace("&lt;", "<");
                        val.Replace("&gt;", ">"); 
                        val.Replace("&quot;", "\"");
                        val.Replace("&apos;", "'");
                        // Write string value.
                        writer.WriteRaw(val);
                        writer.WriteEndElement();
                    }
                    else
                    {
                        // Write all other elements.
                        bool isEmpty = reader.IsEmptyElement;
                        writer.WriteStartElement(reader.Name);
                        writer.WriteAttributes(reader, true);
                        if (isEmpty)
                        {
                            writer.WriteEndElement();
                        }
 
                    }
                    writer.WriteRaw("\n");
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // Closes the elements that are not string elements, which were opened in the
                    // else branch above.
                    writer.WriteEndElement();
                    writer.WriteRaw("\n");
                }
                else if (reader.NodeType == XmlNodeType.Comment)
                {
                    writer.WriteRaw("\n");
                    writer.WriteComment(reader.Value);
                    writer.WriteRaw("\n");
                }
            }
 
            // The writer is flushed and closed before the swap, so the temp file is complete when
            // it replaces the table.
            writer.Flush();
            writer.Close();
            reader.Close();
            file.Close();
 
            //Replace the file
            HandleReplaceFile(stringtablePath, tempstringtablePath);
        }  
    }
    // Take 2 file paths. Create a backup of the "old file", and move the "new file" to take its place.
    protected static void HandleReplaceFile(string oldFilePath, string newFilePath)
    {
        // Only when both files exist does the new file take the old one's place; the old one is
        // kept as a ".bak" beside it. Errors are printed and not thrown.
        try
        {
            if (File.Exists(oldFilePath) && File.Exists(newFilePath))
            {
                string oldFileName = Path.GetFileName(oldFilePath);
                // Make a backup of the old file.
                string backup = Path.GetDirectoryName(oldFilePath) + "\\" + oldFileName + ".bak";
                // Replace the old file with new file, and make backup copy of the old file.
                File.Replace(newFilePath, oldFilePath, backup);
            }
        }
        catch (Exception e1)
        {
            Console.WriteLine("Error in HandleReplaceFile(): " + e1.Message);
        }
    }
 
    /// <summary>
    /// Private storage behind SpecialXMLNodeFunc.
    /// </summary>
    protected static event Func<XmlNode, string> mSpecialXMLNodeFunc = null;
 
    public static string ParseSpecialTag(XmlNode node)
    {
        if (mSpecialXMLNodeFunc != null)
        {
            // With several handlers bound, all of them run and the last one's return value is the
            // result.
            return mSpecialXMLNodeFunc(node);
        }
        return null;
    }
}
