/*
 * Reads typed values from a binary stream through a BinaryReader. On top of the primitive reads it
 * adds length-prefixed collections, nullable values marked by a presence flag, tag checks, nested
 * chunks and decompression. Collection readers first read an int count, and a count of zero or
 * less gives null or an empty collection depending on the method. Tags are CRC32 digests of
 * strings, compared against a uint read from the stream. BeginChunk records an end position on a
 * stack that EndChunk or SkipRestOfChunk pops, so chunk calls must pair in last-in, first-out
 * order. IBinReadWrite objects are built with new T() and then call BinRead(this), so they read
 * recursively from the same reader.
 */
using System;
using System.Collections.Generic;
using System.IO;



public class FBinReader : IDisposable {

	/// <summary>
	/// The BinaryReader wraps this same stream, so Position, EnsureAvailable and the direct Stream
	/// reads in UncompressAndRead all share one read position with mReader.
	/// </summary>
	protected Stream mStream;
	protected BinaryReader mReader;
	private bool mDisposed;
	/// <summary>
	/// Created by the first BeginChunk call. Each entry holds the absolute position where an open
	/// chunk ends and the CRC of the tag that opened it.
	/// </summary>
	protected Stack<FChunkEntry> mChunkStack;

	public FBinReader(byte[] bytes)
	{
		mStream = new MemoryStream(bytes);
		mReader = new BinaryReader(mStream);
	}

	/// <summary>
	/// MemoryStream positions are relative to index, so Position 0 is bytes[index] and Length is
	/// count.
	/// </summary>
	public FBinReader(byte[] bytes, int index, int count)
	{
		mStream = new MemoryStream(bytes, index, count);
		mReader = new BinaryReader(mStream);
	}

	/// <summary>
	/// Dispose closes the BinaryReader, which closes this stream too, so the reader takes ownership
	/// of the stream passed in.
	/// </summary>
	public FBinReader(Stream stream)
	{
		mStream = stream;
		mReader = new BinaryReader(mStream);
	}

