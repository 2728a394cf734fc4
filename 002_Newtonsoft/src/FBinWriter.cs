using System;
using System.IO;
using System.Collections.Generic;

/** Binary writing system - automatically serializes complex types */
public class FBinWriter : IDisposable
{
    /** C# Writer object for writing to the Stream */
    protected Stream mStream;
    protected BinaryWriter mWriter;
    
    /** If true, object has been disposed */
    private bool mDisposed = false;
    
    /** Stack of chunks that are currently being written to */
    protected Stack<FChunkEntry> mChunkStack;

    /** Reader on the same stream, used to verify chunk tags */
    protected BinaryReader mReader;
    
    /** Small helper to construct a BinaryWriter that writes into a memory buffer */
    public FBinWriter()
    {
        mStream = new MemoryStream();
        mWriter = new BinaryWriter(mStream);
    }
    
    /** Construct a BinWriter based on a stream to write to */
    public FBinWriter(Stream stream)
    {
        mStream = stream;
        mWriter = new BinaryWriter(mStream);
    }
    
    /** Small helper to construct a BinaryWriter that writes into a file */
    public static FBinWriter CreateForFile(string filename)
    {
        string directory = Path.GetDirectoryName(filename);
        if(!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        
        FileStream fs = new FileStream(filename, FileMode.Create,
                FileAccess.ReadWrite, FileShare.Read);
        
        return new FBinWriter(fs);
    }
    
    /** Serializes an object into a byte[] of its serialized contents. */
    public static byte[] SerializeToBytes(IBinReadWrite obj)
    {
        FBinWriter writer = new FBinWriter();
        obj.BinWrite(writer);
        return writer.GetBytes();
    }
    
    
    /** Serializes an object into a string of its serialized contents
     * (using base64 encoding, in case the string needs to be passed around) */
    public static string SerializeToBase64(IBinReadWrite obj)
    {
        return Convert.ToBase64String(SerializeToBytes(obj));
    }
    
    /** Position in the stream that the binary writer is writing to */
    public long Position
    {
        get{return mStream.Position;}
        set{mStream.Position = value;}
    }
    
    public Stream Stream
    {
        get{return mStream;}
    }

    /** Write a decimal variable to the stream */
    public void Write(decimal x) {mWriter.Write(x);}
    
    /** Write an int variable to the stream */
    public void Write(int x) {mWriter.Write(x);}
    
    /** Write an long variable to the stream */
    public void Write(long x) {mWriter.Write(x);}
    
    /** Write an uint variable to the stream */
    public void Write(uint x) {mWriter.Write(x);}
    
    /** Write a ushort variable to the stream */
    public void Write(ushort x) {mWriter.Write(x);}
    
    /** Write a string variable to the stream 
      * Strings cannot be null by definition. If you pass null, it will write an empty string. */
    public void Write(string x)
    {
        if(x == null)
            x = "";
    
        mWriter.Write(x);
    }
    
    public void WriteNullableString(string x)
    {
        if(x != null)
        {
            mWriter.Write(true);
            mWriter.Write(x);
        }
        else
        {
            mWriter.Write(false);
        }
    }

    public void WriteNullableUInt64(ulong? x)
    {
        if(x.HasValue)
        {
            mWriter.Write(true);
            mWriter.Write(x.Value);
        }
        else
        {
            mWriter.Write(false);
        }
    }
    
    public void WriteNullableDateTime(DateTime? x)
    {
        if(x.HasValue)
        {
            Write(true);
            Write(x.Value);
        }
        else
        {
            Write(false);
        }    
    }

    
    /** Write a float variable to the stream */
    public void Write(float x) {mWriter.Write(x);}
    
    /** Write a double variable to the stream */
    public void Write(double x) {mWriter.Write(x);}
    
    /** Write a fixed-point val to the stream */
    public void Write(Fix64 x) {mWriter.Write(x.RawValue);}

    
    /** Write a FixVector2 to the bin writer */
    public void Write(FPoint2 v)
    {
        Write(v.x);
        Write(v.z);
    }
    
    /** Write a FixedVector3 to the bin writer */
    public void Write(FixVector3 v)
    {
        Write(v.x);
        Write(v.y);
        Write(v.z);
    }
    
    /** Write a FixQuaternion to the bin writer */
    public void Write(FixQuaternion v)
    {
        Write(v.x);
        Write(v.y);
        Write(v.z);
        Write(v.w);
    }
    
    /** Write a FixMatrix4x4 to the bin writer */
    public void Write(FixMatrix4x4 m)
    {
        //Write out all 16 elements
        Write(m.m00); Write(m.m01); Write(m.m02); Write(m.m03);
        Write(m.m10); Write(m.m11); Write(m.m12); Write(m.m13);
        Write(m.m20); Write(m.m21); Write(m.m22); Write(m.m23);
        Write(m.m30); Write(m.m31); Write(m.m32); Write(m.m33);
    }
    
    /** Write a bool variable to the stream */
    public void Write(bool x) {mWriter.Write(x);}
    
    /** Write a byte variable to the stream */
    public void Write(byte x) {mWriter.Write(x);}
    
    /** Write a ULong variable to the stream */
    public void Write(ulong x) {mWriter.Write(x);}
    
    /** Write a short variable to the stream */
    public void Write(short x) {mWriter.Write(x);}

    /** Write a DateTime to the stream */        
    public void Write(DateTime x) {Write(x.ToBinary());}


    /** Writes a List of basic types to the stream 
      * NOTE: List must not be NULL for insertion to work! */
    public void Write(int[] x)
    {
        Write(x.Length);
        for(int i = 0; i < x.Length; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream 
      * NOTE: List must not be NULL for insertion to work! */
    public void Write(uint[] x)
    {
        Write(x.Length);
        for(int i = 0; i < x.Length; i++)
            Write(x[i]);
    }

    /** Writes a List of basic types to the stream */
    public void Write(List<int> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<float> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<double> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<long> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<short> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<bool> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<Guid> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<Fix64> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of basic types to the stream */
    public void Write(List<FPoint2> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }

    /** Writes a List of binary blobs */
    public void Write(List<byte[]> list)
    {
        if(list == null)
        {
            Write(0);
            return;
        }
        
        int len = list.Count;
        Write(len);
        
        for(int i = 0; i < len; i++)
        {
            Write(list[i], true); //Write them all with length
        }
    }

    /** Writes a list of IBinReadWrite to the stream 
     * @param list The list to write
     * @param allowNull If true, the list may include null entries
     */
    public void WriteBinaryObjectList<T>(List<T> list, bool allowNullValues = false) where T : IBinReadWrite
    {
        if(list == null)
        {
            Write(0);
            return;
        }
        
        int len = list.Count;
        Write(len);
        
        for(int i = 0; i < len; i++)
        {
            Write(list[i], allowNullValues);
        }
    }

    /** Writes a Dictionary of IBinReadWrite with a string key
     * to the stream 
     * @param dict The Dictionary to write
     * @param allowNull If true, values of the Dictionary may be null.
     *        Any null keys will be fatal in any case.
     */
    public void WriteStringBinaryObjectDictionary<T>(Dictionary<string, T> dict, bool allowNullValues = false) where T : IBinReadWrite
    {
        int length = dict == null ? 0 : dict.Count;
        Write(length);
        
        if(dict != null)
        {
            foreach(System.Collections.Generic.KeyValuePair<string, T> kvp in dict)
            {
                Write(kvp.Key);
                Write(kvp.Value, allowNullValues);
            }
        }
    }
    
    /** Writes a Dictionary of IBinReadWrite with an integer key
     * to the stream 
     * @param dict The Dictionary to write
     * @param allowNull If true, values of the Dictionary may be null.
     *        Any null keys will be fatal in any case.
     */
    public void WriteIntBinaryObjectDictionary<T>(Dictionary<int, T> dict, bool allowNullValues = false) where T : IBinReadWrite
    {
        int length = dict == null ? 0 : dict.Count;
        Write(length);
        
        if(dict != null)
        {
            foreach(System.Collections.Generic.KeyValuePair<int, T> kvp in dict)
            {
                Write(kvp.Key);
                Write(kvp.Value, allowNullValues);
            }
        }
    }

    /** Writes a List of bytes to the stream 
      * The size of the List is only written to the stream if writeSize is true. */
    public void Write(byte[] x, bool writeSize = true)
    {
        if(writeSize)
            Write(x.Length);
    
        for(int i = 0; i < x.Length; i++)
            Write(x[i]);
    }
    
    /** Write an array of bytes as binary without a length tag
      * THIS INTENTIONALLY DOES NOT WRITE A LENGTH TAG */
    public void WriteRawBytes(byte[] x, int offset, int count)
    {
        for(int i = 0; i < count; i++)
            Write(x[offset + i]);
    }
    
    /** Writes a GUID to the stream */
    public void Write(Guid guid)
    {
        Write(guid.ToByteArray(), false); // Do not write length, this is a constant sized binary blob
    }

    
    /** Writes a GUID to the stream */
    public void Write(Guid? guid)
    {
        if(guid.HasValue)
        {
            mWriter.Write(true);
            Write(guid.Value);
        }
        else
        {
            mWriter.Write(false);
        }
    }

    /** Writes a List of Strings to the stream */
    public void Write(List<string> x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Count);
        for(int i=0; i<x.Count; i++)
            Write(x[i]);
    }
    
    /** Writes a List of Strings to the stream */
    public void Write(string[] x)
    {
        if(x == null) { Write(0); return; }
        Write(x.Length);
        for(int i = 0; i < x.Length; i++)
            Write(x[i]);
    }

    /** Write HashSet of ints to the bin writer */
    public void Write(HashSet<int> x)
    {
        if(x == null)
        {
            Write(false);
            return;
        }
        Write(true);
        Write(x.Count);
        foreach(int v in x)
        {
            Write(v);
        }
    }

    public void Write(Dictionary<string, ulong> dict)
    {
        if(dict == null)
        {
            mWriter.Write(0);
            return;
        }
        
        int length = dict.Count;
        Write(length);
        
        foreach(System.Collections.Generic.KeyValuePair<string, ulong> kvp in dict)
        {
            Write(kvp.Key);
            Write(kvp.Value);
        }
    }

    public void Write(Dictionary<string, int> dict)
    {
        if(dict == null)
        {
            mWriter.Write(0);
            return;
        }
        
        int length = dict.Count;
        Write(length);
        
        foreach(System.Collections.Generic.KeyValuePair<string, int> kvp in dict)
        {
            Write(kvp.Key);
            Write(kvp.Value);
        }
    }
    
    public void Write(Dictionary<int, int> dict)
    {
        int length = dict == null ? 0 : dict.Count;
        Write(length);
        
        if(dict != null)
        {
            foreach(System.Collections.Generic.KeyValuePair<int, int> kvp in dict)
            {
                Write(kvp.Key);
                Write(kvp.Value);
            }
        }
    }

    public void Write(Dictionary<int, string> dict)
    {
        int length = dict == null ? 0 : dict.Count;
        Write(length);
        
        if(dict != null)
        {
            foreach(System.Collections.Generic.KeyValuePair<int, string> kvp in dict)
            {
                Write(kvp.Key);
                Write(kvp.Value);
            }
        }
    }

    public void Write(Dictionary<string, DateTime> dict)
    {
        int length = dict == null ? 0 : dict.Count;
        Write(length);
        
        if(dict != null)
        {
            foreach(System.Collections.Generic.KeyValuePair<string, DateTime> kvp in dict)
            {
                Write(kvp.Key);
                Write(kvp.Value);
            }
        }
    }
    
    /** Write a queue */
    public void WriteIntQueue(Queue<int> queue)
    {
        int length = queue != null ? queue.Count : 0;
        Write(length);
        if(queue != null)
        {
            foreach(int i in queue)
                Write(i);
        }
    }

    /** Write a single IBinReadWrite to the bin stream
      * If the object is null and allowNull is false, a warning is logged and nothing is written */
    public void Write(IBinReadWrite binaryObject, bool allowNull = false)
    {
        bool isNull = binaryObject == null;
        if(allowNull) 
        { 
            Write(!isNull); 
        }
        else if(binaryObject == null) 
        { 
            FCoreUtil.Warning("FBinWriter.Write asked to Write null object with allowNull=false"); 
        }
        
        if(!isNull)
        {
            binaryObject.BinWrite(this);
        }
    }

    /** Write a tag to the object and return the CRC32 Digest */
    public uint WriteTag(string tag)
    {
        uint tagDigest = FCRC32.CalculateDigest(tag);

        Write(tagDigest);

        return tagDigest;
    }

    /** Write a tag to the object including a version tag and return the info */
    public uint WriteTag(string tag, int version)
    {
        uint tagDigest = WriteTag(tag);
        Write(version);
        return tagDigest;
    }


    /** Begins a new chunk with the specified tag */
    public void BeginChunk(string tag)
    {
        // Record the position of this chunk
        long chunkPos = mStream.Position;
        
        // Write tag digest
        uint tagDigest = WriteTag(tag);
        
        // Write 0 for size - we'll update this later
        Write(0U);
        
        // Push chunk onto stack
        if(mChunkStack == null)
        {
            mChunkStack = new Stack<FChunkEntry>();
        }
        mChunkStack.Push(new FChunkEntry(chunkPos, tagDigest));
    }

    /** Ends the last started chunk of the specified tag
     * @return If true, success, if false mismatched tag to last call of BeginChunk
     */
    public bool EndChunk(string tag)
    {
        if(mChunkStack == null || mChunkStack.Count < 1)
        {
            //No chunk is currently active
            return false;
        }
        
        if(mChunkStack.Peek().TagCrc != FCRC32.CalculateDigest(tag))
        {
            //The last started chunk does not have this tag
            return false;
        }
        
        FChunkEntry chunk = mChunkStack.Pop();
     
        //Update size of chunk that we wrote
        {
            // Get current position, we will restore it after updating chunk size
            long curPos = mStream.Position;
            
            // Go back to head of chunk
            mStream.Position = chunk.ChunkPosition;
            
            // Lazy instantiate reader on this stream
            if(mReader == null) mReader = new BinaryReader(mStream);
            
            // Read the TagCrc
            uint tagCrc = mReader.ReadUInt32();
            
            // Pop off the current entry and verify the stack integrity
            if(tagCrc != chunk.TagCrc)
            {
                return false; // Failed, the last chunk did not have this tag
            }
            
            // Calculate total size and write it to the stream
            uint wSize = (uint)(curPos - chunk.ChunkPosition);
            Write(wSize);
        
            // Restore stream pos
            mStream.Position = curPos;
        }
        
        return true;
    }

    /** Flush this stream and get the bytes that were written so far */
    public byte[] GetBytes()
    {            
        MemoryStream ms = mStream as MemoryStream;
        if(ms == null) 
        {
            FCoreUtil.Error("tried to get bytes from non memory stream!");
            return null;
        }
        
        mStream.Flush();
        
        return ms.ToArray();
    }
    
    
    /** Flush this stream and get the bytes that were written so far */
    public byte[] GetRawBytes(out long length)
    {            
        MemoryStream ms = mStream as MemoryStream;
        if(ms == null)
        {
            FCoreUtil.Error("tried to get bytes from non memory stream!");
            length = 0;
            return null;
        }
        mStream.Flush();
        
        length = mStream.Length;
        return ms.GetBuffer();
    }
    
    /** IDisposable impl - Automatic method for cleanup */
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /** Real impl of Dispose */
    protected virtual void Dispose(bool disposing)
    {
        if (mDisposed)
            return;

        if (disposing)
        {
            if (mWriter != null)
                mWriter.Close();
        }

        // Mark as disposed
        mDisposed = true;
    }

    /** Compress the uncompressed data and write it to our stream
    * 
    * WARNING: This method will move the position of the uncompressed data stream, so save the position 
    * if you need it.
    */
    public void CompressAndWrite(Stream uncompressedStream, FSavegameCompressionMode compressionMode)
    {
        uncompressedStream.Flush();
        
        long origPos = uncompressedStream.Position;
        uncompressedStream.Position = 0;
        
        long sizePos;
            
        SevenZip.Compression.LZMA.Encoder lzmaEncoder = null;
        LZ4.LZ4Stream lz4Wrapper = null;
        switch(compressionMode)
        {
            case FSavegameCompressionMode.Lzma:
                lzmaEncoder = new SevenZip.Compression.LZMA.Encoder();
                lzmaEncoder.WriteCoderProperties(this.Stream);
                break;
            case FSavegameCompressionMode.LZ4:
                lz4Wrapper = new LZ4.LZ4Stream(this.Stream,
                                                            LZ4.LZ4StreamMode.Compress,
                                                            LZ4.LZ4StreamFlags.IsolateInnerStream,
                                                            1024 * 1024); //1MB block
                break;  
            default: //Unsupported compression now
                break;
        }
            
        Write(uncompressedStream.Length); //Uncompressed Count
            
        sizePos = this.Position;
        Write(0L); //Compressed Size, Placeholder
            
        //Keep track of data starting point in case we need to seek
        long dataStart = this.Stream.Position;
        
        //Compress data
        switch(compressionMode)
        {
            case FSavegameCompressionMode.Lzma:
                lzmaEncoder.Code(uncompressedStream, this.Stream, -1, -1, null);
                break;
            case FSavegameCompressionMode.LZ4:
            {
                MemoryStream msStream = uncompressedStream as MemoryStream;
                if(msStream != null)
                {
                    long length = uncompressedStream.Length;
                    byte[] buffer = msStream.GetBuffer();
                    lz4Wrapper.Write(buffer, 0, (int)length);
                }
                else
                {
                    byte[] buffer = new byte[1024];
                    int read;
                    do
                    {
                        read = uncompressedStream.Read(buffer, 0, buffer.Length);
                        lz4Wrapper.Write(buffer, 0, read);
                    } while(read > 0);
                }
                
                lz4Wrapper.Close(); //Writes LZ4 EOF and flushes to base stream
                break;
            }
            default: //Unsupported compression now
                break;
        }

        //Write Actual Compressed Size
        long compressedSize = this.Position - dataStart; 
        this.Position = sizePos;
        Write(compressedSize);
        
        //Reset position of our stream to end
        this.Stream.Seek(0, SeekOrigin.End);
        
        //Reset position of uncompressed data stream to original position
        uncompressedStream.Position = origPos;
    }
}
