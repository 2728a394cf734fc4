/*
 * Stores a data stream under a base name in the keychain, in a file under PersistentDataPath, or
 * in both, and reads it back. Each Save runs on its own thread. That thread first waits for the
 * previous save's thread, then works under mLock: it compresses the data with LZMA (5 property
 * bytes, an 8-byte length, then the coded data), applies a repeating XOR with mXor, and writes the
 * result together with a salted SHA1 signature. When CycleCount is above 1, saves rotate through
 * slots so each write goes to a slot other than the last completed one. Load reverses these steps
 * for the recorded slot and raises BadHashEvent when the stored signature does not match.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Threading;

//-----------------------------------------------------------------------------
/// <summary>
/// Provides a safe way to save and load game data.
/// </summary>
public class FSaveFile
{
    /// <summary>
    /// Number of rotating save slots. The constructor lowers it to 1 when cycling is off, so every
    /// save then reuses the bare base name.
    /// </summary>
    protected byte CycleCount = 3;


    protected bool mCompress = true;        // Should data be compressed on write/read?
    protected bool mObfuscate = true;       // Should data be obfuscated on write/read?
    protected bool mPreferKeychain = true;  // If writes a file when keychain available, will keychain or file get preference on read?
    protected bool mFileBackup = true;      // If using keychain, should it be backup to a file as well?
    /// <summary>
    /// True only when the keychain is preferred and FKeychain reports it available; it is decided
    /// once, in the constructor.
    /// </summary>
    protected bool mUseKeychain = true;
    /// <summary>
    /// After construction at least one of mUseKeychain and mUseFile is true, because mUseFile is
    /// forced on whenever the keychain is not used.
    /// </summary>
    protected bool mUseFile = true;

    private static byte[] cSalt = Encoding.ASCII.GetBytes("SAVE_FILE_SALT_PLACEHOLDER");
    private static byte[] cXor = Encoding.ASCII.GetBytes("SAVE_FILE_XOR_KEY_PLACEHOLDER");

    /// <summary>
    /// Per-instance copies of the static keys, mixed with the salt and xor strings. mSalt is
    /// appended to the data before hashing, and mXor is the repeating XOR mask.
    /// </summary>
    protected byte[] mSalt;
    protected byte[] mXor;

    /// <summary>
    /// Guards the data stream, file names and cycle position across the caller's thread and the
    /// save worker threads. C# lock is re-entrant, so the worker methods can call one another while
    /// holding it.
    /// </summary>
    protected object mLock = new object();

    protected string mBaseName;                 // Name we were originally constructed with
    protected string mName;						// Unique filename we'll use for saves/loads after cycle taken into consideration
    protected string mCycleFilename;            // File that will track current cycle position
    protected string mFileName;                 // Filename we'll use for saves/loads when no cycle used (most recent save)
    protected string mBinFileName;              // Filename we'll use for saves/loads when no cycle used (most recent save)
    protected string mSignatureFileName;        // Filename where the signature file is

    protected MemoryStream mDataStream = null;
    /// <summary>
    /// Slot index of the last completed save. It is loaded in the constructor and advanced only by
    /// SaveCyclePosition.
    /// </summary>
    protected byte mCyclePosition;

    protected bool mSaveInProgress;
    protected Thread mSaveWorkerThread;         // Worker of the latest save

    /// <summary>
    /// Raised from Load, on whichever thread calls Load, when the stored signature is missing or
    /// differs from the hash of the loaded data.
    /// </summary>
    public static event System.Action BadHashEvent = null;

    static public string PersistentDataPath = FUtil.PersistentDataPath;

	/// <summary>
	/// Every setting is fixed here: the storage choice, the derived keys and the file names all
	/// depend on these arguments and on FKeychain.Available at construction time.
	/// </summary>
	public FSaveFile(string name, bool compress = true, bool obfuscate = true, bool preferKeychain = true, bool fileBackup = true, bool cycle = true, string salt = null, string xor = null)
	{
        mBaseName = name;
        mCycleFilename = Path.Combine(PersistentDataPath, mBaseName + ".cyc");

        mCompress = compress;
        mObfuscate = obfuscate;
        mPreferKeychain = preferKeychain;
        mFileBackup = fileBackup;

        mUseKeychain = mPreferKeychain && FKeychain.Available;
        mUseFile = (!mUseKeychain) || mFileBackup;

        mSalt = (byte[])cSalt.Clone();
        if (salt == null)
        {
            // Without an explicit salt the base name is used, so instances with different names
            // get different keys.
            salt = mBaseName;
        }
        byte[] tmp1 = Encoding.ASCII.GetBytes(salt);
        for (int i = 0; i < tmp1.Length; i++)
        {
            // Folds salt byte i into key position i mod key length. For example, with a 4-byte key
            // and the salt "abcdef", 'e' and 'f' fold again into positions 0 and 1. An empty salt
            // leaves the key unchanged.
            mSalt[i % mSalt.Length] ^= tmp1[i % tmp1.Length];
        }

        mXor = (byte[])cXor.Clone();
        if (xor == null)
        {
            xor = mBaseName;
        }
        byte[] tmp2 = Encoding.ASCII.GetBytes(xor);
        for (int i = 0; i < tmp2.Length; i++)
        {
            mXor[i % mXor.Length] ^= tmp2[i % tmp2.Length];
        }

        if (!cycle)
        {
            CycleCount = 1;
        }

        // The slot must be known before the names are built, because UpdateFilenames derives mName
        // and every path from it.
        DetermineCyclePosition();
        UpdateFilenames(mCyclePosition);
	}

    public bool SaveInProgess
    {
        get { return mSaveInProgress; }
    }

    public MemoryStream DataStream
    {
        get { return mDataStream; }
    }

    public string DataAsUTF8String
    {
        get
        {
            lock (mLock)
            {
                // Null until a Load has produced data, and null again after a failed
                // decompression.
                if (mDataStream == null)
                {
                    return (null);
                }

                return (System.Text.Encoding.UTF8.GetString(mDataStream.ToArray()));
            }
        }
    }

    public bool Load()
    {
        lock (mLock)
        {
            // Load in the file
            byte[] buffer = null;

            // The keychain copy wins when present; the file is read only if the keychain holds
            // nothing under mName.
            if (mUseKeychain)
            {
                buffer = FKeychain.GetBytes(mName);
            }

            if ((buffer == null) && (mUseFile))
            {
                try
                {
                    // Same choice as in SaveWorker: any encoding step means the .bin name,
                    // otherwise the bare name is used.
                    if (mCompress || mObfuscate)
                    {
                        buffer = File.ReadAllBytes(mBinFileName);
                    }
                    else
                    {
                        buffer = File.ReadAllBytes(mFileName);
                    }
                }
                catch (System.Exception)
                {
                    // A missing or unreadable file makes Load fail without touching the current
                    // data stream.
                    return (false);
                }
            }

            if (buffer == null)
            {
                return (false);
            }

            // Test obfuscate
            if (mObfuscate)
            {
                // XOR is its own inverse, so applying the same mask from offset 0 restores the
                // bytes SaveWorker had before masking.
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] ^= mXor[i % mXor.Length];
                }
            }

            // Decode    
            SevenZip.Compression.LZMA.Decoder coder = new SevenZip.Compression.LZMA.Decoder();
            MemoryStream inStream = new MemoryStream(buffer);

            if (mCompress)
            {
                mDataStream = new MemoryStream();

                try
                {
                    // Read the decoder properties
                    byte[] properties = new byte[5];
                    // Header layout written by SaveWorker: 5 LZMA property bytes, then the
                    // uncompressed length as 8 BitConverter bytes, then the coded data.
                    inStream.Read(properties, 0, 5);

                    // Read in the decompress file.
                    coder.SetDecoderProperties(properties);
                    byte[] outSizeBytes = new byte[8];
                    inStream.Read(outSizeBytes, 0, 8);
                    long fileSize = BitConverter.ToInt64(outSizeBytes, 0);
                    // The header length tells the decoder how many bytes to produce. A corrupt
                    // header or stream throws, and the load then fails with mDataStream cleared.
                    coder.Code(inStream, mDataStream, inStream.Length, fileSize, null);
                }
                catch (System.Exception)
                {
                    // Something went wrong
                    mDataStream = null;
                    return (false);
                }
            }
            else
            {
                // Uncompressed data is used as it is, wrapping the unmasked buffer.
                mDataStream = inStream;
            }

            mDataStream.Position = 0;

            // We need the correct saltedHash up front
            string saltedHash = (mDataStream.ToArray().Concat(mSalt)).SHA1HashToString();

            // The signature lookup mirrors the data lookup: first the keychain under mName plus
            // "_sig", then the .sig file, trimmed of surrounding whitespace.
            string signatureFileSaltedHash = null;

            if (mUseKeychain)
            {
                signatureFileSaltedHash = FKeychain.GetString(mName + "_sig");
            }

            if (string.IsNullOrEmpty(signatureFileSaltedHash) && mUseFile && File.Exists(mSignatureFileName))
            {
                // Test the signature file
                StreamReader reader = new StreamReader(mSignatureFileName);
                signatureFileSaltedHash = reader.ReadToEnd();
                signatureFileSaltedHash = signatureFileSaltedHash.Trim();
                reader.Close();
            }
           
            // Compare the signature file to the saltedHash.
            if (signatureFileSaltedHash != saltedHash)
            {
                // A mismatch only raises the event. Load still returns true with the data in
                // place, leaving the response to subscribers.
                if (BadHashEvent != null)
                {
                    BadHashEvent();
                }
            }

            return (true);
        }
    }

    /// <summary>
    /// Each Save overload marks a save in progress and returns at once. The data is converted and
    /// written later on a worker thread, so the passed element, string or stream is read after Save
    /// has returned.
    /// </summary>
    public void Save(XmlElement root)
    {
        lock (mLock)
        {
            mSaveInProgress = true;

            StartSaveWorker(SaveWorkerXml, root);
        }
    }

    public void Save(string str)
    {
        lock (mLock)
        {
            mSaveInProgress = true;

            StartSaveWorker(SaveWorkerString, str);
        }
    }

    public void Save(System.IO.MemoryStream stream)
    {
        lock (mLock)
        {
            mSaveInProgress = true;

            StartSaveWorker(SaveWorker, stream);
        }
    }

    // Each save's worker waits for the one before it, so saves are written in the order they were made.
    protected void StartSaveWorker(ParameterizedThreadStart worker, object data)
    {
        Thread previousSave = mSaveWorkerThread;
        // The lambda captures the previous thread in a local, so replacing mSaveWorkerThread does
        // not change which thread it joins. The join happens before the worker takes mLock.
        mSaveWorkerThread = new Thread(() => { if (previousSave != null) previousSave.Join(); worker(data); });
        mSaveWorkerThread.Start();
    }

    public void SaveWorkerXml(object rootObj)
    {
        lock (mLock)
        {
            XmlElement root = rootObj as XmlElement;
            if (root == null)
            {
                mSaveInProgress = false;
                return;
            }

            // Serialises the element with ConvertDocToString and continues down the string path
            // while still holding the lock.
            SaveWorkerString(root.ConvertDocToString(true));
        }
    }

    public void SaveWorkerString(object stringObj)
    {
        lock (mLock)
        {
            string str = stringObj as string;
            if (str == null)
            {
                mSaveInProgress = false;
                return;
            }

            MemoryStream stream = new MemoryStream();
            // StreamWriter writes UTF-8 by default, matching DataAsUTF8String. The writer is
            // flushed so every byte reaches the stream, and the stream is rewound so encoding
            // starts at the first byte.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;

            SaveWorker(stream);
        }
    }

    public void SaveWorker(object streamObj)
    {
        lock (mLock)
        {
            // The next slot wraps around. With CycleCount 3 and current slot 2, (2 + 1) % 3 gives
            // 0, so the names run base, base_1, base_2, then base again.
            byte nextCyclePosition = (byte)((mCyclePosition + 1) % CycleCount);

            // Names move to the next slot before anything is written. The recorded slot advances
            // only in SaveCyclePosition, after data and signature are stored, so an exception
            // before that leaves the stored slot at the previous save.
            UpdateFilenames(nextCyclePosition);

            MemoryStream inStream = streamObj as MemoryStream;
            if (inStream == null)
            {
                mSaveInProgress = false;
                return;
            }

            SevenZip.Compression.LZMA.Encoder coder = new SevenZip.Compression.LZMA.Encoder();

            MemoryStream outStream = null;

            if (mCompress)
            {
                outStream = new MemoryStream();

                // Write the properties of coder
                coder.WriteCoderProperties(outStream);
                // Stores the uncompressed length so Load can tell the decoder how many bytes to
                // produce; Length counts the whole stream.
                outStream.Write(BitConverter.GetBytes(inStream.Length), 0, 8);
                coder.Code(inStream, outStream, -1, -1, null);
            }
            else
            {
                outStream = inStream;
            }

            // Encrypt if applicable
            byte[] buffer = outStream.ToArray();
            // The mask repeats every mXor.Length bytes and covers the whole buffer, header
            // included.
            if (mObfuscate)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] ^= mXor[i % mXor.Length];
                }
            }

            // When both stores are enabled, the keychain and the file receive the same masked
            // bytes.
            if (mUseKeychain)
            {
                FKeychain.SetBytes(mName, buffer);
            }

            if (mUseFile)
            {
                // Write the file
                string fileName;
                if (mCompress || mObfuscate)
                {
                    fileName = mBinFileName;
                }
                else
                {
                    fileName = mFileName;
                }
                using (var writer = new BinaryWriter(File.Create(fileName)))
                {
                    if (writer == null)
                    {
                        UnityEngine.Debug.LogWarning("Open file for writing failed: " + mBinFileName);
                        mSaveInProgress = false;
                        return;
                    }
                    writer.Write(buffer);
                    writer.Close();
                }
            }

            // Calculate a salted hash to make tampering with the file more difficult.
            string saltedHash = (inStream.ToArray().Concat(mSalt)).SHA1HashToString();

            // The signature hashes the uncompressed, unmasked input followed by mSalt, so it
            // matches what Load hashes after decoding.
            if (mUseKeychain)
            {
                FKeychain.SetString(mName + "_sig", saltedHash);
            }

            if (mUseFile)
            {
                // Create a signature file for comparison of the saltedHash.
                using (var fileStream = File.CreateText(mSignatureFileName))
                {
                    fileStream.Write(saltedHash);
                    fileStream.Close();
                }
            }

            // We're done, so set the new file index
            SaveCyclePosition(nextCyclePosition);

            mSaveInProgress = false;
        }
    }

    /// <summary>
    /// Removes every slot's files plus the cycle file, then resets to slot 0; it throws when the
    /// keychain is in use. Each delete catches its own exception, so one failure does not stop the
    /// rest.
    /// </summary>
    public void Delete()
    {
        if (mUseKeychain)
        {
            throw new System.Exception(string.Format("FSaveFile.Delete doesn't work on the keychain (Filename: {0})", mFileName));
        }

        // we don't know what position our cycle is on, but we still need to clean up the cycle file
        for (byte i = 0; i < CycleCount; i++)
        {
            // Names are rebuilt for each slot in turn, so after the loop they point at the last
            // slot until the reset below.
            UpdateFilenames(i);

            // kill old files associated with position
            try
            {
                if (File.Exists(mFileName))
                {
                    File.Delete(mFileName);
                }
            }
            catch (System.Exception) { }

            try
            {
                if (File.Exists(mBinFileName))
                {
                    File.Delete(mBinFileName);
                }
            }
            catch (System.Exception) { }

            try
            {
                if (File.Exists(mSignatureFileName))
                {
                    File.Delete(mSignatureFileName);
                }
            }
            catch (System.Exception) { }

            try
            {
                if (File.Exists(mSignatureFileName))
                {
                    File.Delete(mSignatureFileName);
                }
            }
            catch (System.Exception) { }
        }

        // kill active cycle file
        try
        {
            if (File.Exists(mCycleFilename))
            {
                File.Delete(mCycleFilename);
            }
        }
        catch (System.Exception) { }

        mCyclePosition = 0;
        UpdateFilenames(mCyclePosition);
    }

    /// <summary>
    /// Reads the stored slot from the keychain key made of the base name plus "_cyc", then from the
    /// .cyc file. Anything other than exactly one byte counts as no record and gives slot 0.
    /// </summary>
    protected void DetermineCyclePosition()
    {
        byte[] buffer = null;
        if (mUseKeychain)
        {
            buffer = FKeychain.GetBytes(mBaseName + "_cyc");
        }

        if ((buffer == null) || (buffer.Length != 1))
        {
            if (mUseFile && File.Exists(mCycleFilename))
            {
                try
                {
                    buffer = File.ReadAllBytes(mCycleFilename);
                }
                catch (System.Exception) { }
            }
        }

        if ((buffer != null) && (buffer.Length == 1))
        {
            mCyclePosition = buffer[0];
        }
        else
        {
            mCyclePosition = 0;
        }
    }

    /// <summary>
    /// Writes the slot as a single byte to every enabled store, then updates mCyclePosition. It is
    /// called from SaveWorker inside mLock.
    /// </summary>
    protected bool SaveCyclePosition(byte cyclePosition)
    {
        byte[] buffer = new byte[1] { cyclePosition };
        if (mUseKeychain)
        {
            FKeychain.SetBytes(mBaseName + "_cyc", buffer);
        }

        if (mUseFile)
        {
            using (var writer = new BinaryWriter(File.Create(mCycleFilename)))
            {
                if (writer == null)
                {
                    UnityEngine.Debug.LogWarning("Open file for writing failed: " + mCycleFilename);
                    return (false);
                }
                writer.Write(buffer);
                writer.Close();
            }
        }

        mCyclePosition = cyclePosition;
        return (true);
    }

    protected void UpdateFilenames(byte cyclePosition)
    {
        string cycleSuffix;
        // Slot 0 uses the bare base name. For example, base "profile" in slot 2 gives mName
        // "profile_2" and files profile_2, profile_2.bin and profile_2.sig under
        // PersistentDataPath.
        if (cyclePosition == 0)
        {
            cycleSuffix = string.Empty;
        }
        else
        {
            cycleSuffix = "_" + cyclePosition;
        }

        mName = mBaseName + cycleSuffix;
        mFileName = Path.Combine(PersistentDataPath, mName);
        mBinFileName = mFileName + ".bin";
        mSignatureFileName = mFileName + ".sig";
    }
}
