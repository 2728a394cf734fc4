/*
 * Builds, once at first use, a registry of savegame-relevant types by scanning every type in the
 * assemblies loaded at that moment: enums marked with SaveEnum, and other types carrying a
 * SaveVersion attribute with its version number. Writers serialize this registry with SaveVersions
 * and SaveEnumMap, and FSavegameReader reads it back with LoadVersions and LoadEnumMap, which key
 * types by assembly-qualified name and warn on and skip anything they cannot resolve. The enum map
 * lets saved numeric enum values be matched to current members by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class FSavegameStaticData
{
    public const int cOverallSaveVersion = 2;
    //Keep track of all enums decorated with the savegame enum flag
    private static HashSet<Type> mEnumsToSave;
    //Keep track of all versions decorated with the savegame versioning flag
    private static Dictionary<Type, int> mSaveVersionInfo;

    static FSavegameStaticData()
    {
        mEnumsToSave = new HashSet<Type>();
        mSaveVersionInfo = new Dictionary<Type, int>();
                        
        // Assemblies loaded after this static constructor has run are never scanned.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			foreach (var type in GetLoadableTypes(assembly))
			{
				if (type.IsEnum)
				{
					if (type.IsDefined(typeof(SaveEnum), false))
					{
						mEnumsToSave.Add(type);
					}
				}
				else
				{
					// This overload also searches base classes, subject to the attribute's own
					// inheritance setting.
					SaveVersion attribute = (SaveVersion)Attribute.GetCustomAttribute(type, typeof(SaveVersion));
					if (attribute != null)
					{
						mSaveVersionInfo[type] = attribute.Version;
					}
				}
		    }
		}
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // When some types fail to load, the exception still carries the ones that did, with
            // nulls for the rest; those nulls are dropped.
            return Array.FindAll(e.Types, t => t != null);
        }
    }

    public static int GetCurrentVersion(Type type)
    {
        int val = 0;
        if (!mSaveVersionInfo.TryGetValue(type, out val))
        {
            FCoreUtil.Warning("FSaveGameStaticData couldn't map a version from type '{0}'", type.Name);
            // Types without SaveVersion get -1 along with a warning.
            val = -1;
        }
        return val;
    }

    public static void SaveVersions(FBinWriter writer)
    {
        // Layout: count, then per type its assembly-qualified name and int version, with no chunk
        // markers.
        writer.Write(mSaveVersionInfo.Count);
        foreach (var kvp in mSaveVersionInfo)
        {
            writer.Write(kvp.Key.AssemblyQualifiedName);
            writer.Write(kvp.Value);
        }
    }

    public static Dictionary<Type, int> LoadVersions(FBinReader reader)
    {
        Dictionary<Type, int> ret = new Dictionary<Type, int>();
        int versionsCount = reader.ReadInt();
        for (int i = 0; i < versionsCount; ++i)
        {
            string typeName = reader.ReadString();
            int version = reader.ReadInt();
            Type t = Type.GetType(typeName);
            if (t == null)
            {
                FCoreUtil.Warning("Could not find type '" + typeName + "' which had a version in the savegame version info.");
                // The version is already consumed, so skipping keeps the stream aligned for the
                // next pair.
                continue;
            }
            ret[t] = version;
        }
        return ret;
    }

    public static void SaveEnumMap(FBinWriter writer)
    {
        writer.BeginChunk("EnumMap");
        writer.Write(mEnumsToSave.Count);
        foreach (Type enumType in mEnumsToSave)
        {
            writer.BeginChunk("EnumMapEntry");
            writer.Write(enumType.AssemblyQualifiedName);
            // GetNames and GetValues list members in the same order, so names[i] pairs with
            // vals[i].
            string[] names = Enum.GetNames(enumType);
            Array vals = Enum.GetValues(enumType);
            int enumCount = names.Length;
            writer.Write(enumCount);
            for (int i = 0; i < enumCount; ++i)
            {
                writer.Write(names[i]);
                // Values are widened to long; a ulong value above long.MaxValue makes
                // Convert.ToInt64 throw.
                writer.Write(Convert.ToInt64(vals.GetValue(i)));
            }
            writer.EndChunk("EnumMapEntry");
        }
        writer.EndChunk("EnumMap");
    }

    public static bool IsSaveEnum<T>()
    {
        return mEnumsToSave.Contains(typeof(T));
    }

    public static Dictionary<Type, FSaveEnumInfo> LoadEnumMap(FBinReader reader)
    {
        Dictionary<Type, FSaveEnumInfo> ret = new Dictionary<Type, FSaveEnumInfo>();
        reader.BeginChunk("EnumMap", true);
        int typesCount = reader.ReadInt();
        for (int i = 0; i < typesCount; ++i)
        {
            reader.BeginChunk("EnumMapEntry", true);
            string typeName = reader.ReadString();
            Type t = Type.GetType(typeName);
            if (t == null)
            {
                FCoreUtil.Warning("Could not find enum type for '" + typeName + "' which was found in the savegame map");
                // An unknown type skips the remainder of its entry chunk instead of parsing its
                // names.
                reader.SkipRestOfChunk("EnumMapEntry", true);
                continue;
            }
            FSaveEnumInfo info = new FSaveEnumInfo();

            int namesCount = reader.ReadInt();
            for (int j = 0; j < namesCount; ++j)
            {
                string enumName = reader.ReadString();
                long enumVal = reader.ReadLong();
                try
                {
                    // Matching is by name: the saved number maps to whichever current member has
                    // that name, and names removed since saving are warned about and left out.
                    object enumObj = System.Enum.Parse(t, enumName);
                    info.ValToEnum[enumVal] = enumObj;
                }
                catch (ArgumentException)
                {
                    FCoreUtil.Warning(t.ToString() + " no longer has a value for " + enumName);
                }
            }
            ret[t] = info;
            reader.EndChunk("EnumMapEntry", true);
        }

        reader.EndChunk("EnumMap", true);
        return ret;
    }
}