	/// <summary>
	/// FileShare.ReadWrite lets other handles keep the file open for writing. The FileStream
	/// belongs to the returned reader and is closed when the reader is disposed.
	/// </summary>
	public static FBinReader CreateForFile(string filename)
	{
		var fs = new FileStream(filename, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		return new FBinReader(fs);
	}

	/// <summary>
	/// Returns default(T), which is null for class types, when BinRead reports failure. The
	/// temporary reader is not disposed here.
	/// </summary>
	public static T Deserialize<T>(byte[] data)
		where T : IBinReadWrite, new()
	{
		T value = new T();
		FBinReader reader = new FBinReader(data);
		if (!value.BinRead(reader)) {
			return default(T);
		}

		return value;
	}

	/// <summary>
	/// Convert.FromBase64String throws FormatException on malformed input before any binary read
	/// happens.
	/// </summary>
	public static T DeserializeBase64<T>(string base64Data)
		where T : IBinReadWrite, new()
	{
		byte[] data = Convert.FromBase64String(base64Data);
		return Deserialize<T>(data);
	}

	public long Position {
		get { return mStream.Position; }
		set { mStream.Position = value; }
	}

	public Stream Stream {
		get { return mStream; }
	}

	public int ReadInt()
	{
		return mReader.ReadInt32();
	}

	/// <summary>
	/// Reads a uint and, if it is below minValue, seeks back so the same four bytes can be read
	/// again. The value is returned either way. For example, with minValue 10 and a stored 3, it
	/// returns 3 and the position is unchanged. On a non-seekable stream the bytes stay consumed.
	/// </summary>
	public uint TestReadUInt(uint minValue) {
		long oldPos = mReader.BaseStream.Position;
		uint value = ReadUInt();
		if (value < minValue && mReader.BaseStream.CanSeek) {
			mReader.BaseStream.Seek(oldPos, SeekOrigin.Begin);
		}

		return value;
	}

	public uint ReadUInt()
	{
		return mReader.ReadUInt32();
	}

	public long ReadLong()
	{
		return mReader.ReadInt64();
	}

	public short ReadShort()
	{
		return mReader.ReadInt16();
	}

	/// <summary>
	/// The long is decoded by DateTime.FromBinary, which restores the Kind as well as the ticks.
	/// </summary>
	public DateTime ReadDateTime()
	{
		long value = this.ReadLong();
		return DateTime.FromBinary(value);
	}

	/// <summary>
	/// BinaryReader reads a 7-bit encoded byte length followed by the encoded characters.
	/// </summary>
	public string ReadString()
	{
		return mReader.ReadString();
	}

	/// <summary>
	/// A single bool byte comes first. If it is false, nothing else is read and null is returned.
	/// </summary>
	public string ReadNullableString()
	{
		bool hasString = mReader.ReadBoolean();
		if (!hasString) return null;

		return mReader.ReadString();
	}

	public ulong? ReadNullableUInt64()
	{
		bool hasString = mReader.ReadBoolean();
		if (hasString) return mReader.ReadUInt64();

		return null;
	}

	public DateTime? ReadNullableDateTime() {
		bool hasVal = ReadBool();
		if (!hasVal) return null;

		return ReadDateTime();
	}

	public decimal ReadDecimal()
	{
		return mReader.ReadDecimal();
	}

	public float ReadFloat()
	{
		return mReader.ReadSingle();
	}

	public double ReadDouble()
	{
		return mReader.ReadDouble();
	}

	/// <summary>
	/// Fix64 is stored as its raw 64-bit representation, with no scaling applied here.
	/// </summary>
	public Fix64 ReadFix64() {
		return Fix64.FromRaw(mReader.ReadInt64());
	}

	/// <summary>
	/// The two ints are read in x, z order.
	/// </summary>
	public FPoint2 ReadFPoint2() {
		int x = ReadInt();
		int z = ReadInt();
		return new FPoint2(x, z);
	}

	public FixVector3 ReadFixVector3()
	{
		Fix64 x = ReadFix64();
		Fix64 y = ReadFix64();
		Fix64 z = ReadFix64();
		return new FixVector3(x, y, z);
	}

	public FixQuaternion ReadFixQuaternion() {
		Fix64 x = ReadFix64();
		Fix64 y = ReadFix64();
		Fix64 z = ReadFix64();
		Fix64 w = ReadFix64();
		return new FixQuaternion(x, y, z, w);
	}

	/// <summary>
	/// Object initializers evaluate in the order they are written, so the sixteen values are read
	/// row by row, from m00..m03 through m30..m33.
	/// </summary>
	public FixMatrix4x4 ReadFixMatrix4x4() {
		return new FixMatrix4x4 {
			m00 = ReadFix64(),
			m01 = ReadFix64(),
			m02 = ReadFix64(),
			m03 = ReadFix64(),

			m10 = ReadFix64(),
			m11 = ReadFix64(),
			m12 = ReadFix64(),
			m13 = ReadFix64(),

			m20 = ReadFix64(),
			m21 = ReadFix64(),
			m22 = ReadFix64(),
			m23 = ReadFix64(),

			m30 = ReadFix64(),
			m31 = ReadFix64(),
			m32 = ReadFix64(),
			m33 = ReadFix64()
		};
	}

	public bool ReadBool()
	{
		return mReader.ReadBoolean();
	}

	public byte ReadByte()
	{
		return mReader.ReadByte();
	}

	public ulong ReadUlong() {
		return mReader.ReadUInt64();
	}

	public ushort ReadUshort() {
		return mReader.ReadUInt16();
	}

	/// <summary>
	/// A count of zero or less returns null, not an empty array. EnsureAvailable runs before
	/// allocation, so a corrupt count of 1,000,000 with 40 bytes left throws instead of allocating
	/// 4 MB.
	/// </summary>
	public int[] ReadIntArray()
	{
		int count = this.ReadInt();
		if (count <= 0) return null;

		EnsureAvailable(count, sizeof(int));
		int[] retval = new int[count];
		for (int i = 0; i < count; ++i) {
			retval[i] = this.ReadInt();
		}

		return retval;
	}

	public uint[] ReadUIntArray()
	{
		int count = this.ReadInt();
		if (count <= 0) return null;

		EnsureAvailable(count, sizeof(uint));
		uint[] retval = new uint[count];
		for (int i = 0; i < count; ++i) {
			retval[i] = this.ReadUInt();
		}

		return retval;
	}

	/// <summary>
	/// List readers have no EnsureAvailable check, because the list grows as items are read. A
	/// too-large count fails only when a read hits the end of the stream.
	/// </summary>
	public List<int> ReadIntList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<int>();

		var retval = new List<int>();
		for (int i = 0; i < count; ++i) {
			int ent = this.ReadInt();
			retval.Add(ent);
		}

		return retval;
	}

