using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;

/** Config is a system for setting variables in code or from a relatively simple text script.
 * Use config for settings that MIGHT need to be set from a config file, but DO NOT put them
 * in to a config. They are simply accessed via a property.
 */
public class FConfigSystem
{
    protected class FConfigEntry
    {
        public Type ConfigType;
        public Action<object> Setter;
        public Func<object> Getter;
    }

    /** All the possible config entries based on code */
    protected static FCaseInsensitiveDictionary<FConfigEntry> mConfigEntries = new FCaseInsensitiveDictionary<FConfigEntry>();

    /** All config entries name->val that did not have a matching property in code */
    protected static FCaseInsensitiveDictionary<string> mNonPropertyStrings = new FCaseInsensitiveDictionary<string>();

    /** Add all the statics/constants of the given type, either fields or properties */
    public static void AddClass(Type type)
    {
        var properties = type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
        foreach (var pi in properties)
        {
            var entry = new FConfigEntry
            {
                ConfigType = pi.PropertyType,
                Setter = x => pi.SetValue(null, x, null),
                Getter = () => pi.GetValue(null, null)
            };
            AddConfigEntry(pi.Name, entry);
        }

        var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
        foreach (var fi in fields)
        {
            var entry = new FConfigEntry
            {
                ConfigType = fi.FieldType,
                Setter = x => fi.SetValue(null, x),
                Getter = () => fi.GetValue(null)
            };
            AddConfigEntry(fi.Name, entry);
        }
    }

    /** Add a single entry given a name, type, and getter and setter */
    protected static void AddConfigEntry(string name, FConfigEntry entry)
    {
        var existing = mConfigEntries.Get(name);
        if (existing != null)
        {
            return;
        }
        mConfigEntries[name] = entry;
    }


    /** Read a given config file into the underlying dictionaries */
    public static void ProcessFile(string path)
    {
        string fileContents = null;

        try
        {
            fileContents = File.ReadAllText(path);
        }
        catch (Exception)
        {
            return;
        }

        ProcessString(fileContents);
    }

    /** Read the given string into lines and set each config statement */
    public static void ProcessString(string str)
    {
        string[] splits = str.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);

