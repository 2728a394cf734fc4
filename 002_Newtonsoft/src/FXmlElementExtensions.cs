/*
 * Reads typed values from System.Xml elements and writes them back, all as extension methods.
 * Readers take an attribute or a named direct child, pass its text to FParse or FEnum, and fall
 * back to a caller's default. Most types get three overloads: a ref result with a success flag, a
 * ref result plus a default, and a returned value with a default. Dictionary and list readers find
 * a container with GetChild, then treat each element child as a Key/Value entry or a list item.
 * The AddChildDict and AddChildList writers build that container-and-entries layout through
 * AddChild and AddAttributes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

public static class FXmlElementExtensions
{
  #region Attribs

  /// <summary>
  /// On success the parsed value replaces result; on failure result keeps whatever the caller put
  /// there and false is returned. GetAttribute yields an empty string rather than null for a
  /// missing attribute, so FParse decides how a missing attribute is treated.
  /// </summary>
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref float result)				{ float val; if (FParse.TryParseFloat(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
  /// <summary>
  /// The default-taking overload hands result to FParse as an out parameter, so what result holds
  /// on failure depends on FParse.TryParseFloat's handling of defaultResult.
  /// </summary>
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref float result, float defaultResult){ return FParse.TryParseFloat (element.GetAttribute(attribName), out result,	defaultResult); }
  /// <summary>
  /// Returns the value directly, leaving the choice between the parsed value and defaultResult to
  /// FParse.ParseFloat.
  /// </summary>
  public static float GetAttrib(this System.Xml.XmlElement element, string attribName, float defaultResult)									{ return FParse.ParseFloat  (element.GetAttribute(attribName),			defaultResult); }

  public static ulong GetAttrib(this System.Xml.XmlElement element, string attribName, ulong defaultResult)										{ return FParse.ParseUlong	(element.GetAttribute(attribName),			defaultResult); }

  /// <summary>
  /// The DateTime, int, long and bool overloads below follow the same three shapes as the float
  /// ones above, each with its matching FParse method.
  /// </summary>
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref DateTime result)						{ DateTime val; if (FParse.TryParseDateTime(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref DateTime result, DateTime defaultResult){ return FParse.TryParseDateTime (element.GetAttribute(attribName), out result,	defaultResult); }
  public static DateTime GetAttrib(this System.Xml.XmlElement element, string attribName, DateTime defaultResult)					{ return FParse.ParseDateTime	(element.GetAttribute(attribName),			defaultResult); }

  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref int result)				{ int val; if (FParse.TryParseInt(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref int result, int defaultResult){ return FParse.TryParseInt (element.GetAttribute(attribName), out result,	defaultResult); }
  public static int GetAttrib(this System.Xml.XmlElement element, string attribName, int defaultResult)									{ return FParse.ParseInt  (element.GetAttribute(attribName),			defaultResult); }

  public static uint GetAttrib(this System.Xml.XmlElement element, string attribName, uint defaultResult)										{ return FParse.ParseUint	(element.GetAttribute(attribName),			defaultResult); }

  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref long result)				{ long val; if (FParse.TryParseLong(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref long result, long defaultResult){ return FParse.TryParseLong (element.GetAttribute(attribName), out result,	defaultResult); }
  public static long GetAttrib(this System.Xml.XmlElement element, string attribName, long defaultResult)						{ return FParse.ParseLong  (element.GetAttribute(attribName),			defaultResult); }

  public static bool GetAttrib	(this System.Xml.XmlElement element, string attribName, ref bool result) { bool val; if (FParse.TryParseBool(element.GetAttribute(attribName), out val)) { result = val; return true; } return false; }
  public static bool GetAttrib	(this System.Xml.XmlElement element, string attribName, ref bool result, bool defaultResult){ return FParse.TryParseBool (element.GetAttribute(attribName), out result,	defaultResult); }
  public static bool GetAttrib	(this System.Xml.XmlElement element, string attribName, bool defaultResult)					{ return FParse.ParseBool	(element.GetAttribute(attribName), defaultResult); }

  /// <summary>
  /// The string overloads go through the null-returning GetAttrib(attribName) below, so an
  /// attribute that is present but empty counts as found and yields "", unlike the parsed types.
  /// </summary>
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref string result)
  {
    string attrib = element.GetAttrib(attribName);
    if (attrib != null)
    {
      result = attrib;
      return true;
    }
    return false;

  }
  
  /// <summary>
  /// Unlike the ref-only overload above, this one always writes result: the attribute value if
  /// present, otherwise defaultResult, with false reporting that the default was used.
  /// </summary>
  public static bool GetAttrib(this System.Xml.XmlElement element, string attribName, ref string result, string defaultResult)
  {
    result = element.GetAttrib(attribName);
    if (result == null)
    {
      result = defaultResult;
      return false;
    }
    return true;
  }

  /// <summary>
  /// An empty attribute is returned as "", not replaced by defaultResult; only a missing one falls
  /// back.
  /// </summary>
  public static string GetAttrib(this System.Xml.XmlElement element, string attribName, string defaultResult)
  {
    string attrib = element.GetAttrib(attribName);
    if (attrib == null)
      attrib = defaultResult;
    return attrib;

    
  }

  //Get null if not present
  public static string GetAttrib(this System.Xml.XmlElement element, string attribName)
  {
    // HasAttribute separates a missing attribute (null) from an empty one (""), since GetAttribute
    // alone returns "" for both.
    if (!element.HasAttribute(attribName))
      return null;
    return element.GetAttribute(attribName);
  }

  public static System.Guid GetAttrib(this System.Xml.XmlElement element, string attribName, System.Guid defaultResult)
  {
    System.Guid result;
    // The null default makes a missing attribute arrive as null; IsNullOrEmpty then sends both
    // missing and empty values to defaultResult.
    string guidString = element.GetAttrib(attribName, null);
    if (String.IsNullOrEmpty(guidString))
      result = defaultResult;
    else
    {
      // The Guid string constructor throws on malformed text, and the catch turns any such failure
      // into defaultResult instead of letting it escape.
      try
      {
        result = new System.Guid(guidString);
      }
      catch (Exception)
      {
        result = defaultResult;
      }
    }
    return result;
  }



  /// <summary>
  /// Get an enum out of an attribute.  Returns true if the attribute was filled.
  /// </summary>
  public static bool GetAttribEnum<T>(this System.Xml.XmlElement element, string attribName, ref T result) where T : struct, IConvertible
  {
    // The null-returning GetAttrib is used, so a missing attribute reaches FEnum.TryParse as null,
    // not as an empty string.
    if (FEnum.TryParse<T>(element.GetAttrib(attribName), ref result))
      return true;
    return false;
  }
	
  /// <summary>
  /// Get an enum out of an attribute.  Returns true if the attribute was filled.  If the attribute wasn't
  /// filled returns false AND fills result with defaultResult.
  /// </summary>
  public static bool GetAttribEnum<T>(this System.Xml.XmlElement element, string attribName, ref T result, T defaultResult) where T : struct, IConvertible
  {
    // On failure result is overwritten with defaultResult, so after this call it always holds
    // either the parsed enum or the default.
    if (!element.GetAttribEnum(attribName, ref result))
    {
      result = defaultResult;
      return false;
    }
    return true;
  }
  
  /// <summary>
  /// Get an enum out of an attribute.  Returns defaultResult if the attribute was not filled.
  /// </summary>
  public static T GetAttribEnum<T>(this System.Xml.XmlElement element, string attribName, T defaultResult) where T : struct, IConvertible
  {
    // Seeding result with defaultResult before the ref call is what makes a failed parse return
    // the default, as long as FEnum.TryParse leaves result alone when it fails.
    T result = defaultResult;
    element.GetAttribEnum<T>(attribName, ref result);
    return result;
  }

  /// <summary>
  /// Get a set of enums out of a delimited attribute.  Returns an empty set if the attribute is null or empty.
  /// Stops at the first entry that is not a valid enum and returns what was read so far.
  /// </summary>
  public static HashSet<T> GetAttribEnum<T>(this System.Xml.XmlElement element, string attribName, char delimiter) where T : struct, IConvertible
  {
    HashSet<T> results = new HashSet<T>();
    // A missing attribute becomes String.Empty here, so one emptiness check below covers both
    // missing and empty attributes.
    string attribute = element.GetAttrib(attribName, String.Empty);
    if (String.IsNullOrEmpty(attribute)) return results;
    // RemoveEmptyEntries drops the gaps from doubled or trailing delimiters, so with ',' the text
    // "A,,B," splits into just "A" and "B".
    string[] enumStrings = attribute.Split(new char[]{delimiter}, StringSplitOptions.RemoveEmptyEntries);
    foreach (string enumString in enumStrings)
    {
      T result = default(T);
      // Reading stops at the first bad token rather than skipping it. For "A,X,B" with X invalid
      // the result is {A}, and B is never read. Repeated names collapse, since the result is a
      // set.
      if (!FEnum.TryParse<T>(enumString, ref result)) return results;
      results.Add(result);
    }
    return results;
  }
  #endregion Attribs


  #region Child Nodes

  /// <summary>
  /// Retrieves first direct child XmlElement with the given name, or null if not found
  /// </summary>
  public static System.Xml.XmlElement GetChild(this System.Xml.XmlElement element, string name)
  {
    // Only immediate children are checked, not deeper descendants, and Name is compared exactly,
    // including any namespace prefix and letter case.
    foreach (System.Xml.XmlNode node in element.ChildNodes)
      if ((node.NodeType == System.Xml.XmlNodeType.Element) && (node.Name == name))
        return node as System.Xml.XmlElement;
    return null;
  }
  
  /// <summary>
  /// Get the inner text of the named child element, or defaultResult if it does not exist
  /// </summary>
  public static string GetChildValue(this System.Xml.XmlElement element, string name, string defaultResult)
  {
    // A child that exists but is empty returns its InnerText "", not defaultResult; the numeric
    // and bool overloads below instead pass the text to FParse with the default.
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    return child.InnerText;
  }
  
  public static int GetChildValue(this System.Xml.XmlElement element, string name, int defaultResult)
  {
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    return FParse.ParseInt(child.InnerText, defaultResult);
  }

  public static ulong GetChildValue(this System.Xml.XmlElement element, string name, ulong defaultResult)
  {
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    return FParse.ParseUlong(child.InnerText, defaultResult);
  }

  public static uint GetChildValue(this System.Xml.XmlElement element, string name, uint defaultResult)
  {
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    return FParse.ParseUint(child.InnerText, defaultResult);
  }

  public static float GetChildValue(this System.Xml.XmlElement element, string name, float defaultResult)
  {
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    return FParse.ParseFloat(child.InnerText, defaultResult);
  }

  public static bool GetChildValue(this System.Xml.XmlElement element, string name, bool defaultResult)
  {
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    return FParse.ParseBool(child.InnerText, defaultResult);
  }

  /// <summary>
  /// InnerText is read as a tick count, matching what the DateTime AddChild overload writes, and
  /// the default's own ticks are used when parsing fails.
  /// </summary>
  public static DateTime GetChildValue(this System.Xml.XmlElement element, string name, DateTime defaultResult, DateTimeKind dateTimeKind = DateTimeKind.Unspecified)
  {
    XmlElement child = element.GetChild(name);
    if (child == null)
      return defaultResult;
    long ticks = FParse.ParseLong(child.InnerText, defaultResult.Ticks);
    // The Kind of the result comes from dateTimeKind, not from defaultResult. A missing child
    // returns defaultResult unchanged, but an unparseable one returns its ticks with dateTimeKind,
    // so a Utc default comes back with Kind Unspecified when the parameter is left at its default.
    return new DateTime(ticks, dateTimeKind);
  }

  public static Dictionary<string, bool> GetChildDictBool(this System.Xml.XmlElement element, string childName, string keyName = "Key", string valueName = "Value", bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    // returnNull lets callers tell a missing container (null) apart from one with no entries (an
    // empty dictionary).
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new Dictionary<string, bool>();
    }

    Dictionary<string, bool> result = new Dictionary<string, bool>();

    // Every element child is read as an entry, whatever its tag name, while text, comment and
    // whitespace nodes are skipped.
    foreach (XmlNode childNode in child.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement entryElement = childNode as XmlElement;

        // Entries without a key attribute are skipped, and so are entries whose value fails to
        // parse as bool. A repeated key is kept once, with the value from the last entry, because
        // the indexer overwrites it.
        string key = entryElement.GetAttrib(keyName);
        if (key != null)
        {
          bool b = false;

          if (entryElement.GetAttrib(valueName, ref b))
            result[key] = b;
        }
      }
    }
    return result;
  }

  public static Dictionary<string, int> GetChildDictInt(this System.Xml.XmlElement element, string childName, string keyName = "Key", string valueName = "Value", bool returnNull = false)
  {
    // Same entry walk as GetChildDictBool, with values read through the int GetAttrib overload.
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new Dictionary<string, int>();
    }

    Dictionary<string, int> result = new Dictionary<string, int>();

    foreach (XmlNode childNode in child.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement entryElement = childNode as XmlElement;

        string key = entryElement.GetAttrib(keyName);
        if (key != null)
        {
          int value = 0;

          if (entryElement.GetAttrib(valueName, ref value))
            result[key] = value;
        }
      }
    }
    return result;
  }

  public static Dictionary<int, int> GetChildDictIntInt(this System.Xml.XmlElement element, string childName, int defaultKey, string keyName = "Key", string valueName = "Value", bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new Dictionary<int, int>();
    }

    Dictionary<int, int> result = new Dictionary<int, int>();

    foreach (XmlNode childNode in child.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement entryElement = childNode as XmlElement;

        // defaultKey stands in for a missing or unparseable key, so an entry whose real key equals
        // defaultKey is dropped too. With defaultKey -1, an entry Key="-1" never reaches the
        // dictionary.
        int key = entryElement.GetAttrib(keyName, defaultKey);
        if (key != defaultKey)
        {
          int value = 0;

          if (entryElement.GetAttrib(valueName, ref value))
            result[key] = value;
        }
      }
    }
    return result;
  }

  public static Dictionary<int, string> GetChildDictIntString(this System.Xml.XmlElement element, string childName, int defaultKey, string keyName = "Key", string valueName = "Value", bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new Dictionary<int, string>();
    }

    Dictionary<int, string> result = new Dictionary<int, string>();

    foreach (XmlNode childNode in child.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement entryElement = childNode as XmlElement;

        int key = entryElement.GetAttrib(keyName, defaultKey);
        if (key != defaultKey)
        {
          // The string GetAttrib overload returns false only when the value attribute is missing,
          // so an empty Value="" is stored as "".
          string value = "";

          if (entryElement.GetAttrib(valueName, ref value))
            result[key] = value;
        }
      }
    }
    return result;
  }

  public static Dictionary<string, DateTime> GetChildDictDateTimeTicks(this System.Xml.XmlElement element, string childName, string keyName = "Key", string valueName = "Value", bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new Dictionary<string, DateTime>();
    }

    Dictionary<string, DateTime> result = new Dictionary<string, DateTime>();

    foreach (XmlNode childNode in child.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement entryElement = childNode as XmlElement;

        string key = entryElement.GetAttrib(keyName);
        if (key != null)
        {
          long value = 0;
          // Values are read as raw tick counts and built with new DateTime(value), giving Kind
          // Unspecified. This matches AddChildDictDateTimeTicks, not the DateTime AddChildDict
          // overload, which writes "O" text that the long parse would not take.
          if (entryElement.GetAttrib(valueName, ref value))
            result[key] = new DateTime(value);
        }
      }
    }
    return result;
  }

  public static Dictionary<string, string> GetChildDictString(this System.Xml.XmlElement element, string childName, string keyName = "Key", string valueName = "Value", bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new Dictionary<string, string>();
    }
    

    Dictionary<string, string> result = new Dictionary<string, string>();

    foreach (XmlNode childNode in child.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement entryElement = childNode as XmlElement;

        string key = entryElement.GetAttrib(keyName);
        if (key != null)
        {
          // Both attributes are fetched with the null-returning GetAttrib, so an entry needs both
          // present but either may be empty.
          string value = entryElement.GetAttrib(valueName);
          if (value != null)
            result[key] = value;
        }
      }
    }
    return result;
  }


  public static List<string> GetChildListString(this System.Xml.XmlElement element, string childName, bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new List<string>();
    }


    List<string> result = new List<string>();

    // Elements() with no name yields every element child in document order, so entries can use any
    // tag name.
    foreach (XmlElement entryElement in child.Elements())
    {
      // Each entry's whole InnerText is stored, including text from nested elements, and an empty
      // entry adds "".
      string value = entryElement.InnerText;
      if (value != null)
        result.Add(value);
    }
    return result;
  }

  public static List<int> GetChildListInt(this System.Xml.XmlElement element, string childName, bool returnNull = false)
  {
    XmlElement child = element.GetChild(childName);
    if (child == null)
    {
      if (returnNull)
      {
        return null;
      }
      return new List<int>();
    }

    List<int> result = new List<int>();

    foreach (XmlElement entryElement in child.Elements())
    {
      string value = entryElement.InnerText;
      if (value != null)
      {
        int i = -1;
        // int.TryParse uses the current culture and default number style, and entries that fail to
        // parse are left out rather than stopping the loop.
        if (int.TryParse(value, out i))
          result.Add(i);
      }
    }
    return result;
  }

  #endregion Child Nodes



  #region Create Nodes


  /// <summary>
  /// Create a new element, append it to specified parent node
  /// </summary>
  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName)
  {
    // The child is created in the parent's NamespaceURI so it stays in the same namespace as its
    // parent. This needs element.OwnerDocument, which is null when the element is itself an
    // XmlDocument.
    System.Xml.XmlElement newElement = element.OwnerDocument.CreateElement(childName, element.NamespaceURI);
    element.AppendChild(newElement);
    return newElement;
  }

  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, string childValue, params object[] attributePairs)
  {
    System.Xml.XmlElement newElement = element.OwnerDocument.CreateElement(childName, element.NamespaceURI);
    // A null childValue leaves the element with no text node, which is how the dictionary writers
    // create attribute-only entries.
    if (childValue != null)
      newElement.InnerText = childValue;
    element.AppendChild(newElement);
    // Attributes are added after the element is attached. Pairs with a null value are skipped by
    // AddAttributes.
    newElement.AddAttributes(attributePairs);
    return newElement;
  }

  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, ulong childValue, params object[] attributePairs)
  {
    return element.AddChild(childName, childValue.ToString("G"), attributePairs);
  }

  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, float childValue, params object[] attributePairs)
  {
    // "R" with the invariant culture gives text that parses back to the same float regardless of
    // the machine's locale. The int and bool overloads use plain ToString, and bool comes out as
    // "True" or "False".
    return element.AddChild(childName, childValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture), attributePairs);
  }
  
  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, int childValue, params object[] attributePairs)
  {
    return element.AddChild(childName, childValue.ToString(), attributePairs);
  }

  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, bool childValue, params object[] attributePairs)
  {
    return element.AddChild(childName, childValue.ToString(), attributePairs);
  }

  public static System.Xml.XmlElement AddChild(this System.Xml.XmlElement element, string childName, DateTime childValue, params object[] attributePairs)
  {
    // Dates are stored as tick counts, which is the form the DateTime GetChildValue overload reads
    // back.
    return element.AddChild(childName, childValue.Ticks.ToString(), attributePairs);
  }

  #endregion Create Nodes


  #region Write to Xml

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, float> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    // Each pair becomes an attribute-only entry element; the float is formatted up front with "R"
    // invariant, since AddAttributes would otherwise call plain ToString on it.
    foreach (KeyValuePair<string, float> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
    return child;
  }

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, int> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    // The int is passed boxed and turned into text by AddAttributes' ToString call, so it uses the
    // current culture's formatting.
    foreach (KeyValuePair<string, int> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value);
    return child;
  }

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<int, int> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    foreach (KeyValuePair<int, int> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value);
    return child;
  }

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<int, string> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    // A null string value is dropped by AddAttributes, so the entry is written with only its key
    // attribute, and GetChildDictIntString will skip it on reading.
    foreach (KeyValuePair<int, string> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value);
    return child;
  }

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, string> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    foreach (KeyValuePair<string, string> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value);
    return child;
  }

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, bool> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    foreach (KeyValuePair<string, bool> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value);
    return child;
  }

  public static System.Xml.XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, DateTime> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    // "O" is the round-trip date format, which keeps Kind and offset. GetChildDictDateTimeTicks
    // cannot read this output; use AddChildDictDateTimeTicks for ticks.
    foreach (KeyValuePair<string, DateTime> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value.ToString("O"));
    return child;
  }

  public static System.Xml.XmlElement AddChildDictDateTimeTicks(this System.Xml.XmlElement element, string childName, Dictionary<string, DateTime> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    foreach (KeyValuePair<string, DateTime> pair in dict)
      child.AddChild(entryName, null, keyName, pair.Key, valueName, pair.Value.Ticks);
    return child;
  }


  /// <summary>
  /// List items go into each entry's text rather than an attribute, matching what
  /// GetChildListString and GetChildListInt read back.
  /// </summary>
  public static System.Xml.XmlElement AddChildList(this System.Xml.XmlElement element, string childName, IEnumerable<string> list, string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    // A null item creates an empty entry element, which GetChildListString reads back as "".
    foreach (string value in list)
      child.AddChild(entryName, value);
    return child;
  }

  public static System.Xml.XmlElement AddChildList(this System.Xml.XmlElement element, string childName, IEnumerable<int> list, string entryName = "Entry")
  {
    XmlElement child = element.AddChild(childName);
    foreach (int value in list)
      child.AddChild(entryName, value);
    return child;
  }


  #endregion Write to Xml

  /// We use attributePairs so the call is *attribute name followed by attribute value.  the string type allows us to write literal strings, e.g. url="http://....."
  /// <example>
  /// El.AddAttributes(name,resultName,
  ///                  scale3x,scale3y);
  /// </example>
  public static void AddAttributes(this System.Xml.XmlElement element, params object[] attributePairs)
  {
    // The length must be even; ("a", 1, "b") throws before any attribute is added, so the element
    // is not left half-filled.
    if ((attributePairs.Length % 2) != 0)
      throw new System.ArgumentException("Attributes params must be in name, value pairs");
    for (int attribIndex = 0; attribIndex < attributePairs.Length; attribIndex += 2)
    {
      // A null value skips its whole pair, so ("Key", "a", "Value", null) adds only Key="a".
      if (attributePairs[attribIndex + 1] == null)
        continue;
      // The name is cast with 'as', so a non-string name becomes null and is passed to
      // CreateAttribute as is.
      XmlAttribute attrib = element.OwnerDocument.CreateAttribute(attributePairs[attribIndex] as System.String);
      attrib.Value = attributePairs[attribIndex + 1].ToString();
      element.Attributes.Append(attrib);
    }

  }
  
  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, string attribValue)
  {
    // The attribute is created without a namespace URI, unlike AddChild's elements.
    XmlAttribute attrib = element.OwnerDocument.CreateAttribute(attribName);
    attrib.Value = attribValue;
    element.Attributes.Append(attrib);
    return attrib;
  }

  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, int attribValue)
  {
    return element.AddAttribute(attribName,attribValue.ToString() );
  }

  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, uint attribValue)
  {
    return element.AddAttribute(attribName,attribValue.ToString() );
  }

  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, ulong attribValue)
  {
    return element.AddAttribute(attribName,attribValue.ToString() );
  }

  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, float attribValue)
  {
    // As in AddChild, floats use "R" invariant for locale-independent round-tripping, while the
    // integer and bool overloads use plain ToString.
    return element.AddAttribute(attribName,attribValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture) );
  }
  
  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, DateTime attribValue)
  {
    // "O" writes the round-trip ISO 8601 form, including Kind, rather than the tick count that
    // AddChild uses for dates.
    return element.AddAttribute(attribName,attribValue.ToString("O") );
  }

  public static System.Xml.XmlAttribute AddAttribute(this System.Xml.XmlElement element, string attribName, bool attribValue)
  {
    return element.AddAttribute(attribName,attribValue.ToString() );
  }

  public static string ConvertDocToString(this System.Xml.XmlElement element, bool indent = true)
  {
    using (StringWriter stringWriter = new FUTF8StringWriter())
    {
      using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
      {
        if (indent)
          xmlTextWriter.Formatting = Formatting.Indented;
        // The whole OwnerDocument is saved, not just this element, so calling this on any element
        // gives the full document text.
        element.OwnerDocument.Save(xmlTextWriter);
        return stringWriter.ToString();
      }
    }
  }
  
  /// <summary>
  /// Loops through child element nodes, returning them as XmlElements
  /// Note, ignores whitespace
  /// </summary>
  public static IEnumerable<XmlElement> Elements(this XmlNode root, string elementName = null)
  {
    // This is a lazy iterator, so nodes are checked only as the caller enumerates them; a null
    // elementName matches every element child.
    foreach (XmlNode child in root.ChildNodes)
      if (child.NodeType == XmlNodeType.Element)
        if ((elementName == null) || (elementName == child.Name))
        {
          XmlElement childElement = child as XmlElement;
          yield return childElement;
        }
  }

  public static void RemoveFromParent(this System.Xml.XmlElement element)
  {
    // A detached element is a no-op rather than a NullReferenceException.
    if (element.ParentNode == null)
      return; // Already removed from parent, perhaps?
    element.ParentNode.RemoveChild(element);
  }


  /// <summary>
  /// Recursively calls the 'enter' function first then the 'exit' function on each node
  /// </summary>
  public static void DoDepthFirst(this XmlNode root, Action<XmlNode> enterFunc, Action<XmlNode> exitFunc)
  {
    // enterFunc runs before a node's children and exitFunc after them, so for <a><b/></a> the
    // calls are enter a, enter b, exit b, exit a. Text and comment nodes are visited too, since
    // the loop is over all child nodes.
    enterFunc(root);
    foreach (XmlNode child in root)
      DoDepthFirst(child, enterFunc, exitFunc);
    exitFunc(root);
  }
}