	public List<float> ReadFloatList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<float>();

		var retval = new List<float>();
		for (int i = 0; i < count; ++i) {
			float ent = this.ReadFloat();
			retval.Add(ent);
		}

		return retval;
	}

	public List<double> ReadDoubleList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<double>();

		var retval = new List<double>();
		for (int i = 0; i < count; ++i) {
			double ent = this.ReadDouble();
			retval.Add(ent);
		}

		return retval;
	}

	public List<long> ReadLongList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<long>();

		var retval = new List<long>();
		for (int i = 0; i < count; ++i) {
			long ent = this.ReadLong();
			retval.Add(ent);
		}

		return retval;
	}

	public List<short> ReadShortList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<short>();

		var retval = new List<short>();
		for (int i = 0; i < count; ++i) {
			short ent = this.ReadShort();
			retval.Add(ent);
		}

		return retval;
	}

	public List<bool> ReadBoolList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<bool>();

		var retval = new List<bool>();
		for (int i = 0; i < count; ++i) {
			bool ent = this.ReadBool();
			retval.Add(ent);
		}

		return retval;
	}

	/// <summary>
	/// When count is zero or less and nullForEmpty is false, the loop does not run, so an empty
	/// list is returned, as in the other list readers.
	/// </summary>
	public List<Guid> ReadGuidList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new List<Guid>();
		for (int i = 0; i < count; ++i) {
			Guid ent = this.ReadGuid();
			retval.Add(ent);
		}

		return retval;
	}

	public List<Fix64> ReadFix64List(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<Fix64>();

		var retval = new List<Fix64>();
		for (int i = 0; i < count; ++i) {
			Fix64 ent = this.ReadFix64();
			retval.Add(ent);
		}

		return retval;
	}

	public List<FPoint2> ReadFPoint2List(bool nullForEmpty = false) {
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<FPoint2>();

		var retval = new List<FPoint2>();
		for (int i = 0; i < count; ++i) {
			FPoint2 ent = this.ReadFPoint2();
			retval.Add(ent);
		}

		return retval;
	}

	/// <summary>
	/// The default -1 means the length is read from the stream. An explicit count reads no prefix,
	/// as ReadGuid does with 16. A resolved count of zero or less yields null.
	/// </summary>
	public byte[] ReadByteArray(int count = -1)
	{
		if (count == -1) {
			count = this.ReadInt();
		}

		if (count <= 0) return null;

		EnsureAvailable(count, sizeof(byte));
		byte[] retval = new byte[count];
		for (int i = 0; i < count; ++i) {
			retval[i] = this.ReadByte();
		}

		return retval;
	}

	/// <summary>
	/// count is a long, so count * minElementSize is computed in 64 bits. For example, int.MaxValue
	/// * 4 gives about 8.6e9 without overflowing. The check is skipped on non-seekable streams,
	/// whose Length may be unavailable.
	/// </summary>
	private void EnsureAvailable(long count, int minElementSize)
	{
		if (mStream.CanSeek && count * minElementSize > mStream.Length - mStream.Position) {
			throw new EndOfStreamException();
		}
	}

	/// <summary>
	/// BinaryReader.ReadBytes returns a shorter array at end of stream instead of throwing. This
	/// method turns that short read into EndOfStreamException.
	/// </summary>
	public byte[] ReadRawBytes(int count) {
		byte[] retval = mReader.ReadBytes(count);
		if (retval.Length < count) {
			throw new EndOfStreamException();
		}
		return retval;
	}

	public void ReadRawBytes(byte[] buff, int index, int count) {
		Buffer.BlockCopy(ReadRawBytes(count), 0, buff, index, count);
	}

	/// <summary>
	/// Reads exactly 16 raw bytes with no length prefix and passes them to Guid(byte[]).
	/// </summary>
	public Guid ReadGuid()
	{
		byte[] bytes = ReadByteArray(16);
		return new Guid(bytes);
	}

	public Guid? ReadNullableGuid()
	{
		bool hasValue = mReader.ReadBoolean();
		if (!hasValue) return null;

		return ReadGuid();
	}

	public List<string> ReadStringList(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new List<string>();

		var retval = new List<string>();
		for (int i = 0; i < count; ++i) {
			string ent = this.ReadString();
			retval.Add(ent);
		}

		return retval;
	}

	/// <summary>
	/// Each element carries its own length prefix through ReadByteArray, so an element stored with
	/// length 0 becomes a null entry in the list.
	/// </summary>
	public List<byte[]> ReadByteArrayList(bool nullForEmpty = false, bool allowNullValues = false)
	{
		int count = this.ReadInt();
		if (count <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new List<byte[]>();
		for (int i = 0; i < count; ++i) {
			var ent = ReadByteArray();
			retval.Add(ent);
		}

		return retval;
	}

	/// <summary>
	/// When allowNullValues is true, ReadBinaryObject reads a presence bool before each element, so
	/// the list may contain default(T) entries.
	/// </summary>
	public List<T> ReadBinaryObjectList<T>(bool nullForEmpty = false, bool allowNullValues = false)
		where T : IBinReadWrite, new()
	{
		int count = ReadInt();
		if (count <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new List<T>();
		for (int i = 0; i < count; ++i) {
			T ent = this.ReadBinaryObject<T>(allowNullValues);
			retval.Add(ent);
		}

		return retval;
	}

	/// <summary>
	/// Dictionary.Add throws ArgumentException if the stream holds the same key twice.
	/// </summary>
	public Dictionary<string, T> ReadStringBinaryObjectDictionary<T>(bool nullForEmpty = false, bool allowNullValues = false)
		where T : IBinReadWrite, new()
	{
		int count = ReadInt();
		if (count <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<string, T>();
		for (int i = 0; i < count; ++i) {
			string key = ReadString();
			T ent = this.ReadBinaryObject<T>(allowNullValues);
			retval.Add(key, ent);
		}

		return retval;
	}

	public Dictionary<int, T> ReadIntBinaryObjectDictionary<T>(bool nullForEmpty = false, bool allowNullValues = false)
		where T : IBinReadWrite, new()
	{
		int count = ReadInt();
		if (count <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<int, T>();
		for (int i = 0; i < count; ++i) {
			int key = ReadInt();
			T ent = this.ReadBinaryObject<T>(allowNullValues);
			retval.Add(key, ent);
		}

		return retval;
	}

	/// <summary>
	/// A minimum element size of 1 is used because every string needs at least one length-prefix
	/// byte.
	/// </summary>
	public string[] ReadStringArray(bool nullForEmpty = false)
	{
		int count = this.ReadInt();
		if (count <= 0) return nullForEmpty ? null : new string[0];

		EnsureAvailable(count, 1);
		string[] retval = new string[count];
		for (int i = 0; i < count; ++i) {
			retval[i] = this.ReadString();
		}

		return retval;
	}

	/// <summary>
	/// The layout is a presence bool, then a count, then the ints. Duplicate values collapse in the
	/// set, and a negative count gives an empty set.
	/// </summary>
	public HashSet<int> ReadIntHashSet() {
		bool hasVal = ReadBool();
		if (!hasVal) return null;

		int cnt = ReadInt();
		var retval = new HashSet<int>();
		for (int i = 0; i < cnt; ++i) {
			int val = ReadInt();
			retval.Add(val);
		}

		return retval;
	}

	/// <summary>
	/// There is no presence flag, so the result is never null. A count of zero or less gives an
	/// empty queue.
	/// </summary>
	public Queue<int> ReadIntQueue() {
		int cnt = ReadInt();
		var retval = new Queue<int>();
		for (int i = 0; i < cnt; ++i) {
			int val = ReadInt();
			retval.Enqueue(val);
		}

		return retval;
	}

	public Dictionary<string, ulong> ReadStringUlongDictionary(bool nullForEmpty = false) {
		int cnt = ReadInt();
		if (cnt <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<string, ulong>();
		for (int i = 0; i < cnt; ++i) {
			string key = ReadString();
			ulong val = ReadUlong();
			retval.Add(key, val);
		}

		return retval;
	}

	public Dictionary<string, int> ReadStringIntDictionary(bool nullForEmpty = false) {
		int cnt = ReadInt();
		if (cnt <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<string, int>();
		for (int i = 0; i < cnt; ++i) {
			string key = ReadString();
			int val = ReadInt();
			retval.Add(key, val);
		}

		return retval;
	}

	public Dictionary<int, int> ReadIntIntDictionary(bool nullForEmpty = false)
	{
		int cnt = ReadInt();
		if (cnt <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<int, int>();
		for (int i = 0; i < cnt; ++i) {
			int key = ReadInt();
			int val = ReadInt();
			retval.Add(key, val);
		}

		return retval;
	}

	public Dictionary<int, string> ReadIntStringDictionary(bool nullForEmpty = false)
	{
		int cnt = ReadInt();
		if (cnt <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<int, string>();
		for (int i = 0; i < cnt; ++i) {
			int key = ReadInt();
			string val = ReadString();
			retval.Add(key, val);
		}

		return retval;
	}

	public Dictionary<string, DateTime> ReadStringDateTimeDictionary(bool nullForEmpty = false)
	{
		int cnt = ReadInt();
		if (cnt <= 0) {
			if (nullForEmpty) { return null; }
		}

		var retval = new Dictionary<string, DateTime>();
		for (int i = 0; i < cnt; ++i) {
			string key = ReadString();
			DateTime val = ReadDateTime();
			retval.Add(key, val);
		}

		return retval;
	}

	/// <summary>
	/// When allowNull is true, a bool comes before the object, and false yields default(T). The
	/// bool returned by BinRead is ignored here, unlike in Deserialize.
	/// </summary>
	public T ReadBinaryObject<T>(bool allowNull = false)
		where T : IBinReadWrite, new()
	{
		T value = default(T);
		bool hasValue = allowNull ? ReadBool() : true;
		if (hasValue) {
			value = new T();
			value.BinRead(this);
		}

		return value;
	}

	/// <summary>
	/// Compares the CRC32 of expectedTag with the next uint. On a mismatch it logs unless silent
	/// and, if allowed and seekable, rewinds so the caller can try a different tag. expectedTagCrc
	/// is set even when the check fails.
	/// </summary>
	public bool ReadTag(string expectedTag, out uint expectedTagCrc, bool rewindOnFailure = true, bool silent = false) {
		long oldPos = mReader.BaseStream.Position;
		expectedTagCrc = FCRC32.CalculateDigest(expectedTag);
		uint check = ReadUInt();
		if (check == expectedTagCrc) {
			return true;
		} else {
			if (!silent) {
				FCoreUtil.Error("Did not find expected tag: " + expectedTag);
			}

			if (rewindOnFailure && mReader.BaseStream.CanSeek) {
				mReader.BaseStream.Seek(oldPos, SeekOrigin.Begin);
			}

			return false;
		}
	}

	public bool ReadTag(string expectedTag, bool rewindOnFailure = true, bool silent = false) {
		uint junk;
		return ReadTag(expectedTag, out junk, rewindOnFailure, silent);
	}

	/// <summary>
	/// Reads a tag followed by an int version. If the version exceeds maxVersion, it returns false
	/// without rewinding, and version keeps the value read. Any exception, such as end of stream,
	/// gives false with version -1.
	/// </summary>
	public bool ReadTag(string expectedTag, out int version, int maxVersion = int.MaxValue) {
		try {
			if (!ReadTag(expectedTag, true)) {
				version = -1;
				return false;
			}
			version = ReadInt();
			if (version > maxVersion) {
				FCoreUtil.Error("Version for tag " + expectedTag + ": " + version + ", expected max: " + maxVersion);
				return false;
			}
			return true;
		} catch (Exception) {
			version = -1;
			return false;
		}
	}

	/// <summary>
	/// pos is captured before the tag, so size counts from the start of the tag. For example, pos
	/// 100 and size 50 put the chunk end at 150, which includes the 4-byte tag and 4-byte size. A
	/// failed tag check rewinds to pos.
	/// </summary>
	public bool BeginChunk(string tag, bool throwOnFailure = true) {
		var pos = mStream.Position;
		uint tagCrc;
		bool ok = ReadTag(tag, out tagCrc, true);
		if (!ok) {
			if (throwOnFailure) { throw new FChunkException(); }
			return false;
		}
		uint size = ReadUInt();
		long chunkPosition = pos + size;

		if (mChunkStack == null) {
			mChunkStack = new Stack<FChunkEntry>();
		}

		mChunkStack.Push(new FChunkEntry(chunkPosition, tagCrc));
		return true;
	}

	/// <summary>
	/// The entry is popped before it is validated, so a failed check still removes it. The position
	/// must equal the recorded end exactly, so reading too little or too much both fail.
	/// </summary>
	public bool EndChunk(string tag, bool throwOnFailure = true) {
		if (mChunkStack == null || mChunkStack.Count < 1) {
			if (throwOnFailure) { throw new FChunkException(); }
			return false;
		}

		var ent = mChunkStack.Pop();
		if (ent.ChunkPosition != mStream.Position) {
			if (throwOnFailure) { throw new FChunkException(); }
			return false;
		}

		var tagCrc = FCRC32.CalculateDigest(tag);
		if (tagCrc != ent.TagCrc) {
			if (throwOnFailure) { throw new FChunkException(); }
			return false;
		}

		return true;
	}

	/// <summary>
	/// BeginChunk is called with throwOnFailure true, so a missing tag throws FChunkException
	/// rather than returning false.
	/// </summary>
	public bool SkipChunk(string tag) {
		if (!BeginChunk(tag, true)) return false;

		return SkipRestOfChunk(tag, true);
	}

	/// <summary>
	/// Jumps to the recorded chunk end however much of the chunk was read. Unlike EndChunk, it does
	/// not compare positions, but it does need a stream that allows setting Position.
	/// </summary>
	public bool SkipRestOfChunk(string tag, bool throwOnFailure = true) {
		if (mChunkStack == null || mChunkStack.Count < 1) {
			if (throwOnFailure) { throw new FChunkException(); }
			return false;
		}

		var ent = mChunkStack.Pop();
		var tagCrc = FCRC32.CalculateDigest(tag);
		if (tagCrc != ent.TagCrc) {
			if (throwOnFailure) { throw new FChunkException(); }
			return false;
		}
		mStream.Position = ent.ChunkPosition;
		return true;
	}

	/// <summary>
	/// Reads an int and returns the success flag from FEnum.FromInt, with defaultResult passed
	/// through to it.
	/// </summary>
	public bool ReadUnremappedEnumFromInt<T>(out T result, T defaultResult = default(T))
		where T : struct, IConvertible
	{
		int val = ReadInt();
		return FEnum.FromInt<T>(val, out result, defaultResult);
	}

	/// <summary>
	/// Reads an int and returns the converted value, discarding FEnum.FromInt's success flag.
	/// </summary>
	public T ReadUnremappedEnumFromInt<T>(T defaultResult = default(T))
		where T : struct, IConvertible
	{
		int val = ReadInt();
		T val2;
		FEnum.FromInt<T>(val, out val2, defaultResult);
		return val2;
	}

	#region Dispose methods

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// mDisposed makes repeated calls do nothing. Closing the BinaryReader also closes mStream.
	/// </summary>
	protected virtual void Dispose(bool disposing) {
		if (mDisposed) {
			return;
		}

		if (disposing) {
			if (mReader != null) {
				mReader.Close();
			}
		}

		mDisposed = true;
	}

	#endregion

	/// <summary>
	/// The stream layout is: for LZMA, 5 property bytes; then the uncompressed size as a long; then
	/// the compressed size as a long; then the payload. LZ4 has no property bytes. Any other mode
	/// reads only the two sizes and writes nothing.
	/// </summary>
	public void UncompressAndRead(System.IO.Stream uncompressedStream, FSavegameCompressionMode compressionMode)
	{
		SevenZip.Compression.LZMA.Decoder decoder = null;
		byte[] properties = new byte[5];
		switch (compressionMode) {
		case FSavegameCompressionMode.LZMA:
			decoder = new SevenZip.Compression.LZMA.Decoder();
			this.Stream.Read(properties, 0, 5);
			decoder.SetDecoderProperties(properties);
			break;
		}

		// Read the uncompressed size of the data
		long actualDataSize = ReadLong();
		long compressedDataSize = ReadLong();

		switch (compressionMode) {
		case FSavegameCompressionMode.LZMA:
			decoder.Code(this.Stream, uncompressedStream, compressedDataSize, actualDataSize, null);
			break;

		case FSavegameCompressionMode.LZ4:
			LZ4.LZ4Stream ls = new LZ4.LZ4Stream(this.Stream, LZ4.LZ4StreamMode.Decompress, LZ4.LZ4StreamFlags.IsolateInnerStream, 1024 * 1024);
			MemoryStream ms = uncompressedStream as MemoryStream;
			if (ms != null) {
				// The size must fit in an int because the buffer is indexed by int. SetLength
				// makes GetBuffer expose at least actualDataSize bytes, and a single Read must
				// fill all of them.
				if (actualDataSize < 0 || actualDataSize > int.MaxValue) {
					throw new InvalidDataException("Invalid uncompressed data size: " + actualDataSize);
				}
				ms.SetLength(actualDataSize);
				if (ls.Read(ms.GetBuffer(), 0, (int)actualDataSize) < actualDataSize) {
					throw new EndOfStreamException();
				}
			} else {
				// Copies in 1024-byte pieces, trimming the last one. For example, 2500 bytes are
				// read as 1024, 1024 and 452. The loop stops once Read returns 0 or nothing
				// remains.
				byte[] buff = new byte[1024];
				int actualRead;

				long remaining = actualDataSize;
				do {
					int bytesToRead;
					if (buff.Length > remaining) {
						bytesToRead = (int)remaining;
					} else {
						bytesToRead = buff.Length;
					}

					actualRead = ls.Read(buff, 0, bytesToRead);
					uncompressedStream.Write(buff, 0, actualRead);

					remaining -= actualRead;
				} while (actualRead > 0 && remaining > 0);
			}
			break;
		}

		// Rewinds the output so the caller can read it from the start. This requires a seekable
		// output stream.
		uncompressedStream.Position = 0L;
	}
	
}


/// <summary>
/// Records one open chunk: the absolute stream position where it ends and the CRC32 of the tag that
/// opened it.
/// </summary>
public class FChunkEntry {
	public long ChunkPosition;
	public uint TagCrc;

	public FChunkEntry(long chunkPosition, uint tagCrc) {
		this.TagCrc = tagCrc;
		this.ChunkPosition = chunkPosition;
	}
}
