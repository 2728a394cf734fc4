/*
 * Writes a savegame. A small header goes straight to the output writer. All other data is built up
 * in an in-memory writer and is only compressed and written out at Dispose, so nothing after the
 * header reaches the output before then. Objects saved by reference get an ID the first time they
 * are met and only that ID afterwards; saved types share the same ID counter. The FSaveRef and
 * FSaveNonRef extensions wrap each object in a chunk tagged with its type name and pair every
 * write with a read through FSavegameReader, which must take values back in exactly the order
 * written.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.IO;

// Handles types by tagging them in a map
public class FSavegameWriter : IDisposable
{
    // Implement IDisposable.
    public void Dispose()
    {
        // The buffered body is compressed onto the output before the buffer is disposed, so
        // skipping Dispose leaves everything after the header unwritten.
        if(mOutputWriter != null)
        {
            mOutputWriter.CompressAndWrite(mUncompressedWriter.Stream, mCompressionMode);

            mUncompressedWriter.Dispose();
            mUncompressedWriter = null;
        }

        // The output writer is closed only when this instance owns it: the filename constructor
        // always sets ownership, and the other constructor takes it from the caller's
        // disposeWriter.
        if(mDisposeWriter && mOutputWriter != null)
        {
            mOutputWriter.Dispose();
            mOutputWriter = null;
        }
    }

    /// <summary>
    /// Destination for the uncompressed header and, at Dispose, for the compressed body.
    /// </summary>
    protected FBinWriter mOutputWriter;
    protected bool mDisposeWriter;

    protected FSavegameCompressionMode mCompressionMode;

    public FBinWriter BinWriter { get { return mUncompressedWriter; } }
    /// <summary>
    /// Buffer for everything after the header; BinWriter exposes it so callers can write to it
    /// directly.
    /// </summary>
    protected FBinWriter mUncompressedWriter = new FBinWriter();

    /// <summary>
    /// Maps each object already saved to its ID, assigned 0, 1, 2 and so on in first-seen order.
    /// The dictionary uses the objects' own equality, so two distinct objects that compare equal
    /// share one ID.
    /// </summary>
    protected Dictionary<object, int> mSavegameRefToID = new Dictionary<object, int>();

    /// <summary>
    /// Writes into a writer the caller supplies; disposeWriter decides whether Dispose also closes
    /// that writer.
    /// </summary>
    public FSavegameWriter(FBinWriter writer, bool disposeWriter, string fileTag, FSavegameCompressionMode compressionMode)
    {
        mOutputWriter = writer;
        mDisposeWriter = disposeWriter;
        mCompressionMode = compressionMode;

        StartSave(fileTag);
    }

    public FSavegameWriter(string filename, string fileTag, FSavegameCompressionMode compressionMode)
    {
        // Creates any missing directories on the path before the file is opened.
        string directory = Path.GetDirectoryName(filename);
        if(string.IsNullOrEmpty(directory) == false)
        {
            Directory.CreateDirectory(directory);
        }
        mOutputWriter = FBinWriter.CreateForFile(filename);
        mDisposeWriter = true;
        mCompressionMode = compressionMode;

        StartSave(fileTag);
    }

    protected void StartSave(string fileTag)
    {
        // The file tag and the compression mode go to the output uncompressed, so a reader can
        // learn the mode before it has to decompress anything.
        mOutputWriter.WriteTag(fileTag, 2);
        mOutputWriter.Write((int)mCompressionMode);


        // The version and enum tables go into the buffer first, so they open the compressed body
        // ahead of any game data.
        FSavegameStaticData.SaveVersions(mUncompressedWriter);
        FSavegameStaticData.SaveEnumMap(mUncompressedWriter);
    }

    /// <summary>
    /// Returns -1 for null, the existing ID for a known object, or the next free ID for a new one.
    /// Example: after saving A and B (IDs 0 and 1), a new object C gets 2 with isNew true, and a
    /// later call for A returns 0 with isNew false.
    /// </summary>
    public int GetSaveRef(object obj, out bool isNew)
    {
        if(obj == null)
        {
            isNew = false;
            return -1;
        }

        // The -1 default marks an object not seen yet, since assigned IDs are never negative.
        int refID = mSavegameRefToID.Get(obj, -1);
        if(refID >= 0)
        {
            isNew = false;
        }
        else
        {
            isNew = true;

            refID = mSavegameRefToID.Count;
            mSavegameRefToID[obj] = refID;
        }

        return refID;
    }

    /// <summary>
    /// Writes the type's ID, and the assembly-qualified name only the first time that type is seen,
    /// so later references cost one int. Types draw IDs from the same counter as saved objects.
    /// </summary>
    public void SaveTypeRef(Type type)
    {
        bool isNew;
        int refID = GetSaveRef(type, out isNew);
        mUncompressedWriter.Write(refID);

        if(isNew == false)
        {
            return;
        }

        mUncompressedWriter.Write(type.AssemblyQualifiedName);
    }

    /// <summary>
    /// Every enum is widened to a 64-bit value whatever its underlying type, so the reader must
    /// read a long.
    /// </summary>
    public void WriteEnum<T>(T enumVal) where T : struct, IConvertible
    {
        Write(Convert.ToInt64(enumVal));
    }

    public void WriteEnumList<T>(List<T> enumList) where T : struct, IConvertible
    {
        WriteNonRefList(enumList, (w, enumVal) => { WriteEnum<T>(enumVal); });
    }

    /// <summary>
    /// Layout: a presence flag, the count, then for each item a flag and, when the flag is true,
    /// the item's data from saveFunc. Example: the list [a, null] writes true, 2, true, a's data,
    /// false; a null list writes only false.
    /// </summary>
    public void WriteList<T>(List<T> list, Action<FSavegameWriter, T> saveFunc) where T : class
    {
        if(list == null)
        {
            Write(false);
            return;
        }
        Write(true);

        int count = list.Count;
        Write(count);
        for(int i = 0; i < count; i++)
        {
            T item = list[i];

            if(item == null)
            {
                Write(false);
            }
            else
            {
                Write(true);
                saveFunc(this, list[i]);
            }
        }
    }
    /// <summary>
    /// Same layout as WriteList, with items in the linked list's front-to-back order.
    /// </summary>
    public void WriteLinkedList<T>(LinkedList<T> list, Action<FSavegameWriter, T> saveFunc) where T : class
    {
        if(list == null)
        {
            Write(false);
            return;
        }
        Write(true);

        int count = list.Count;
        Write(count);

        foreach(T item in list)
        {
            if(item == null)
            {
                Write(false);
            }
            else
            {
                Write(true);
                saveFunc(this, item);
            }
        }
    }
    /// <summary>
    /// Same layout as WriteList, enumerating from the head of the queue without dequeuing anything.
    /// </summary>
    public void WriteQueue<T>(Queue<T> queue, Action<FSavegameWriter, T> saveFunc) where T : class
    {
        if(queue == null)
        {
            Write(false);
            return;
        }
        Write(true);

        int count = queue.Count;
        Write(count);

        foreach(T item in queue)
        {
            if(item == null)
            {
                Write(false);
            }
            else
            {
                Write(true);
                saveFunc(this, item);
            }
        }
    }
    /// <summary>
    /// Values are structs and cannot be null, so unlike WriteDict no per-value flag is written;
    /// keys get no flag in either method. Pairs are written in the dictionary's enumeration order.
    /// </summary>
    public void WriteDictValType<K, V>(Dictionary<K, V> dict, Action<FSavegameWriter, K> saveKeyFunc, Action<FSavegameWriter, V> saveValueFunc) where V : struct
    {
        if(dict == null)
        {
            Write(false);
            return;
        }
        Write(true);

        int count = dict.Count;
        Write(count);

        foreach(KeyValuePair<K, V> item in dict)
        {
            saveKeyFunc(this, item.Key);
            saveValueFunc(this, item.Value);
        }
    }
    /// <summary>
    /// Layout: a presence flag, the count, then for each pair the key, a flag for whether the value
    /// is non-null, and the value's data only when it is.
    /// </summary>
    public void WriteDict<K, V>(Dictionary<K, V> dict, Action<FSavegameWriter, K> saveKeyFunc, Action<FSavegameWriter, V> saveValueFunc) where V : class
    {
        if(dict == null)
        {
            Write(false);
            return;
        }
        Write(true);

        int count = dict.Count;
        Write(count);

        foreach(KeyValuePair<K, V> item in dict)
        {
            saveKeyFunc(this, item.Key);

            V val = item.Value;
            if(val == null)
            {
                Write(false);
            }
            else
            {
                Write(true);
                saveValueFunc(this, val);
            }
        }
    }

    /// <summary>
    /// There are no per-item flags: every item, null or not, goes straight to saveFunc.
    /// </summary>
    public void WriteNonRefList<T>(List<T> list, Action<FSavegameWriter, T> saveFunc)
    {
        if(list == null)
        {
            Write(false);
            return;
        }
        Write(true);

        int count = list.Count;
        Write(count);
        for(int i = 0; i < count; i++)
        {
            saveFunc(this, list[i]);
        }
    }

    /// <summary>
    /// These overloads all forward to the buffer, so everything they write is compressed at
    /// Dispose.
    /// </summary>
    public void Write(int x) { mUncompressedWriter.Write(x); }
    public void Write(long x) { mUncompressedWriter.Write(x); }
    public void Write(uint x) { mUncompressedWriter.Write(x); }
    public void Write(string x) { mUncompressedWriter.Write(x); }
    public void WriteNullableString(string x) { mUncompressedWriter.WriteNullableString(x); }
    public void Write(float x) { mUncompressedWriter.Write(x); }
    public void Write(Fix64 x) { mUncompressedWriter.Write(x); }
    public void Write(FPoint2 x) { mUncompressedWriter.Write(x); }
    public void Write(FixVector3 x) { mUncompressedWriter.Write(x); }
    public void Write(FixQuaternion x) { mUncompressedWriter.Write(x); }
    public void Write(FixMatrix4x4 x) { mUncompressedWriter.Write(x); }
    public void Write(bool x) { mUncompressedWriter.Write(x); }
    public void Write(byte x) { mUncompressedWriter.Write(x); }
    public void Write(ulong x) { mUncompressedWriter.Write(x); }
    public void Write(short x) { mUncompressedWriter.Write(x); }
    public void Write(int[] x) { mUncompressedWriter.Write(x); }
    public void Write(uint[] x) { mUncompressedWriter.Write(x); }
    public void Write(List<int> x) { mUncompressedWriter.Write(x); }
    public void Write(List<Fix64> x) { mUncompressedWriter.Write(x); }
    public void Write(List<FPoint2> x) { mUncompressedWriter.Write(x); }
    public void Write(byte[] x, bool writeSize = true) { mUncompressedWriter.Write(x, writeSize); }
    public void WriteRawBytes(byte[] x, int offset, int count) { mUncompressedWriter.WriteRawBytes(x, offset, count); }

    public void Write(System.Guid x) { mUncompressedWriter.Write(x); }
    public void Write(List<string> x) { mUncompressedWriter.Write(x); }
    public void Write(string[] x) { mUncompressedWriter.Write(x); }
    public void Write(HashSet<int> x) { mUncompressedWriter.Write(x); }

    public UInt32 WriteTag(string tag) { return mUncompressedWriter.WriteTag(tag); }
    public UInt32 WriteTag(string tag, int version) { return mUncompressedWriter.WriteTag(tag, version); }

    /// <summary>
    /// BeginChunk and EndChunk are called in matching pairs with the same tag, as the FSaveRef and
    /// FSaveNonRef wrappers do.
    /// </summary>
    public void BeginChunk(string tag) { mUncompressedWriter.BeginChunk(tag); }
    public bool EndChunk(string tag) { return mUncompressedWriter.EndChunk(tag); }

}

// for savables that are saved with refs
public static class FSaveRef
{
    /// <summary>
    /// The chunk tag is the runtime type's short name, without namespace; a null object gives an
    /// empty string.
    /// </summary>
    public static string GetSaveTag<T>(this T obj) where T : ISaveRef
    {
        if(obj == null)
        {
            return "";
        }
        return obj.GetType().Name;
    }

    // used by classes that inherit from ISaveRef
    public static void WriteRef<T>(this FSavegameWriter writer, T obj) where T : ISaveRef
    {
        // A null obj gets ID -1 with isNew false, so only -1 is written. A repeated object writes
        // only its ID. A new object writes its ID, then its type, then a chunk with its data, in
        // the order ReadRef expects.
        bool isNew;
        int refID = writer.GetSaveRef(obj, out isNew);
        writer.Write(refID);

        if(isNew == false)
        {
            return;
        }
        writer.SaveTypeRef(obj.GetType());
        
        writer.BeginChunk(obj.GetSaveTag());
        obj.SaveInternal(writer);
        writer.EndChunk(obj.GetSaveTag());
    }
    /// <summary>
    /// Wraps LoadInternal in begin and end chunk checks against the runtime type's name; a failure
    /// at either end throws FSavegameLoadException.
    /// </summary>
    private static void Load<T>(this T obj, FSavegameReader reader) where T : ISaveRef
    {
        // Read object saving
        if(reader.BeginChunk(GetSaveTag(obj), true) == false)
        {
            throw new FSavegameLoadException();
        }
        obj.LoadInternal(reader);
        if(reader.EndChunk(GetSaveTag(obj), true) == false)
        {
            throw new FSavegameLoadException();
        }
    }

    // used by classes that inherit from ISaveRef
    public static T ReadRef<T>(this FSavegameReader reader) where T : class, ISaveRef, new()
    {
        // Read reference
        int refID = reader.ReadInt();
        // -1 is what WriteRef stores for null.
        if(refID < 0)
        {
            return null;
        }

        // An ID already seen in this load returns the instance built earlier, so objects shared
        // when saved stay shared when loaded.
        T obj = reader.GetLoadRef<T>(refID);
        if(obj != null)
        {
            return obj;
        }

        // Read type info
        obj = reader.CreateTypeFromReader<T>();
        // The object is registered before its data loads. A reference back to it met during its
        // own Load then resolves to this instance instead of building a second one.
        reader.AddLoadRef(refID, obj);

        Load(obj, reader);
        return obj;
    }

    /// <summary>
    /// Fills an instance the caller made instead of creating one. The ID must be new to this load,
    /// and the saved type must equal the instance's runtime type exactly; otherwise
    /// FSavegameLoadException is thrown.
    /// </summary>
    public static void ReadRefIntoInstance<T>(this FSavegameReader reader, T instance) where T : class, ISaveRef, new()
    {
        // Read reference
        int refID = reader.ReadInt();
        if(refID < 0)
        {
            throw new FSavegameLoadException();
        }
        T obj = reader.GetLoadRef<T>(refID);
        if(obj != null)
        {
            throw new FSavegameLoadException();
        }

        reader.AddLoadRef(refID, instance);

        Type t = reader.LoadTypeRef();
        if(t != instance.GetType())
        {
            throw new FSavegameLoadException();
        }

        Load(instance, reader);
    }

    // used by classes that inherit from ISaveRef
    public static T ReadRefUnchecked<T>(this FSavegameReader reader) where T : class, ISaveRef
    {
        // Read reference
        int refID = reader.ReadInt();
        // Same flow as ReadRef, but creation goes through CreateTypeFromReaderUnchecked, and T
        // needs no public parameterless constructor.
        if(refID < 0)
        {
            return null;
        }

        T obj = reader.GetLoadRef<T>(refID);
        if(obj != null)
        {
            return obj;
        }

        // Read type info
        obj = reader.CreateTypeFromReaderUnchecked<T>();
        reader.AddLoadRef(refID, obj);

        Load(obj, reader);
        return obj;
    }

    /// <summary>
    /// WriteList flags null items, so they never reach WriteRef.
    /// </summary>
    public static void WriteRefList<T>(this FSavegameWriter writer, List<T> list) where T : class, ISaveRef, new()
    {
        writer.WriteList<T>(list, (w, obj) => { FSaveRef.WriteRef<T>(writer, obj); });
    }
    public static List<T> ReadRefList<T>(this FSavegameReader reader) where T : class, ISaveRef, new()
    {
        return reader.ReadList<T>(r => { return FSaveRef.ReadRef<T>(r); });
    }
    public static void WriteRefQueue<T>(this FSavegameWriter writer, Queue<T> list) where T : class, ISaveRef, new()
    {
        writer.WriteQueue<T>(list, (w, obj) => { FSaveRef.WriteRef<T>(writer, obj); });
    }
    public static Queue<T> ReadRefQueue<T>(this FSavegameReader reader) where T : class, ISaveRef, new()
    {
        return reader.ReadQueue<T>(r => { return FSaveRef.ReadRef<T>(r); });
    }
    /// <summary>
    /// Keys are strings written inline; values go through WriteRef, so a value that is also
    /// referenced elsewhere is stored only once.
    /// </summary>
    public static void WriteStringRefDict<V>(this FSavegameWriter writer, Dictionary<string, V> dict) where V : class, ISaveRef, new()
    {
        writer.WriteDict<string, V>(dict, (w, k) => { writer.Write(k); }, (w, v) => { FSaveRef.WriteRef<V>(writer, v); });
    }
    public static Dictionary<string, V> ReadStringRefDict<V>(this FSavegameReader reader) where V : class, ISaveRef, new()
    {
        return reader.ReadDict<string, V>(r => { return reader.ReadString(); },
                                          r => { return FSaveRef.ReadRef<V>(reader); });
    }
    public static void WriteIntRefDict<V>(this FSavegameWriter writer, Dictionary<int, V> dict) where V : class, ISaveRef, new()
    {
        writer.WriteDict<int, V>(dict, (w, k) => { writer.Write(k); }, (w, v) => { FSaveRef.WriteRef<V>(writer, v); });
    }
    public static Dictionary<int, V> ReadIntRefDict<V>(this FSavegameReader reader) where V : class, ISaveRef, new()
    {
        return reader.ReadDict<int, V>(r => { return reader.ReadInt(); },
                                          r => { return FSaveRef.ReadRef<V>(reader); });
    }
}

// for savables that are always saved as non-refs
public static class FSaveNonRef
{
    // used by classes that inherit from ISaveNonRef. Doesn't include references.
    public static void Write<T>(this FSavegameWriter writer, T obj) where T : ISaveNonRef
    {
        // Non-ref objects get no ID, so an object saved twice is written twice and loads as two
        // separate objects.
        writer.BeginChunk(obj.GetType().Name);
        obj.Save(writer);
        writer.EndChunk(obj.GetType().Name);
    }

    // used by classes that inherit from ISaveNonRef. assumes a non-null input
    public static T Read<T>(this FSavegameReader reader) where T : ISaveNonRef, new()
    {
        // For value types default(T) is non-null and is used as is; for reference types a fresh T
        // is built.
        T obj = default(T) != null ? default(T) : new T();

        // The expected tag is the name of T itself, so this matches only data written from an
        // object whose runtime type was exactly T.
        if(reader.BeginChunk(obj.GetType().Name, true) == false)
        {
            throw new FSavegameLoadException();
        }
        obj.Load(reader);
        if(reader.EndChunk(obj.GetType().Name, true) == false)
        {
            throw new FSavegameLoadException();
        }

        return obj;
    }
    // assumes a non-null input
    public static void WriteList<T>(this FSavegameWriter writer, List<T> list) where T : ISaveNonRef, new()
    {
        // Items get no null flag, matching ReadNonRefList on the reading side.
        writer.WriteNonRefList<T>(list, (w, obj) => { writer.Write<T>(obj); });
    }
    // assumes a non-null input
    public static List<T> ReadList<T>(this FSavegameReader reader) where T : ISaveNonRef, new()
    {
        return reader.ReadNonRefList<T>(r => { return FSaveNonRef.Read<T>(r); });
    }
}

/// <summary>
/// Carries an integer version for whatever it is applied to.
/// </summary>
public class SaveVersion : Attribute
{
   public SaveVersion(int version)
   {
      Version = version;
   }

    public int Version;
}

/// <summary>
/// Pairs the version being saved with a field that receives the version found when loading.
/// </summary>
public class FSaveVersionInfo
{
    public int SaveVersion;
    protected FieldInfo LoadVersionFieldInfo;

    /// <summary>
    /// SetValue with a null target works only for a static field, so LoadVersionFieldInfo must
    /// describe one.
    /// </summary>
    public void SetLoadVersion(int version) { LoadVersionFieldInfo.SetValue(null, version); }

    public FSaveVersionInfo(int saveVersion, FieldInfo loadVersionFieldInfo) { SaveVersion = saveVersion; LoadVersionFieldInfo = loadVersionFieldInfo; }
}