        for (int i = 0; i < splits.Length; i++)
        {
            // Replace curly quotes with straight quotes
            string trimmedLine = splits[i].Replace('‘', '\'').Replace('’', '\'').Replace('“', '"').Replace('”', '"').Trim();

            if (trimmedLine.Length == 0)
            {
                continue;
            }
            if (trimmedLine.Length >= 2 && trimmedLine[0] == '/' && trimmedLine[1] == '/')
            {
                //Comment
                continue;
            }
            int eqSignInd = trimmedLine.IndexOf('=');
            if (eqSignInd < 0)
            {
                //Just a name on its own - turn that one on if possible, or warn.
                bool isTrue = true;
                if (trimmedLine[0] == '-')
                {
                    isTrue = false;
                    trimmedLine = trimmedLine.Substring(1);
                    trimmedLine = trimmedLine.Trim();
                }

                if (trimmedLine.Length <= 0)
                {
                    FCoreUtil.Error("empty config variable name on line " + i);
                    continue;
                }

                Set(trimmedLine, isTrue);
                continue;
            }
            string varName = trimmedLine.Substring(0, eqSignInd);
            varName = varName.Trim();
            if (varName.Length <= 0)
            {
                FCoreUtil.Error("empty config variable name on line " + i);
                continue;
            }
            string valStr = trimmedLine.Substring(eqSignInd + 1);
            valStr = valStr.Trim();
            if (valStr.Length <= 0)
            {
                FCoreUtil.Error("missing config data on line " + i);
                continue;
            }

            if (valStr[0] == '"')
            {
                int quoteTrimLen;
                if (valStr.Length >= 2 && valStr[valStr.Length - 1] == '"')
                    quoteTrimLen = valStr.Length - 2;
                else
                    quoteTrimLen = valStr.Length - 1;
                valStr = valStr.Substring(1, quoteTrimLen);
            }

            SetFromString(varName, valStr);
        }
    }


    /** Set a config variable based on name (ex: MAX_FPS) if possible.
     * This will recast the type to what is correct for the variable.
     * @return if true, config was set
     */
    public static bool Set<T>(string name, T val)
    {
        var entry = mConfigEntries.Get(name);
        if (entry == null)
        {
            //Not a registered config var!
            //This is fine, some scripts may set vars that do not exist.
            return false;
        }
        if (typeof(T) == entry.ConfigType)
        {
            entry.Setter(val);
            return true;
        }

        //Special cast
        if (entry.ConfigType == typeof(float) && typeof(T) == typeof(int))
        {
            entry.Setter(val);
            return true;
        }

        FCoreUtil.Error("Config for '" + name + "' is the wrong type. " + typeof(T) + ", should be " + entry.ConfigType);

        return false;
    }

    /** Get a string of a given config variable */
    public static string GetString(string name)
    {
        var entry = mConfigEntries.Get(name);
        if (entry != null)
        {
            var configVal = entry.Getter();
            if (configVal == null)
                return null;
            return configVal.ToString();
        }
        return mNonPropertyStrings.Get(name);
    }

    public static Type GetType(string name)
    {
        var entry = mConfigEntries.Get(name);
        if (entry != null)
        {
            return entry.ConfigType;
        }
        if (mNonPropertyStrings.ContainsKey(name))
        {
            return typeof(string);
        }
        return null;
    }


    /** Get a object of a given configuration variable */
    public static object Get(string name)
    {
        var entry = mConfigEntries.Get(name);
        if (entry != null)
        {
            object o = entry.Getter();
            return o;
        }
        return mNonPropertyStrings.Get(name);
    }


    /** Figure out what the string should be cast to (by finding a variable name in code)
   * and set it as that type */
    public static bool SetFromString(string name, string valString, bool allowCustom = true, bool quiet = false, bool emptyStringIsTrueForBool = false)
    {
        //Find the config type for this var
        Type configType = null;
        FConfigEntry entry = mConfigEntries.Get(name);
        if (entry != null)
        {
            configType = entry.ConfigType;
        }

        if (configType == null)
        {
            //If it is not a code-based var, we try parsing it as a string
            if (allowCustom)
            {
                mNonPropertyStrings[name] = valString;
                return true; //Say we worked...?
            }
            else
            {
                if (!quiet)
                    FCoreUtil.Error("Tried to set config '" + name + "' that does not exist, and allowCustom is false");

                return false;
            }
        }

        if (configType == typeof(string))
        {
            return Set<string>(name, valString);
        }

        if (configType == typeof(int))
        {
            int v;
            bool success = FParse.TryParseInt(valString, out v);
            if (success)
            {
                return Set<int>(name, v);
            }
        }
        else if (configType == typeof(float))
        {
            float v;
            bool success = FParse.TryParseFloat(valString, out v);
            if (success)
            {
                return Set<float>(name, v);
            }
        }
        else if (configType == typeof(Fix64))
        {
            Fix64 v;
            bool success = FParseCoreUtilTypes.TryParseFix64(valString, out v);
            if (success)
            {
                return Set<Fix64>(name, v);
            }
        }
        else if (configType == typeof(bool))
        {
            if (emptyStringIsTrueForBool && String.IsNullOrEmpty(valString))
                return Set<bool>(name, true);

            bool v;
            bool success = FParse.TryParseBool(valString, out v);
            if (success)
            {
                return Set<bool>(name, v);
            }
        }
        else
        {
            TypeConverter tc = TypeDescriptor.GetConverter(configType);
            try
            {
                object v = tc.ConvertFromInvariantString(valString);
                entry.Setter(v);
                return true;
            }
            catch
            {
            }
        }

        if (!quiet)
            FCoreUtil.Error("Could not convert '" + valString + "' to " + configType.Name + " for config: " + name);

        return false;
    }

    public static void Dump(Action<string> log)
    {
        foreach (var kvp in mConfigEntries)
        {
            var name = kvp.Key;
            var entry = kvp.Value;
            var configVal = entry.Getter();
            string valString;
            if (configVal == null)
                valString = "(null)";
            else
                valString = configVal.ToString();
            log(name + " = " + valString);
        }
        foreach (var kvp in mNonPropertyStrings)
        {
            log(kvp.Key + " = " + kvp.Value);
        }
    }
}
