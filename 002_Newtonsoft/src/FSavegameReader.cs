/*
 * Reads a savegame made of a tagged header and a compressed payload. StartLoad checks the tag on
 * the file reader, picks the compression mode and decompresses the whole payload into the
 * MemoryStream given to the FBinReader base, so every inherited Read call afterwards reads that
 * decompressed copy, while BinReader still exposes the raw file reader. The version map and enum
 * map are read first from it. An id-to-object table lets repeated references such as types be
 * stored in full once, and enums saved as longs are remapped by member name.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class FSavegameReader : FBinReader
{
    protected FBinReader mInputReader;
    protected bool mDisposeReader = false;
    protected Dictionary<Type, int> mVersionMap;
    protected Dictionary<Type, FSaveEnumInfo> mEnumLoadMap;
    public FBinReader BinReader
    {
        get
        {
            return mInputReader;
        }
    }
    /// <summary>
    /// Shared by LoadTypeRef and callers of AddLoadRef and GetLoadRef; a later AddLoadRef for the
    /// same id replaces the earlier object.
    /// </summary>
    protected Dictionary<int, object> mSavegameIDToRef = new Dictionary<int, object>();


    public FSavegameReader(FBinReader reader, bool disposeReader, string fileTag) : base(new MemoryStream())
    {
        mInputReader = reader;
        mDisposeReader = disposeReader;
        StartLoad(fileTag);
    }

    public FSavegameReader(string filename, string fileTag) : base(new MemoryStream())
    {
        mInputReader = FBinReader.CreateForFile(filename);
        mDisposeReader = true;
        StartLoad(fileTag);
    }

    protected void StartLoad(string fileTag)
    {
        int fileVersion = -1;
        // A failed tag check aborts construction with FSavegameLoadException.
        if (!mInputReader.ReadTag(fileTag, out fileVersion, 2))
        {
            throw new FSavegameLoadException("Invalid header");
        }

        // Check if we store additional decompression option
        FSavegameCompressionMode compressionMode = FSavegameCompressionMode.LZMA;
        // Version 1 files carry no mode field and are read as LZMA; later versions store the mode
        // as an int right after the header.
        if (fileVersion > 1)
        {
            compressionMode = (FSavegameCompressionMode)mInputReader.ReadInt();
        }
        mInputReader.UncompressAndRead(Stream, compressionMode);

        // Read in this order, so the payload must start with the table written by
        // FSavegameStaticData.SaveVersions followed by SaveEnumMap's chunk.
        mVersionMap = FSavegameStaticData.LoadVersions(this);
        mEnumLoadMap = FSavegameStaticData.LoadEnumMap(this);
    }

    public T RemapEnumFromLong<T>(long val, T defaultVal) where T : struct, IConvertible
    {
        // Each step falls back to defaultVal: enum type absent from the save, saved number with no
        // surviving name, or a result not declared in T. Example: saved Red = 2, now Red = 5; the
        // map holds 2 -> Red, so reading 2 returns Red (5).
        FSaveEnumInfo info = mEnumLoadMap.Get(typeof(T));
        if (info == null)
        {
            return defaultVal;
        }
        object enumVal = info.ValToEnum.Get(val);
        if (enumVal == null)
        {
            return defaultVal;
        }
        T ret = (T)Enum.ToObject(typeof(T), enumVal);
        if (!Enum.IsDefined(typeof(T), ret))
        {
            return defaultVal;
        }

        return ret;
    }

    public void AddLoadRef(int refID, object obj)
    {
        if (mSavegameIDToRef == null)
        {
            return;
        }

        mSavegameIDToRef[refID] = obj;
    }

    public T GetLoadRef<T>(int objID) where T : class
    {
        if (mSavegameIDToRef == null)
        {
            return null;
        }

        // Returns null for an unknown id or when the stored object is not a T.
        return mSavegameIDToRef.Get(objID, null) as T;
    }

    public Type LoadTypeRef()
    {
        // Format: an int id, negative meaning no type; when the id is already cached with a type
        // nothing more is read, otherwise an assembly-qualified name follows and is resolved with
        // Type.GetType, which gives null for a name it cannot find.
        int assemblyID = ReadInt();
        if (assemblyID < 0)
        {
            return null;
        }
        Type ret = GetLoadRef<Type>(assemblyID);
        if (ret != null)
        {
            return ret;
        }
        string assemblyName = ReadString();
        ret = Type.GetType(assemblyName);
        AddLoadRef(assemblyID, ret);
        return ret;
    }

    public T CreateTypeFromReader<T>() where T : class, new()
    {
        Type t = LoadTypeRef();
        // A null type is passed on to FCoreUtil.CreateInstance, while a type not assignable to T
        // gives null.
        if (t != null && !typeof(T).IsAssignableFrom(t))
        {
            return null;
        }
        return FCoreUtil.CreateInstance<T>(t);
    }

    public T CreateTypeFromReaderUnchecked<T>() where T : class
    {
        Type t = LoadTypeRef();
        if (t != null && !typeof(T).IsAssignableFrom(t))
        {
            return null;
        }
        return FCoreUtil.CreateInstanceUnchecked<T>(t);
    }

    public int GetVersion(Type type)
    {
        // -1 when the savegame holds no version for the type, including when its name could not be
        // resolved on load.
        return mVersionMap.Get(type, -1);
    }

    public T ReadEnum<T>(T defaultVal) where T : struct, IConvertible
    {
        // The raw long is resolved through the savegame's own enum map, not T's current numbering.
        long loadVal = ReadLong();
        T ret = RemapEnumFromLong<T>(loadVal, defaultVal);
        return ret;
    }

    public List<T> ReadEnumList<T>(T defaultVal) where T : struct, IConvertible
    {
        return ReadNonRefList<T>(r => r.ReadEnum<T>(defaultVal));
    }

    public List<T> ReadList<T>(Func<FSavegameReader, T> createAndLoadFunc) where T : class
    {
        // Layout: a presence bool (false gives null), an int count, then per element a non-null
        // bool followed by the element's data when true. A loader returning null for a present
        // element abandons the whole list and returns null.
        bool hasList = ReadBool();
        if (!hasList)
        {
            return null;
        }

        int count = ReadInt();
        List<T> ls = new List<T>();
        for (int i = 0; i < count; ++i)
        {
            bool notnull = ReadBool();
            if (notnull)
            {
                T val = createAndLoadFunc(this);
                if (val == null)
                {
                    return null;
                }
                ls.Add(val);
            }
            else
            {
                ls.Add(null);
            }
        }

        return ls;
    }

    public LinkedList<T> ReadLinkedList<T>(Func<FSavegameReader, T> createAndLoadFunc) where T : class
    {
        // Same layout and null handling as ReadList.
        bool hasList = ReadBool();
        if (!hasList)
        {
            return null;
        }

        int count = ReadInt();
        LinkedList<T> ls = new LinkedList<T>();
        for (int i = 0; i < count; ++i)
        {
            bool notnull = ReadBool();
            if (notnull)
            {
                T val = createAndLoadFunc(this);
                if (val == null)
                {
                    return null;
                }
                ls.AddLast(val);
            }
            else
            {
                ls.AddLast((T)null);
            }
        }

        return ls;
    }

    public Queue<T> ReadQueue<T>(Func<FSavegameReader, T> createAndLoadFunc) where T : class
    {
        // Same layout and null handling as ReadList.
        bool hasQueue = ReadBool();
        if (!hasQueue)
        {
            return null;
        }

        int count = ReadInt();
        Queue<T> q = new Queue<T>();
        for (int i = 0; i < count; ++i)
        {
            bool notnull = ReadBool();
            if (notnull)
            {
                T val = createAndLoadFunc(this);
                if (val == null)
                {
                    return null;
                }
                q.Enqueue(val);
            }
            else
            {
                q.Enqueue(null);
            }
        }

        return q;
    }

    public Dictionary<K, V> ReadDict<K, V>(Func<FSavegameReader, K> createAndLoadKeyFunc,
        Func<FSavegameReader, V> createAndLoadValueFunc) where V : class
    {
        bool hasDict = ReadBool();
        if (!hasDict)
        {
            return null;
        }

        int count = ReadInt();
        Dictionary<K, V> dict = new Dictionary<K, V>();
        for (int i = 0; i < count; ++i)
        {
            // Each entry is a key, then a non-null bool and the value when true; a repeated key
            // keeps the last value.
            K key = createAndLoadKeyFunc(this);
            bool notnull = ReadBool();
            if (notnull)
            {
                V val = createAndLoadValueFunc(this);
                if (val == null)
                {
                    return null;
                }
                dict[key] = val;
            }
            else
            {
                dict[key] = null;
            }
        }

        return dict;
    }

    public Dictionary<K, V> ReadDictValType<K, V>(Func<FSavegameReader, K> createAndLoadKeyFunc,
        Func<FSavegameReader, V> createAndLoadValueFunc) where V : struct
    {
        bool hasDict = ReadBool();
        if (!hasDict)
        {
            return null;
        }

        int count = ReadInt();
        Dictionary<K, V> dict = new Dictionary<K, V>();
        for (int i = 0; i < count; ++i)
        {
            // No null flags here: every entry is a key followed directly by its value.
            K key = createAndLoadKeyFunc(this);
            V val = createAndLoadValueFunc(this);
            dict[key] = val;
        }

        return dict;
    }

    public List<T> ReadNonRefList<T>(Func<FSavegameReader, T> loadFunc)
    {
        bool hasList = ReadBool();
        if (!hasList)
        {
            return null;
        }

        int count = ReadInt();
        List<T> ls = new List<T>();
        for (int i = 0; i < count; ++i)
        {
            // No per-element null flags, unlike ReadList; each element is read directly by
            // loadFunc.
            T val = loadFunc(this);
            ls.Add(val);
        }

        return ls;
    }
}
