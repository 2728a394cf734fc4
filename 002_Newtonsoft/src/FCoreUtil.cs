/*
 * Collects general-purpose static helpers and extension methods used across the application. Log,
 * Warning, Error and their File variants only forward text to the static handler delegates, so
 * nothing is emitted until the host assigns those delegates, and other helpers here report
 * failures through Error. Hashing reuses provider instances, with SHA1 kept per thread, and the
 * hex, Base64 and XML loaders return null on bad input instead of throwing. The process runners
 * start external commands and either wait, capture output into strings, or stream lines to
 * callbacks. SimpleEncrypt and SimpleDecrypt form a matched pair over one layout of IV, ciphertext
 * and HMAC tag, and the nested node classes render a small JSON tree through ToString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;

public static class FCoreUtil {

    /// <summary>
    /// Unit sizes in seconds; the interval formatters divide by these from largest to smallest and
    /// subtract each whole count from the remainder before moving to the next unit.
    /// </summary>
    public const int cSecondsPerMinute = 60;
    public const int cSecondsPerHour = 3600;
    public const int cSecondsPerDay = 86400;

    // AES/SHA/etc. most algs operate in blocks this size
    private const int cBlockSizeBytes = 16;

    // AES-256 key size
    private const int cKeySizeBytes = 32;

    /// <summary>
    /// Shared UTF-8 encoder that turns strings into bytes before hashing, so the same text always
    /// hashes to the same bytes whatever the platform's default encoding is.
    /// </summary>
    public static UTF8Encoding StringEncodingUTF8 = new UTF8Encoding();

    /// <summary>
    /// Matches any one of the four curly single and double quote characters; ContainsSmartQuotes
    /// uses it, and ReplaceSmartQuotes handles the same four.
    /// </summary>
    public static Regex sContainsSmartQuoteCharacters = new Regex("[‘’“”]");
    public static SHA256 SHA256Provider = new SHA256CryptoServiceProvider();
    public static MD5 MD5Provider = new MD5CryptoServiceProvider();
    /// <summary>
    /// Cryptographic random source; GenerateRandomGuid draws its 16 bytes from here.
    /// </summary>
    public static RNGCryptoServiceProvider CryptoRNG = new RNGCryptoServiceProvider();

    // inside each message queue thread the provider is used, but we
    // don't want to construct a new one for each task, and we don't
    // want to do the synchronizing that reusing a singleton would do.
    [ThreadStatic]
    private static SHA1 mSHA1Provider;
    public static SHA1 SHA1Provider {
        get {
            // Lazy creation in the getter is needed because an initializer on a ThreadStatic field
            // would run only once, on the first thread, and every other thread would see null.
            if( mSHA1Provider == null ) {
                mSHA1Provider = new SHA1CryptoServiceProvider();
            }
            return mSHA1Provider;
        }
    }
    // ---------------------------------------------------------------------------
    // ---------------------------------------------------------------------------

    public static Action<string> LogHandler;
    /// <summary>
    /// Each handler stays null until the host assigns it; while null, the matching method drops the
    /// message without any error.
    /// </summary>
    public static Action<string> LogWarningHandler;
    public static Action<string> LogErrorHandler;
    public static Action<string> LogFileHandler;
    public static Action<string> LogFileWarningHandler;
    public static Action<string> LogFileErrorHandler;

    public static void Log( string msg ) {
        if( LogHandler != null ) {
            LogHandler( msg );
        }
    }
    /// <summary>
    /// The format overloads run string.Format before checking the handler, so a malformed format
    /// string throws FormatException even when no handler is set; text that contains literal braces
    /// passes through the single-string overload untouched.
    /// </summary>
    public static void Log( string format, params object[] args ) {
        string msg = string.Format( format, args );
        Log( msg );
    }

    public static void Warning( string msg ) {
        if( LogWarningHandler != null ) {
            LogWarningHandler( msg );
        }
    }
    public static void Warning( string format, params object[] args ) {
        string msg = string.Format( format, args );
        Warning( msg );
    }

    public static void Error( string msg ) {
        if( LogErrorHandler != null ) {
            LogErrorHandler( msg );
        }
    }
    public static void Error( string format, params object[] args ) {
        string msg = string.Format( format, args );
        Error( msg );
    }

    /// <summary>
    /// The File variants use their own three handlers, so file logging is assigned and left unset
    /// independently of Log, Warning and Error.
    /// </summary>
    public static void LogFile(string msg) {
        if (LogFileHandler != null) {
            LogFileHandler(msg);
        }
    }
    public static void LogFile(string format, params object[] args) {
        string msg = string.Format(format, args);
        LogFile(msg);
    }

    public static void WarningFile(string msg) {
        if (LogFileWarningHandler != null) {
            LogFileWarningHandler(msg);
        }
    }
    public static void WarningFile(string format, params object[] args) {
        string msg = string.Format(format, args);
        WarningFile(msg);
    }

    public static void ErrorFile(string msg) {
        if (LogFileErrorHandler != null) {
            LogFileErrorHandler(msg);
        }
    }
    public static void ErrorFile(string format, params object[] args) {
        string msg = string.Format(format, args);
        ErrorFile(msg);
    }



    // ---------------------------------------------------------------------------
    // ---------------------------------------------------------------------------

    public static void Swap<T>( ref T lhs, ref T rhs ) {
        T temp = lhs;
        lhs = rhs;
        rhs = temp;
    }

    public static bool Valid( this string s ) {
        // Whitespace-only strings count as valid; only null and empty strings are rejected.
        return !string.IsNullOrEmpty( s );
    }

    public static bool StartsWithAny( this string s, IEnumerable<string> prefixes ) {
        // An empty prefix list gives false, and a list containing an empty prefix gives true for
        // every string, since any string starts with the empty string.
        foreach( string prefix in prefixes ) {
            if( s.StartsWith( prefix ) ) {
                return true;
            }
        }
        return false;
    }

    public static byte[] MD5Hash( Stream stream ) {
        // Hashes from the stream's current position to its end; the stream is neither rewound nor
        // closed.
        return MD5Provider.ComputeHash( stream );
    }

    public static byte[] SHA1Hash( string str ) {
        // Text is hashed as its UTF-8 bytes, so SHA1Hash("abc") equals SHA1Hash of the UTF-8
        // encoding of "abc", both 20 bytes.
        byte[] bytes = StringEncodingUTF8.GetBytes( str );
        return SHA1Provider.ComputeHash( bytes );
    }
    public static byte[] SHA1Hash( byte[] bytes ) {
        return SHA1Provider.ComputeHash( bytes );
    }
    public static byte[] SHA1Hash( Stream stream ) {
        return SHA1Provider.ComputeHash( stream );
    }
    public static byte[] SHA1HashFile( string filename ) {
        // The using block closes the file even if hashing throws; a missing file throws from
        // File.OpenRead to the caller.
        using( FileStream fs = File.OpenRead( filename ) ) {
            return FCoreUtil.SHA1Hash( fs );
        }
    }

    public static string SHA1HashToString( string str ) {
        return SHA1HashToString( FCoreUtil.StringEncodingUTF8.GetBytes( str ) );
    }
    public static string SHA1HashToString( byte[] bytes ) {
        // The 20-byte SHA-1 digest becomes a 40-character lowercase hex string through HexString.
        byte[] hash = SHA1Hash( bytes );
        return HexString( hash );
    }

    public static string HexString( byte[] byteArray, int offset = -1, int length = -1 ) {
        if( byteArray == null ) {
            // A null array yields the literal text "(null)" rather than throwing.
            return "(null)";
        }
        // A negative offset means start at 0 and a negative length means run to the end, so
        // HexString(b) covers the whole array and HexString(b, 2) covers everything from index 2.
        if( offset < 0 ) { offset = 0; }
        if( length < 0 ) { length = byteArray.Length - offset; }

        StringBuilder sb = new StringBuilder();
        for( int i = offset; i < offset + length; i++ ) {
            // Convert.ToString in base 16 gives lowercase digits without a leading zero, so
            // PadLeft restores the two-digit width: byte 0x0A becomes "a" and then "0a", and
            // {0x0A, 0xFF} yields "0aff".
            sb.Append( Convert.ToString( byteArray[i], 16 ).PadLeft( 2, '0' ) );
        }
        return sb.ToString();
    }
    public static byte[] BytesFromHexString( string hexString ) {
        if( hexString == null ) {
            return null;
        }
        // Each byte needs two characters, so an odd-length string is logged and rejected; an empty
        // string passes and yields an empty array.
        if( ( hexString.Length % 2 ) != 0 ) {
            FCoreUtil.Error( "Invalid hex string, must be a multiple of 2 in length" );
            return null;
        }

        byte[] retVal = new byte[hexString.Length / 2];
        for( int i = 0; i < retVal.Length; i++ ) {
            // Characters are read in pairs, high nybble first: for "0aFF" the first pair gives 0
            // and 10, so (0 << 4) + 10 = 0x0A, and the second gives 15 and 15, so 0xFF. A non-hex
            // character returns null without logging.
            int nybHigh = HexNybbleForChar( hexString[i * 2] );
            if( nybHigh < 0 ) {
                return null;
            }

            int nybLow = HexNybbleForChar( hexString[i * 2 + 1] );
            if( nybLow < 0 ) {
                return null;
            }

            retVal[i] = (byte)( ( nybHigh << 4 ) + nybLow );
        }
        return retVal;
    }


    public static int HexNybbleForChar( char hexChar ) {
        // Both letter cases are accepted, so 'b' and 'B' both map to 11; any other character,
        // including whitespace or the 'x' of a "0x" prefix, yields -1.
        if( ( hexChar >= '0' ) && ( hexChar <= '9' ) ) {
            return hexChar - '0';
        } else if( ( hexChar >= 'A' ) && ( hexChar <= 'F' ) ) {
            return ( hexChar - 'A' ) + 10;
        } else if( ( hexChar >= 'a' ) && ( hexChar <= 'f' ) ) {
            return ( hexChar - 'a' ) + 10;
        }

        // failure case
        return -1;
    }

    public static bool CompareByteArrays( byte[] a, byte[] b ) {
        // Arrays of different lengths differ immediately; otherwise the first differing byte ends
        // the scan. A null argument throws. SimpleDecrypt compares its tag with its own loop that
        // always runs to the end.
        if( a.Length != b.Length ) {
            return false;
        }

        for( int i = 0; i < a.Length; ++i ) {
            if( a[i] != b[i] ) {
                return false;
            }
        }
        return true;
    }

    public static string MarshalIntPtrToUTF8( IntPtr stringPtr ) {
        // A zero pointer maps to null rather than to an empty string.
        if( stringPtr == IntPtr.Zero ) {
            return null;
        }

        int len = 0;
        // Counts bytes up to the first zero byte, which acts as the terminator and is not copied;
        // a pointer to a lone zero byte yields an empty string.
        while( Marshal.ReadByte( stringPtr, len ) > 0 ) {
            ++len;
        }
        byte[] buffer = new byte[len];
        Marshal.Copy( stringPtr, buffer, 0, len );
        return System.Text.Encoding.UTF8.GetString( buffer );
    }

    public static string DecodeBase64Utf8( this string str ) {
        // Null input and malformed Base64 both throw inside the try and come back as null, so the
        // caller cannot tell them apart. Bytes that are not valid UTF-8 do not throw here; this
        // UTF8Encoding substitutes replacement characters.
        try {
            byte[] decodedBytes = Convert.FromBase64String( str );
            string decodedString = StringEncodingUTF8.GetString( decodedBytes );
            return decodedString;
        } catch {
            return null;
        }
    }

    public static string EncodeBase64( this byte[] bytes ) {
        // A null array makes Convert.ToBase64String throw, which becomes a null result.
        try {
            string encodedString = Convert.ToBase64String( bytes );
            return encodedString;
        } catch {
            return null;
        }
    }


    public static XmlElement LoadXmlString( string xmlString ) {
        // This overload skips hashing and discards the out value.
        byte[] hash = null;
        return LoadXmlString( xmlString, out hash, false );
    }
    public static XmlElement LoadXmlString( string xmlString, out byte[] hash ) {
        return LoadXmlString( xmlString, out hash, true );
    }
    public static XmlElement LoadXmlString( string xmlString, out byte[] hash, bool computeHash ) {
        // hash starts as null so every failure path leaves it null; it is set only after the
        // document has a root element and computeHash is true.
        hash = null;

        XmlDocument doc = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the text are not fetched
        // during LoadXml.
        doc.XmlResolver = null;
        try {
            doc.LoadXml( xmlString );

            XmlElement docElem = doc.DocumentElement;
            if( docElem == null ) {
                FCoreUtil.Error( "Failed to load/parse xml string" );
                return null;
            }

            if( computeHash ) {
                // The hash covers the original string's UTF-8 bytes, not a normalized form of the
                // parsed XML, so two texts that differ only in whitespace get different hashes.
                hash = FCoreUtil.SHA1Hash( xmlString );
            }
        } catch( Exception e ) {
            // Any parse exception is logged with its details and turned into a null result.
            FCoreUtil.Error( "Failed to load/parse xml string: " + e );
            return null;
        }
        // The returned element belongs to the new XmlDocument, which stays reachable through its
        // OwnerDocument property for creating further nodes.
        return doc.DocumentElement;
    }

    public static string TimeIntervalToString(float timeInSeconds) {
        // Peels off whole days, hours and minutes in turn, subtracting each from the running
        // remainder, and leaves the rest for seconds. Zero units are omitted and each unit picks
        // its singular or plural word: 90061 seconds gives "1 day 1 hour 1 minute 1 second", and 0
        // gives an empty string.
        string timeString = "";
        int numDays = FMath.FloorToInt(timeInSeconds / FCoreUtil.cSecondsPerDay);
        timeInSeconds -= (numDays * FCoreUtil.cSecondsPerDay);
        if (numDays > 1) {
            timeString += numDays.ToString() + " days ";
        } else if (numDays == 1) {
            timeString += numDays.ToString() + " day ";
        }

        int numHours = FMath.FloorToInt(timeInSeconds / FCoreUtil.cSecondsPerHour);
        timeInSeconds -= (numHours * FCoreUtil.cSecondsPerHour);
        if (numHours > 1) {
            timeString += numHours.ToString() + " hours ";
        } else if (numHours > 0) {
            timeString += numHours.ToString() + " hour ";
        }

        int numMinutes = FMath.FloorToInt(timeInSeconds / FCoreUtil.cSecondsPerMinute);
        timeInSeconds -= (numMinutes * FCoreUtil.cSecondsPerMinute);
        if (numMinutes > 1) {
            timeString += numMinutes.ToString() + " minutes ";
        } else if (numMinutes == 1) {
            timeString += numMinutes.ToString() + " minute ";
        }

        // Seconds use FMath.RoundToInt where the larger units use FMath.FloorToInt.
        int numSeconds = FMath.RoundToInt(timeInSeconds);
        if (numSeconds > 1) {
            timeString += numSeconds.ToString() + " seconds";
        } else if (numSeconds == 1) {
            timeString += numSeconds.ToString() + " second";
        }

        // Every unit except seconds appends a trailing space, so this trim removes the space left
        // when the last shown unit is days, hours or minutes.
        timeString = timeString.TrimEnd(' ');
        return timeString;
    }

    public static string TimeIntervalToShortString(float timeInSeconds, int numIntervals, bool showSubSecondInterval = false,
                                                   int dayLength = 1, int hourLength = 1, int minuteLength = 1, int secondLength = 1, int subSecondLength = 1) {
        // numIntervals caps how many non-zero units appear, counted from the largest down; zero
        // units are skipped and do not use up the cap. For 3725 seconds with numIntervals 2 the
        // result is "1h:2m" and the 5 seconds are dropped. The length arguments set minimum digits
        // through the "D" format, so hourLength 2 turns "1h" into "01h".
        string timeString = "";
        int timeIntervals = 0;

        // Captured before any subtraction, because every input ends up with a remainder below one
        // second once the larger units are removed; only inputs that started below one second may
        // show a fraction.
        bool subsecondOnly = (timeInSeconds < 1f);

        int numDays = FMath.FloorToInt(timeInSeconds / FCoreUtil.cSecondsPerDay);
        // Clamping keeps a negative input from producing negative counts; a negative total leaves
        // every unit at 0 and produces an empty string.
        numDays = Math.Max(numDays, 0);
        timeInSeconds -= (numDays * FCoreUtil.cSecondsPerDay);
        if (numDays >= 1) {
            // Days always end with "d:", so 90061 seconds with numIntervals 2 gives "1d:1h", and
            // 86460 seconds gives "1d:1m" because the zero hour is skipped.
            timeString += (numDays.ToString("D" + dayLength)) + "d:";
            timeIntervals++;
        }

        if (timeIntervals < numIntervals) {
            int numHours = FMath.FloorToInt(timeInSeconds / FCoreUtil.cSecondsPerHour);
            numHours = Math.Max(numHours, 0);
            timeInSeconds -= (numHours * FCoreUtil.cSecondsPerHour);
            if (numHours >= 1) {
                timeString += (numHours.ToString("D" + hourLength)) + "h";
                timeIntervals++;
            }

            if (timeIntervals < numIntervals) {
                int numMinutes = FMath.FloorToInt(timeInSeconds / FCoreUtil.cSecondsPerMinute);
                numMinutes = Math.Max(numMinutes, 0);
                timeInSeconds -= (numMinutes * FCoreUtil.cSecondsPerMinute);
                if (numMinutes >= 1) {
                    // A colon goes before minutes only when hours were printed, so 120 seconds
                    // gives just "2m".
                    if (numHours >= 1) {
                        timeString += ":";
                    }
                    timeString += (numMinutes.ToString("D" + minuteLength)) + "m";
                    timeIntervals++;
                }

                if (timeIntervals < numIntervals) {
                    int numSeconds = FMath.FloorToInt(timeInSeconds);
                    numSeconds = Math.Max(numSeconds, 0);
                    if (numSeconds >= 1) {
                        // Seconds likewise get a colon only after printed minutes, so 3605 seconds
                        // gives "1h5s" with no separator because the minutes were zero.
                        if (numMinutes >= 1) {
                            timeString += ":";
                        }

                        timeString += (numSeconds.ToString("D" + secondLength)) + "s";
                        timeIntervals++;
                    }
                    // If only displaying a subsecond value, and we're within that, then display it too
                    else if ((subsecondOnly == true) && (showSubSecondInterval == true)) {
                        // The fraction is shown in tenths of a second and replaces the string,
                        // which is still empty here since every larger unit was zero: 0.4 seconds
                        // with subSecondLength 1 gives ".4s", and exactly 0 stays empty.
                        if (timeInSeconds > float.Epsilon) {
                            int numMillis = FMath.FloorToInt(timeInSeconds * 10.0f);
                            timeString = "." + (numMillis.ToString("D" + subSecondLength)) + "s";
                        }
                    }
                }
            }
        }

        timeString = timeString.TrimEnd(' ');
        return timeString;
    }

    public static void Execute(string command, string arguments, bool waitForExit = true) {
        try {
            // UseShellExecute true hands the command to the shell, which also rules out
            // redirecting its output, so both redirect flags stay off. No exit code is returned,
            // and with waitForExit false the call returns as soon as the process has started.
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = command;
            myProcess.StartInfo.Arguments = arguments;
            myProcess.StartInfo.RedirectStandardError = false;
            myProcess.StartInfo.RedirectStandardOutput = false;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.UseShellExecute = true;
            myProcess.Start();
            if (waitForExit) {
                myProcess.WaitForExit();
            }
        } catch (Exception e) {
            // Launch failures such as a missing executable are logged rather than thrown; the
            // caller gets no other signal.
            FCoreUtil.Error("Failed to execute '" + command + " " + arguments + "':" + e.ToString());
        }
    }

    public static int ExecuteWithOutput(string command, string arguments, out string output, out string errorOutput) {
        try {
            // Both streams are captured in full and handed back only after the process exits.
            // Returns the exit code, or -1 with both outputs null if starting or reading fails; a
            // process that itself exits with -1 looks the same to the caller.
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = command;
            myProcess.StartInfo.Arguments = arguments;
            myProcess.StartInfo.RedirectStandardError = true;
            myProcess.StartInfo.RedirectStandardOutput = true;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.Start();
            // Standard error is drained on a task while standard output is read on this thread;
            // reading them one after the other could stall if the child filled the error pipe
            // while this thread was still waiting on standard output.
            Task<string> errorTask = myProcess.StandardError.ReadToEndAsync();
            output = myProcess.StandardOutput.ReadToEnd();
            myProcess.WaitForExit();
            // Result blocks until the error reader reaches the end of its stream, which follows
            // the process closing it.
            errorOutput = errorTask.Result;
            return myProcess.ExitCode;
        } catch (Exception e) {
            FCoreUtil.Error("Failed to execute '" + command + " " + arguments + "':" + e.ToString());
            output = null;
            errorOutput = null;
            return -1;
        }
    }

    public static int ExecuteWithWindow(string command, string arguments) {
        try {
            // Runs with a visible console window and without redirection, so output goes to that
            // window and only the exit code comes back; the call blocks until the process ends.
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = command;
            myProcess.StartInfo.Arguments = arguments;
            myProcess.StartInfo.RedirectStandardError = false;
            myProcess.StartInfo.RedirectStandardOutput = false;
            myProcess.StartInfo.CreateNoWindow = false;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.Start();
            myProcess.WaitForExit();
            return myProcess.ExitCode;
        } catch (Exception e) {
            FCoreUtil.Error("Failed to execute '" + command + " " + arguments + "':" + e.ToString());
            return -1;
        }
    }

    public static int ExecuteWithCapture(string command, string arguments, Action<string> outputFunc, Action<string> errorFunc) {
        try {
            // Lines go to the callbacks as they arrive instead of being collected, and the
            // callbacks run on background threads, possibly at the same time as each other.
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = command;
            myProcess.StartInfo.Arguments = arguments;
            myProcess.StartInfo.RedirectStandardError = true;
            myProcess.StartInfo.RedirectStandardOutput = true;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.Start();

            // Setup async event handlers so we don't block
            myProcess.OutputDataReceived += (sender, data) => { if (data != null && data.Data != null) { outputFunc(data.Data.ToString()); } };
            // A null Data marks the end of that stream and is skipped; each callback receives one
            // line without its line terminator.
            myProcess.ErrorDataReceived += (sender, data) => { if (data != null && data.Data != null) { errorFunc(data.Data.ToString()); } };
            // Event delivery begins only with these calls, so attaching the handlers after Start
            // loses no output.
            myProcess.BeginOutputReadLine();
            myProcess.BeginErrorReadLine();

            // The parameterless WaitForExit also waits for the asynchronous readers to reach end
            // of stream, so every callback has fired before the exit code is returned.
            myProcess.WaitForExit();
            return myProcess.ExitCode;
        } catch (Exception e) {
            FCoreUtil.Error("Failed to execute '" + command + " " + arguments + "':" + e.ToString());
            return -1;
        }
    }

    /// <summary>
    /// Runs the command like the overload above and also tails a log file the process writes,
    /// passing its text to outputFunc alongside standard output. The file is deleted first so the
    /// wait below finds the newly written file rather than one left from an earlier run; errors
    /// from that deletion occur outside the try and reach the caller.
    /// </summary>
    public static int ExecuteWithCapture(string command, string arguments, string extraLogToCapture, Action<string> outputFunc, Action<string> errorFunc) {

        // Delete extraLogToCapture if it already exists
        if (File.Exists(extraLogToCapture)) {
            File.Delete(extraLogToCapture);
        }

        try {
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = command;
            myProcess.StartInfo.Arguments = arguments;
            myProcess.StartInfo.RedirectStandardError = true;
            myProcess.StartInfo.RedirectStandardOutput = true;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.Start();

            // Setup async event handlers so we don't block
            myProcess.OutputDataReceived += (sender, data) => { if (data != null && data.Data != null) { outputFunc(data.Data.ToString()); } };
            myProcess.ErrorDataReceived += (sender, data) => { if (data != null && data.Data != null) { errorFunc(data.Data.ToString()); } };
            myProcess.BeginOutputReadLine();
            myProcess.BeginErrorReadLine();

            // Make sure extraLogToCapture is created before reading it
            while (!System.IO.File.Exists(extraLogToCapture) && !myProcess.HasExited) { }

            // The loop above spins until the log file appears or the process exits; if the process
            // exits without creating it, opening the file below throws and the method logs and
            // returns -1.
            StringBuilder sb = new StringBuilder();

            // Counts consecutive line-break characters, CR or LF, seen since the last text
            // character; it decides when buffered text is emitted.
            int emptyLineCount = 0;
            // FileShare.ReadWrite lets the running process keep writing to the file while it is
            // open here.
            using (FileStream fs = new FileStream(extraLogToCapture, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fs)) {

                // Reading continues only while the process runs; when the reader reaches the
                // current end of the file the inner loop ends and the outer loop polls again until
                // more text arrives or the process exits.
                while (!myProcess.HasExited) {
                    while (!reader.EndOfStream && !myProcess.HasExited) {
                        int charCode = reader.Read();
                        if(charCode == -1) {
                            break;
                        }

                        char next = (char)charCode;
                        
                        // A second consecutive break character emits the buffer, and so does a
                        // text character after a single break. So "ab\r\ncd" emits "ab" at the LF
                        // and "cd" at the final flush, "ab\ncd" emits "ab" when 'c' arrives, and
                        // "ab\r\n\r\ncd" emits "ab" and then an empty string for the blank line.
                        if (next == '\n' || next == '\r') {
                            ++emptyLineCount;
                            if (emptyLineCount == 2) {
                                outputFunc(sb.ToString());
                                sb.Length = 0;
                                emptyLineCount = 0;
                            }

                        }
                        else {
                            if (emptyLineCount > 0) {
                                outputFunc(sb.ToString());
                                sb.Length = 0;
                                emptyLineCount = 0;
                            }
                            sb.Append(next);
                        }
                    }
                }

                // Last for flush
                if (sb.Length > 0) {
                    // Text still buffered when the process exited is emitted here as a final
                    // chunk.
                    outputFunc(sb.ToString());
                }
            }

            if(!myProcess.HasExited) {
                myProcess.WaitForExit();
            }

            return myProcess.ExitCode;
        }
        catch (Exception e) {
            FCoreUtil.Error("Failed to execute '" + command + " " + arguments + "':" + e.ToString());
            return -1;
        }
    }

    public static T[] Concat<T>(this T[] x, T[] y) {
        // Array.Resize puts a new, larger array into the local copy of x, so the caller's array is
        // left unchanged and the combined array is returned: {1,2}.Concat({3}) gives {1,2,3}.
        int oldLen = x.Length;
        Array.Resize<T>(ref x, x.Length + y.Length);
        Array.Copy(y, 0, x, oldLen, y.Length);
        return x;
    }

    public static string TrimPrefix(string sourceString, string prefix) {
        // Looks for the first occurrence anywhere in the string, not only at the start, and
        // returns what follows it: ("a/b/c", "/") gives "b/c". When the prefix is absent, or its
        // match ends exactly at the end of the string, the result is empty, so ("abc", "abc")
        // gives "".
        int prefixLength = prefix.Length;
        int prefixIndex = sourceString.IndexOf(prefix);
        int prefixEndIndex = prefixIndex + prefixLength;
        if (prefixIndex >= 0 && prefixEndIndex < sourceString.Length) {
            return sourceString.Substring(prefixEndIndex);
        }
        return "";
    }

    public static T First<T>( this IEnumerable<T> e ) {
        // Returns the first element the enumerator yields; an empty sequence throws
        // InvalidOperationException.
        foreach( var v in e ) {
            return v;
        }
        throw new InvalidOperationException();
    }

    public static string SafeToString( this object obj ) {
        // Null gives an empty string instead of throwing.
        if( obj == null ) {
            return string.Empty;
        }
        return obj.ToString();
    }

    // ---------------------------------------------------------------------------
    // Check for null entries

    public static bool AnyNull( params object[] objects ) {
        // Stops at the first null. An empty argument list returns false here and true from
        // AllNull, while passing a single null array as the params argument makes objects itself
        // null and throws.
        for( int i = 0; i < objects.Length; ++i ) {
            if( objects[i] == null ) {
                return true;
            }
        }
        return false;
    }
    public static bool AllNull( params object[] objects ) {
        for( int i = 0; i < objects.Length; ++i ) {
            if( objects[i] != null ) {
                return false;
            }
        }
        return true;
    }

    public static bool AllNonNull( params object[] objects ) {
        // These are plain negations of the pair above, so with no arguments AllNonNull is true and
        // AnyNonNull is false.
        return !AnyNull( objects );
    }
    public static bool AnyNonNull( params object[] objects ) {
        return !AllNull( objects );
    }

    public static bool LengthsMatch( params Array[] arrays ) {
        // The first array sets the expected length; with no arguments arrays[0] throws, and a
        // single array always matches.
        int expected = arrays[0].Length;
        for( int i = 1; i < arrays.Length; ++i ) {
            if( arrays[i].Length != expected ) {
                return false;
            }
        }
        return true;
    }

    public static bool AllEqual( params float[] values ) {
        // Uses exact float equality, so NaN anywhere among two or more values makes the result
        // false since NaN equals nothing; with no arguments values[0] throws.
        float expected = values[0];
        for( int i = 1; i < values.Length; ++i ) {
            if( values[i] != expected ) {
                return false;
            }
        }
        return true;
    }

    public static string EnsureWindowsLineEndings( this string str ) {
        // Collapsing CRLF to LF first keeps existing pairs from turning into CR CR LF in the next
        // step: "a\r\nb\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc". A lone CR is left as it is.
        str = str.Replace( "\r\n", "\n" ); // Ensure  properly paired cr/lf become lf only
        str = str.Replace( "\n", "\r\n" ); // Replace all lfs with cr/lf
        return str;
    }

    public static string GetRandomAlphanumericString( int count ) {
        StringBuilder sb = new StringBuilder();
        for( int i = 0; i < count; ++i ) {
            // Values below 10 map to the digits and values from 10 up to uppercase letters, so 12
            // becomes 'C'. A count of 0 or less yields an empty string.
            int nextVal = FRandom.Generic.RangeInt( 0, 35 );
            char c;
            if( nextVal < 10 ) // 10 digits
            {
                c = (char)( '0' + nextVal );
            } else // 26 letters
            {
                c = (char)( 'A' + ( nextVal - 10 ) );
            }
            sb.Append( c );
        }
        return sb.ToString();
    }

    public static LinkedListNode<T> GetNodeAtIndex<T>( this LinkedList<T> list, int index ) {
        // Walks from the head, so the cost grows with the index; a negative index or one past the
        // last node returns null.
        int curIndex = 0;
        var node = list.First;
        while( node != null ) {
            if( curIndex == index ) {
                return node;
            }
            node = node.Next;
            ++curIndex;
        }
        return null;
    }

    // ---------------------------------------------------------------------------

    // ---------------------------------------------------------------------------
    // Simple builder for JSON (doesn't require full xml parser and handles nesting)

    public abstract class SimpleJsonBuilderNode {
        /// <summary>
        /// Common base for the JSON nodes; each subclass renders itself through ToString, and an
        /// object node calls ToString on its children, so rendering the root node produces the
        /// whole nested text.
        /// </summary>
        protected SimpleJsonBuilderNode() { }
    }

    public class SimpleJsonBuilderObjectNode : SimpleJsonBuilderNode {
        /// <summary>
        /// Maps each key to its child node; Dictionary.Add throws ArgumentException when the same
        /// key is added twice to one object.
        /// </summary>
        public Dictionary<string, object> Obj = new Dictionary<string, object>();

        public override string ToString() {
            // Writes the pairs in the dictionary's enumeration order, comma-separated, with each
            // key placed between quotes as given; an object holding int a = 1 and string b = "x"
            // renders as {"a":1,"b":"x"}.
            StringBuilder sb = new StringBuilder();
            sb.Append( "{" );
            int elementIndex = 0;
            foreach( var pair in Obj ) {
                if( elementIndex > 0 ) {
                    sb.AppendFormat( ",\"{0}\":{1}", pair.Key, pair.Value.ToString() );
                } else {
                    sb.AppendFormat( "\"{0}\":{1}", pair.Key, pair.Value.ToString() );
                }
                ++elementIndex;
            }
            sb.Append( "}" );
            return sb.ToString();
        }

        /// <summary>
        /// Returns the new child rather than this, so calls on the result fill the nested object,
        /// while the scalar Add methods return this for chaining at the same level.
        /// </summary>
        public SimpleJsonBuilderObjectNode AddObj( string name ) {
            var newNode = new SimpleJsonBuilderObjectNode();
            Obj.Add( name, newNode );
            return newNode;
        }

        public SimpleJsonBuilderObjectNode AddBool( string name, bool val ) {
            var newNode = new SimpleJsonBuilderBoolNode( val );
            Obj.Add( name, newNode );
            return this;
        }
        public SimpleJsonBuilderObjectNode AddInt( string name, int val ) {
            var newNode = new SimpleJsonBuilderIntNode( val );
            Obj.Add( name, newNode );
            return this;
        }
        public SimpleJsonBuilderObjectNode AddFloat( string name, float val ) {
            var newNode = new SimpleJsonBuilderFloatNode( val );
            Obj.Add( name, newNode );
            return this;
        }
        public SimpleJsonBuilderObjectNode AddString( string name, string val, bool addOuterQuotes = true ) {
            // A null value is stored as an empty string and renders as "". With addOuterQuotes
            // false the text is written raw, so it has to be valid JSON on its own, such as a
            // number or a prebuilt fragment.
            if( val == null ) {
                val = "";
            }
            var newNode = new SimpleJsonBuilderStringNode( val, addOuterQuotes );
            Obj.Add( name, newNode );
            return this;
        }
        public SimpleJsonBuilderObjectNode AddStringArray( string name, string[] values ) {
            // A null array is stored as is and renders as [].
            var newNode = new SimpleJsonBuilderStringArrayNode( values );
            Obj.Add( name, newNode );
            return this;
        }
    }

    public class SimpleJsonBuilderBoolNode : SimpleJsonBuilderNode {
        public bool Val;
        public SimpleJsonBuilderBoolNode( bool v ) {
            Val = v;
        }
        public override string ToString() {
            if( !Val ) {
                return "false";
            }
            return "true";
        }
    }

    public class SimpleJsonBuilderIntNode : SimpleJsonBuilderNode {
        public int Val;
        public SimpleJsonBuilderIntNode( int v ) {
            Val = v;
        }
        public override string ToString() {
            return Val.ToString();
        }
    }

    public class SimpleJsonBuilderFloatNode : SimpleJsonBuilderNode {
        public float Val;
        public SimpleJsonBuilderFloatNode( float v ) {
            Val = v;
        }
        public override string ToString() {
            return Val.ToString();
        }
    }

    public class SimpleJsonBuilderStringNode : SimpleJsonBuilderNode {
        public string Val;
        public bool AddOuterQuotes;

        public SimpleJsonBuilderStringNode( string v, bool addOuterQuotes = true ) {
            Val = v;
            AddOuterQuotes = addOuterQuotes;
        }
        public override string ToString() {
            if( AddOuterQuotes ) {
                // Val goes between the quotes unchanged.
                return string.Format( "\"{0}\"", Val );
            }
            return string.Format( "{0}", Val );
        }
    }

    public class SimpleJsonBuilderStringArrayNode : SimpleJsonBuilderNode {
        public string[] Values;

        public SimpleJsonBuilderStringArrayNode( string[] v ) {
            Values = v;
        }
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append( "[" );
            int elementIndex = 0;
            // Each element is written between quotes as given; a null element renders as ""
            // because AppendFormat formats a null argument as empty text.
            if( Values != null ) {
                foreach( var val in Values ) {
                    if( elementIndex > 0 ) {
                        sb.AppendFormat( ",\"{0}\"", val );
                    }
                    else {
                        sb.AppendFormat( "\"{0}\"", val );
                    }
                    ++elementIndex;
                }
            }
            sb.Append( "]" );
            return sb.ToString();
        }
    }

    public static XmlElement CreateXmlDoc( string rootName, params object[] rootAttributePairs ) {
        XmlDocument doc = new XmlDocument();

        // The root has to be created by the same XmlDocument it is appended to; the caller gets
        // the root and reaches the document through its OwnerDocument.
        XmlElement root = doc.CreateElement( rootName );

        root.AddAttributes( rootAttributePairs );

        doc.AppendChild( root );

        return root;
    }

    public static int EndIndexOf( this string s, string val ) {
        // Returns the index just past the first match, so "key=value".EndIndexOf("=") gives 4,
        // where the value starts; a missing val gives -1.
        int index = s.IndexOf( val );
        if( index < 0 ) {
            return -1;
        }

        return index + val.Length;
    }

    public static string Truncate( this string str, int maxLength ) {
        // For normal use, do not truncate
        if( str == null ) {
            return null;
        }

        // Clamp our index into the string and then use a substring call
        if( maxLength < 0 || str.Length <= maxLength ) {
            return str;
        }

        // "hello".Truncate(3) returns "hel"; a negative maxLength was treated above as no limit.
        return str.Substring( 0, maxLength );
    }

    public static object SafeInvoke( this MethodInfo methodInfo, object target, object[] parameters ) {
        try {
            // Only argument-count, argument-type and target mismatches are caught and logged; an
            // exception thrown by the invoked method itself arrives wrapped in
            // TargetInvocationException and propagates. A null result is ambiguous, since a void
            // method or one returning null also yields null.
            return methodInfo.Invoke( target, parameters );
        } catch( TargetParameterCountException ) {
            FCoreUtil.Error( "Wrong number of parameters to: " + methodInfo.Name );
        } catch( ArgumentException ) {
            FCoreUtil.Error( "Wrong type of parameters to: " + methodInfo.Name );
        } catch( TargetException ) {
            FCoreUtil.Error( "Wrong target object to: " + methodInfo.Name );
        }

        return null;
    }

    public static bool MoveFileWithOverwrite( string source, string dest ) {
        try {
            // File.Delete does nothing when dest is missing, so a first move works; if the move
            // then fails, the previous dest is already gone and false is returned. Exceptions from
            // either step become false.
            File.Delete( dest );
            File.Move( source, dest );
            return true;
        } catch( Exception ) {
            return false;
        }
    }

    public static bool GetFieldValue<T>( this Type type,
                                           string name,
                                           ref T result ) {
        // Looks only at static fields, public or not, including inherited ones reached through
        // FlattenHierarchy. The field's declared type must equal T exactly, so a string field read
        // with T as object fails; on any false return result keeps the value it had.
        FieldInfo field = type.GetField( name,
                                         BindingFlags.Static |
                                         BindingFlags.Public |
                                         BindingFlags.NonPublic |
                                         BindingFlags.FlattenHierarchy );
        if( field == null ) {
            return false;
        }
        if( field.FieldType != typeof( T ) ) {
            return false;
        }
        result = (T)field.GetValue( null );
        return true;
    }

    public static T CreateInstance<T>( string typeName ) where T : class, new() {
        // Without an assembly-qualified name Type.GetType searches only the calling assembly and
        // mscorlib; an unresolved name gives null, and so does a resolved type that is not a T,
        // through the as cast.
        Type type = Type.GetType( typeName );
        if( type == null ) {
            return default( T );
        }
        return Activator.CreateInstance( type ) as T;
    }
    public static T CreateInstance<T>( string typeName, params object[] constructorParams ) where T : class {
        // Passing true makes Type.GetType throw when the name cannot be resolved, so this overload
        // reports a bad name by exception. constructorParams select the matching constructor; if
        // none matches, Activator throws MissingMethodException.
        Type type = Type.GetType( typeName, true );
        if( type == null ) {
            return default( T );
        }
        return Activator.CreateInstance( type, constructorParams ) as T;
    }
    public static T CreateInstance<T>( Type type ) where T : class, new() { // Abstract types are not new()
        // The new() constraint applies to T, not to type; type may name any subclass of T, which
        // needs a public parameterless constructor of its own or Activator throws.
        if( type == null ) {
            return default( T );
        }
        return Activator.CreateInstance( type ) as T;
    }
    public static T CreateInstanceUnchecked<T>( Type type ) where T : class {
        // Without the new() constraint T may be abstract or an interface, so a base type can be
        // requested while type names a concrete class; an abstract type passed in still throws
        // from Activator.
        if( type == null ) {
            return default( T );
        }
        return Activator.CreateInstance( type ) as T;
    }

    #region File System Helpers
    public static void CopyTo(this Stream input, Stream output) {
        // Copies in 16 KB chunks from input's current position until Read returns 0; neither
        // stream is rewound, flushed or closed.
        byte[] buffer = new byte[16 * 1024];
        int bytesRead;
        while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
            output.Write(buffer, 0, bytesRead);
        }
    }

    public static bool IsFileLockedForWrite(string name) {
        try {
            // Opening for write fails with an IOException while another handle denies writing,
            // which is reported as locked. A missing file also throws an IOException subtype and
            // so also reports true; other exceptions, such as denied access, propagate.
            using (File.Open(name, FileMode.Open, FileAccess.Write)) {
                return false;
            }
        } catch (System.IO.IOException) {
            return true;
        }
    }
    #endregion File System Helpers

    #region Little Endian BitConverted Helpers
    // Assumes host is little endian if BitConverter says so, converts to big-endian if it is
    public static int ToInt32(byte[] bytes, int startIndex) {
        // Both branches read the four bytes least significant first: on a big-endian host the
        // bytes are reversed before BitConverter reads them, so {1, 0, 0, 0} gives 1 on any host.
        if (System.BitConverter.IsLittleEndian) {
            return System.BitConverter.ToInt32(bytes, startIndex);
        } else {
            return System.BitConverter.ToInt32(new byte[] { bytes[startIndex+3], bytes[startIndex+2], bytes[startIndex+1], bytes[startIndex+0] }, 0);
        }
    }
    #endregion Little Endian BitConverted Helpers

    public static System.Guid GenerateRandomGuid() {
        // All 16 bytes come from the cryptographic generator and are used unchanged as the Guid's
        // bytes.
        byte[] randomBytes = new byte[FCoreUtil.cBlockSizeBytes];
        FCoreUtil.CryptoRNG.GetBytes(randomBytes);
        System.Guid guid = new System.Guid(randomBytes);
        return guid;
    }

    // Useful for checking if something is the last element of the collection of some higher order collection of these
    public static void ForEach<T>(this IEnumerable<T> collection, Action<T, int, bool> action) {
        // Advances one step ahead so the action learns whether the current element is the last:
        // for {a, b, c} the calls are (a, 0, false), (b, 1, false), (c, 2, true). An empty
        // sequence makes no calls.
        IEnumerator<T> iterator = collection.GetEnumerator();
        int index = 0;
        bool next = iterator.MoveNext();
        while (next) {
            T element = iterator.Current;
            next = iterator.MoveNext();

            action(element, index, !next);
            ++index;
        }
    }

    public static T GetStaticDelegate<T>(Type type, string name, bool silentIfMissing = false) where T : class {
        // Builds the parameter type list from T's Invoke method and looks for a static method on
        // type, public or not, with exactly those parameters. Returns null for a null name, a
        // non-delegate T, no matching method, or a method whose return type CreateDelegate
        // rejects.
        if (name == null) {
            return default(T);
        }

        Type Ttype = typeof(T);
        if (!typeof(MulticastDelegate).IsAssignableFrom(Ttype)) {
            return default(T); // Require T to be a delegate type
        }

        // Every delegate type declares Invoke with its signature, so its parameters give the exact
        // types to match; for Func<int, string> that is {int}.
        MethodInfo sig = Ttype.GetMethod("Invoke");
        ParameterInfo[] parameters = sig.GetParameters();
        int numParams = parameters.Length;
        Type[] paramTypes = new Type[numParams];
        for (int i = 0; i < numParams; ++i) {
            paramTypes[i] = parameters[i].ParameterType;
        }

        MethodInfo method = type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, paramTypes, null);
        if (method == null) {
            return default(T);
        }

        try {
            // The double cast through object is needed because C# allows no direct conversion from
            // Delegate to a type parameter constrained only to class.
            return (T)(object)Delegate.CreateDelegate(typeof(T), method);
        } catch (Exception) {
            return default(T);
        }
    }

    public static T GetDelegate<T>(object obj, string name, bool silentIfMissing = false) where T : class {
        // Same lookup as GetStaticDelegate but over instance methods of obj's runtime type, and
        // the delegate is bound to obj, so invoking it calls the method on that instance. A null
        // obj throws from GetType.
        if (name == null) {
            return default(T);
        }

        Type Ttype = typeof(T);
        if (!typeof(MulticastDelegate).IsAssignableFrom(Ttype)) {
            return default(T); // Require T to be a delegate type
        }

        MethodInfo sig = Ttype.GetMethod("Invoke");
        ParameterInfo[] parameters = sig.GetParameters();
        int numParams = parameters.Length;
        Type[] paramTypes = new Type[numParams];
        for (int i = 0; i < numParams; ++i) {
            paramTypes[i] = parameters[i].ParameterType;
        }

        MethodInfo method = obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, paramTypes, null);
        if (method == null) {
            return default(T);
        }

        try {
            return (T)(object)Delegate.CreateDelegate(typeof(T), obj, method);
        } catch (Exception) {
            return default(T);
        }
    }

    public static FileInfo[] GetFilesSortedByDate(string path, string pattern, bool recursive) {
        try {
            // Sorts oldest first by local creation time; any failure, including GetFiles returning
            // null for a missing directory, gives null.
            FileInfo[] infos = GetFiles(path, pattern, recursive);
            if (infos == null) {
                return null;
            }
            
            var sortedInfos = infos.OrderBy((FileInfo f) => { return f.CreationTime; });
            return sortedInfos.ToArray();
        }
        catch (Exception) {
            return null;
        }
    }

    public static FileInfo[] GetFilesSortedByDateDescending(string path, string pattern, bool recursive) {
        try {
            FileInfo[] infos = GetFiles(path, pattern, recursive);
            if (infos == null) {
                return null;
            }
            
            // Same as above but newest first.
            var sortedInfos = infos.OrderByDescending((FileInfo f) => { return f.CreationTime; });
            return sortedInfos.ToArray();
        }
        catch (Exception) {
            return null;
        }
    }

    public static FileInfo[] GetFiles(string path, string pattern, bool recursive) {
        
        try {
            // Any exception, such as a missing directory or an invalid pattern, becomes null
            // rather than an empty array, so callers check for null.
            DirectoryInfo di = new DirectoryInfo(path);
            
            SearchOption searchOption = SearchOption.AllDirectories;
            if (recursive) {
                searchOption = SearchOption.AllDirectories;
            }
            else {
                searchOption = SearchOption.TopDirectoryOnly;
            }

            FileInfo[] infos = di.GetFiles(pattern, searchOption);
            return infos;
        }
        catch (Exception) {
            return null;
        }
    }

    public static void PurgeFilesOlderThanDays(string path, string pattern, int days) {
        // A negative days value purges nothing; zero deletes every matching file, since every age
        // has at least 0 whole days.
        if (days < 0) {
            return;
        }

        // Only the top directory is scanned, not subdirectories.
        FileInfo[] infos = GetFiles(path, pattern, false);
        if(infos == null) {
            return;
        }
        
        foreach(FileInfo info in infos) {
            var timeSince = (DateTime.UtcNow - info.CreationTimeUtc);
            // TimeSpan.Days counts whole days only, so with days 3 a file created 2.9 days ago is
            // kept and one created 3.0 days ago is deleted. Age is measured from creation time,
            // not last write time, both in UTC.
            if(timeSince.Days >= days) {
                Log("Purging " + info.FullName + " which is more than " + days + " days old.");
                try {
                    File.Delete(info.FullName);
                }
                catch (Exception e) {
                    // A file that cannot be deleted is logged and skipped, and the loop moves on
                    // to the rest.
                    FCoreUtil.Error("Could not delete: " + info.FullName + " -- " + e.ToString());
                }
            }
        }
    }

    public static bool SetFieldValue<T>(System.Object obj, string name, T newValue) {
        // Looks up an instance field on obj's runtime type, public or not, and requires its
        // declared type to equal T exactly; otherwise false is returned and nothing is written. A
        // null obj throws.
        Type type = obj.GetType();
        FieldInfo field = type.GetField(name,
                                         BindingFlags.Instance |
                                         BindingFlags.Public |
                                         BindingFlags.NonPublic |
                                         BindingFlags.FlattenHierarchy);
        if (field == null) {
            return false;
        }
        if (field.FieldType != typeof(T)) {
            return false;
        }
        field.SetValue(obj, newValue);
        return true;
    }

    public static string RemovePrefix(this string s, string prefix) {
        // Removes the prefix only when the string starts with it, and only once:
        // "aab".RemovePrefix("a") gives "ab".
        if (!s.StartsWith(prefix)) {
            return s;
        }
        return s.Substring(prefix.Length);
    }

    public static string RemoveSuffix(this string s, string suffix) {
        // "file.txt".RemoveSuffix(".txt") gives "file"; a string without the suffix comes back
        // unchanged.
        if (!s.EndsWith(suffix)) {
            return s;
        }
        return s.Substring(0, s.Length - suffix.Length);
    }

    public static long GetFileSize(string filePath) {
        // -1 marks any failure, such as a missing file or a bad path, and cannot be mistaken for a
        // real length.
        try {
            FileInfo info = new FileInfo(filePath);
            return info.Length;
        } catch (Exception) {
            return -1;
        }
    }

	public static string GetLocalIPAddress() {
		try {
			IPHostEntry host;
			// Returns the first IPv4 address the host name resolves to, in the order the lookup
			// lists them, skipping IPv6 entries. Lookup errors go through Log, not Error, and the
			// result is an empty string then or when no IPv4 address exists.
			host = Dns.GetHostEntry(Dns.GetHostName());
			foreach (var ip in host.AddressList) {
				if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
					return ip.ToString();
				}
			}
		} catch (Exception e) {
			Log("could not get local IP address.  Exception: " + e);
		}
		return "";
	}

    public static string EscapeXML(string input) {
        // SecurityElement.Escape replaces <, >, &, " and ' with their entities; null and empty
        // strings are returned unchanged.
        if (string.IsNullOrEmpty(input)) return input;
        return SecurityElement.Escape(input);
    }

    public static string UnEscapeXML(string input) {
        if (string.IsNullOrEmpty(input)) {
            return input;
        }

        string output = input;
        output = output.Replace("&apos;", "'");
        output = output.Replace("&quot;", "\"");
        output = output.Replace("&gt;",   ">");
        output = output.Replace("&lt;",   "<");
        // &amp; is replaced last so escaped entity text stays one level escaped: "&amp;lt;"
        // becomes "&lt;", not "<". Numeric character references are left as they are.
        output = output.Replace("&amp;",  "&");
        return output;
    }

    public static string ReplaceSmartQuotes(string input, bool escape) {
        // With escape true the curly quotes become &apos; or &quot; entities; otherwise they
        // become plain ASCII ' and ". Null input throws.
        if(escape) {
            return input.Replace("‘", "&apos;").Replace("’", "&apos;").Replace("“", "&quot;").Replace("”", "&quot;");
        }
        return input.Replace('‘', '\'').Replace('’', '\'').Replace('“', '"').Replace('”', '"');
    }

    public static bool ContainsSmartQuotes(string input) {
        return sContainsSmartQuoteCharacters.IsMatch(input);
    }

    public static bool IsAlphanumericOrWhitespace(this string text) {
        // An empty string returns true because All holds for no characters; letters and digits
        // from any script count.
        return text.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c));
    }

    public static byte[] SHA256Hash( string str ) {
        // Same UTF-8 convention as SHA1Hash, giving a 32-byte digest; the stream overload below
        // hashes from the stream's current position to its end.
        byte[] bytes = StringEncodingUTF8.GetBytes( str );
        return SHA256Provider.ComputeHash( bytes );
    }
    public static byte[] SHA256Hash( byte[] bytes ) {
        return SHA256Provider.ComputeHash( bytes );
    }
    public static byte[] SHA256Hash( Stream stream ) {
        return SHA256Provider.ComputeHash( stream );
    }
    public static byte[] SHA256HashFile( string filename ) {
        using( FileStream fs = File.OpenRead( filename ) ) {
            return FCoreUtil.SHA256Hash( fs );
        }
    }

    public static byte[] HMAC256(byte[] key, byte[] dataToSign) {
        // Keys of any length are accepted, since HMAC itself hashes keys longer than its 64-byte
        // block; the result is always 32 bytes.
        HMACSHA256 hmac = new HMACSHA256(key);
        return hmac.ComputeHash(dataToSign);
    }

    public static byte[] HMAC256(string keyString, string stringToSign) {
        // Both strings are taken as UTF-8 bytes, so this matches the byte overload applied to
        // their encoded forms.
        return HMAC256(System.Text.Encoding.UTF8.GetBytes(keyString), System.Text.Encoding.UTF8.GetBytes(stringToSign));
    }

    public static byte[] HMAC256(byte[] key, string stringToSign) {
        return HMAC256(key, System.Text.Encoding.UTF8.GetBytes(stringToSign));
    }

    /// <summary>
    /// \p{Cs} matches surrogate code units, so StripEmoji removes both halves of every character
    /// outside the Basic Multilingual Plane, emoji or not, while emoji that lie inside that plane
    /// remain.
    /// </summary>
    public static Regex Emoji = new Regex(@"\p{Cs}");
    public static string StripEmoji( this string text ) {
        if (text == null) {
            return null;
        }
        return Emoji.Replace(text, "");
    }

    public static Nullable<T> ConvertToNullable<T>(this string s, Nullable<T> defaultValue = null) where T : struct {
        // Null, empty or whitespace-only text, and any text the type's TypeDescriptor converter
        // rejects, all give defaultValue: "42" as int gives 42, while "abc" gives defaultValue,
        // which is null unless supplied.
        Nullable<T> result = null;
        try {
            if (!string.IsNullOrEmpty(s) && s.Trim().Length > 0) {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                result = (T)converter.ConvertFrom(s);
            } else {
                result = defaultValue;
            }
        } catch {
            result = defaultValue;
        }
        return result;
    }

    // Converts a string to a boxed instance of the type named by "typeString".  Only works with native JSON-supported types.
    public static bool TryParseValue( string typeString, string valueString, out object parsedValue ) {
        // typeString must be a full type name such as "System.Int32", as Type.FullName gives; a
        // short name like "int" falls to the default and fails. A failed parse leaves parsedValue
        // null and returns false, while "System.String" always succeeds, even for a null value.
        parsedValue = null;
        switch( typeString ) {
            case "System.Single":
                float resFloat;
                if( float.TryParse( valueString, out resFloat ) ) {
                    parsedValue = resFloat;
                    return true;
                }
                break;

            case "System.Double":
                double resDouble;
                if( double.TryParse( valueString, out resDouble ) ) {
                    parsedValue = resDouble;
                    return true;
                }
                break;

            case "System.Boolean":
                bool resBool;
                if( bool.TryParse( valueString, out resBool ) ) {
                    parsedValue = resBool;
                    return true;
                }
                break;

            case "System.Int16":
                short resShort;
                if( short.TryParse( valueString, out resShort ) ) {
                    parsedValue = resShort;
                    return true;
                }
                break;

            case "System.Int32":
                int resInt;
                if( int.TryParse( valueString, out resInt ) ) {
                    parsedValue = resInt;
                    return true;
                }
                break;

            case "System.Int64":
                long resLong;
                if( long.TryParse( valueString, out resLong ) ) {
                    parsedValue = resLong;
                    return true;
                }
                break;

            case "System.String":
                parsedValue = valueString;
                return true;

            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Encrypts with AES-256 in CBC mode under a fresh random IV, then appends an HMAC-SHA256 tag
    /// over the IV and ciphertext. The output is IV (16 bytes), then ciphertext, then tag (32
    /// bytes): a 20-byte message pads to 32 bytes of ciphertext, giving 80 bytes in all. An empty
    /// message, a null cryptKey or a key that is not exactly 32 bytes returns null.
    /// </summary>
    public static byte[] SimpleEncrypt(byte[] secretMessage, byte[] cryptKey, byte[] authKey) {
        //user error checks
        if (secretMessage == null || secretMessage.Length < 1) {
            return null;
        }
        if (cryptKey == null) {
            return null;
        }
        if (cryptKey.Length != cKeySizeBytes) {
            return null;
        }
        if (authKey.Length != cKeySizeBytes) {
            return null;
        }

        byte[] cipherText, iv;

        using (AesManaged aes = new AesManaged()) {
            //For the encryption
            aes.KeySize = 256;//Size of the key bit = 256, 192, 128
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // A new IV on each call makes equal messages encrypt differently; it is stored at the
            // front of the output because SimpleDecrypt reads the first 16 bytes back as the IV.
            aes.GenerateIV();
            iv = aes.IV;
            using (ICryptoTransform encrypt = aes.CreateEncryptor(cryptKey, iv)) {
                using (MemoryStream encryptStream = new MemoryStream()) {
                    using (CryptoStream cryptoStream = new CryptoStream(encryptStream, encrypt, CryptoStreamMode.Write)) {
                        using (BinaryWriter cyptoStreamWriter = new BinaryWriter(cryptoStream)) {
                            cyptoStreamWriter.Write(secretMessage);
                        }
                    }
                    // The crypto stream has been disposed by this point, which writes the final
                    // padded block; MemoryStream.ToArray still works after the stream is closed.
                    cipherText = encryptStream.ToArray();
                }
            }
        }

        //Message Authentication
        using (var hmacsha256 = new HMACSHA256(authKey)) {
            using (MemoryStream stream = new MemoryStream()) {
                using (BinaryWriter message = new BinaryWriter(stream)) {
                    // BinaryWriter.Write(byte[]) writes raw bytes without a length prefix, so the
                    // buffer holds exactly the IV followed by the ciphertext.
                    message.Write(iv);
                    message.Write(cipherText);
                    message.Flush();

                    // The Flush above pushes the writer's bytes into the stream before ToArray, so
                    // the tag covers IV and ciphertext; the tag is then written after them and the
                    // whole buffer returned.
                    byte[] tag = hmacsha256.ComputeHash(stream.ToArray());
                    message.Write(tag);
                }
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// Reverses SimpleEncrypt with the same two keys: it checks the tag first and decrypts only
    /// when it matches, returning null for bad arguments, a message too short to hold an IV and
    /// tag, or a tag mismatch.
    /// </summary>
    public static byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] authKey) {
        //user error checks
        if (encryptedMessage == null || encryptedMessage.Length < 1) {
            return null;
        }
        if (cryptKey == null) {
            return null;
        }
        if (cryptKey.Length != cKeySizeBytes) {
            return null;
        }
        if (authKey.Length != cKeySizeBytes) {
            return null;
        }

        //Message Authentication
        using (var hmacsha256 = new HMACSHA256(authKey)) {
            // HashSize is in bits, so the tag is 256 / 8 = 32 bytes.
            byte[] tag = new byte[hmacsha256.HashSize / 8];

            int ivLength = cBlockSizeBytes; //For 128 bit blog size IV = 16, for 256 bit block size IV = 32

            // The smallest accepted message is 16 + 32 = 48 bytes; anything shorter cannot hold an
            // IV and a tag.
            if (encryptedMessage.Length < tag.Length + ivLength) {
                return null;
            }

            // The tag is recomputed over everything except the trailing 32 bytes, that is the IV
            // plus ciphertext, which is exactly what SimpleEncrypt signed.
            byte[] computeTag = hmacsha256.ComputeHash(encryptedMessage, 0, encryptedMessage.Length - tag.Length);

            Array.Copy(encryptedMessage, encryptedMessage.Length - tag.Length, tag, 0, tag.Length);

            // XOR is zero only for equal bytes and OR keeps any non-zero bit, so result stays 0
            // only when all 32 bytes match; every byte is compared whatever the position of a
            // mismatch, so the loop's running time does not show where the tags differ.
            int result = 0;
            for (int i = 0; i < tag.Length; i++) {
                result |= tag[i] ^ computeTag[i];
            }

            if (result != 0) {
                return null;
            }
    
            //Decryption
            using (AesManaged aes = new AesManaged()) {
                aes.KeySize = 256; //Size of the key bit = 256, 192, 128
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                byte[] iv;

                iv = new byte[ivLength];
                // The IV is the first 16 bytes and the ciphertext lies between it and the tag, so
                // for an 80-byte message bytes 16 to 47 are decrypted.
                Array.Copy(encryptedMessage, 0, iv, 0, iv.Length);

                using (ICryptoTransform decrypt = aes.CreateDecryptor(cryptKey, iv)) {
                    using (MemoryStream decryptStream = new MemoryStream()) {
                        using (CryptoStream cryptoStream = new CryptoStream(decryptStream, decrypt, CryptoStreamMode.Write)) {
                            using (BinaryWriter decryptWriter = new BinaryWriter(cryptoStream)) {
                                decryptWriter.Write(encryptedMessage, iv.Length, encryptedMessage.Length - iv.Length - tag.Length);
                            }
                        }
                        // Disposing the crypto stream in the using blocks above writes the last
                        // block and strips the PKCS7 padding before the plaintext is read out.
                        return decryptStream.ToArray();
                    }
                }
            }
        }
    }
}
