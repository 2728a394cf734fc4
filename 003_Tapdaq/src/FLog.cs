/*
 * Log messages go to a file and, optionally, to the Unity console and to subscribed events. Init
 * builds the file name under the persistent data path and starts ThreadWorker, which first rotates
 * old copies and then drains a shared queue. The Final* methods feed that queue through Output,
 * and Shutdown stops and joins the worker. Registered UpdateLog handlers can rewrite each message
 * twice: once for the console copy and once for the file copy. Log, Warning, Error and the Unity*
 * methods are Conditional on the FALSE symbol, so calls to them are compiled out unless that
 * symbol is defined.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Threading;

/// <summary>
/// Writes log output to a file on a background thread, keeping copies of older log files.
/// </summary>
public class FLog
{
        /// <summary>
        /// Full path of the current log file. ThreadWorker may replace it with a lettered variant,
        /// or with an empty string when no file could be opened.
        /// </summary>
        protected static string mFilename;
        protected static string mFilenameWithoutExtension;
        protected static string mExtension;
        /// <summary>
        /// Number of rotated copies kept. At 0, no _old files are written and AddFilenameList lists
        /// only the current file.
        /// </summary>
        protected static int mKeepOldCount;

        /// <summary>
        /// Handlers receive the message by ref so each can rewrite it. forUnityConsole tells
        /// whether the text is headed for the Unity console or for the file.
        /// </summary>
        public delegate void UpdateLog( ref string text, bool forUnityConsole );
        /// <summary>
        /// UpdateLogMessage runs these in list order, so each handler sees the text as the handlers
        /// before it left it.
        /// </summary>
        protected static List<UpdateLog> mUpdateLogHandlers = new List<UpdateLog>();

        /// <summary>
        /// Builds a rotated copy's path from the base and extension that Init split. For example,
        /// base .../game and extension log with revision 2 give .../game_old2.log.
        /// </summary>
        public static string GetOldFilename( int revisionNumber ) {
                return mFilenameWithoutExtension + "_old" + revisionNumber + "." + mExtension;
        }

        /// <summary>
        /// Appends the current log path, then revisions 1 through mKeepOldCount. The old paths are
        /// listed whether or not those files exist.
        /// </summary>
        public static void AddFilenameList( List<string> files ) {
                files.Add( LogFileName );
                for( int i = 1; i <= mKeepOldCount; ++i ) {
                        files.Add( GetOldFilename( i ) );
                }
        }

        /// <summary>
        /// Must run before file output is expected, because it starts the worker that opens the
        /// file and rotates old copies. The name is split at its last dot, so game.log yields base
        /// .../game and extension log.
        /// </summary>
        public static void Init( string name, int keepOldCount = 3 ) {
                mKeepOldCount = keepOldCount;
                mFilename = FUtil.PersistentDataPath + "/" + name;
                int pos = mFilename.LastIndexOf( "." );
                if( pos >= 0 ) {
                        mFilenameWithoutExtension = mFilename.Substring( 0, pos );
                        mExtension = mFilename.Substring( pos + 1 );
                }
                else {
                        mFilenameWithoutExtension = mFilename;
                        mExtension = string.Empty;
                }
                mWorkerThread = new Thread( ThreadWorker );
                mWorkerThread.Start();
        }

        protected static Thread mWorkerThread;

        public static string LogFileName {
                get {
                        return mFilename;
                }
        }

        /// <summary>
        /// With endOfList false the handler goes to index 0 and runs before all others. Nothing
        /// stops the same handler from being added more than once.
        /// </summary>
        public static void AddUpdateLogHandler( UpdateLog handler, bool endOfList ) {
                if( endOfList ) {
                        mUpdateLogHandlers.Add( handler );
                }
                else {
                        mUpdateLogHandlers.Insert( 0, handler );
                }
        }

        /// <summary>
        /// List.Remove drops only the first matching registration.
        /// </summary>
        public static void RemoveUpdateLogHandler( UpdateLog handler ) {
                mUpdateLogHandlers.Remove( handler );
        }

        protected static void UpdateLogMessage( ref string text, bool forUnityConsole ) {
                foreach( UpdateLog handler in mUpdateLogHandlers ) {
                        handler( ref text, forUnityConsole );
                }
        }

        // dispatch our secondary things for Log, Warning, Error, with or without Unity output

        [System.Diagnostics.Conditional( "FALSE" )]
        public static void Log( string text, bool unityLog = false, UnityEngine.Object obj = null ) {
                FinalLog( text, unityLog, obj );
        }

        [System.Diagnostics.Conditional( "FALSE" )]
        public static void Warning( string text, bool unityLog = false, UnityEngine.Object obj = null ) {
                FinalWarning( text, unityLog, obj );
        }

        [System.Diagnostics.Conditional( "FALSE" )]
        public static void Error( string text, bool unityLog = false, UnityEngine.Object obj = null ) {
                FinalError( text, unityLog, obj );
        }

        [System.Diagnostics.Conditional( "FALSE" )]
        public static void UnityLog( string text, UnityEngine.Object obj = null ) {
        }

        [System.Diagnostics.Conditional( "FALSE" )]
        public static void UnityWarning( string text, UnityEngine.Object obj = null ) {
        }

        [System.Diagnostics.Conditional( "FALSE" )]
        public static void UnityError( string text, UnityEngine.Object obj = null ) {
        }

        /// <summary>
        /// Records the key the first time an error with that key is reported.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="key">Key.</param>
        /// <param name="obj">Object.</param>
        [System.Diagnostics.Conditional( "FALSE" )]
        public static void KeyLimitedUnityError( string text, string key, bool alwaysWriteToFile = true, UnityEngine.Object obj = null ) {
                if( sKeyLimitedErrors.ContainsKey( key ) ) {
                        if( alwaysWriteToFile ) {
                        }
                }
                else {
                        // Only whether the key is present is checked, so the stored value stays 1.
                        sKeyLimitedErrors[key] = 1;
                }
        }


        /// <summary>
        /// Keys seen by KeyLimitedUnityError. Nothing in this class removes them, so a key stays
        /// recorded for the life of the process.
        /// </summary>
        private static Dictionary<string, int> sKeyLimitedErrors = new Dictionary<string, int>();

        // ok ok, you caught us, we're here to still output these to the Unity console
        // and write to a file too, because... well, because reasons.

        public static void FinalLog( string text, bool unityLog = false, UnityEngine.Object obj = null ) {
                // This configuration switch overrides the caller and sends every message to the
                // console as well.
                if( FConfigCore.ForceUnityLog ) {
                        unityLog = true;
                }

                if( unityLog ) {
                        // Handlers rewrite a copy, so the original text still reaches OutputEvent
                        // and Output. In Output the handlers run again, with forUnityConsole
                        // false.
                        string outText = text;
                        UpdateLogMessage( ref outText, true );
                        // Set around the Unity call so that a log callback on this same thread can
                        // see, through PerformingUnityOutput, that the message came from here.
                        mPerformingUnityOutput = true;
                        UnityEngine.Debug.Log( outText, obj );
                        mPerformingUnityOutput = false;
                }

                // Subscribers get the unmodified text plus the final unityLog flag, which includes
                // the forced case.
                if( OutputEvent != null ) {
                        OutputEvent( text, unityLog );
                }

                // Every message is queued for the file, whether or not it also went to the
                // console.
                Output( text );
        }


        /// <summary>
        /// Same sequence as FinalLog, but with a console warning and WarningEvent.
        /// </summary>
        public static void FinalWarning( string text, bool unityLog = false, UnityEngine.Object obj = null ) {
                if( FConfigCore.ForceUnityLog ) {
                        unityLog = true;
                }

                if( unityLog ) {
                        string outText = text;
                        UpdateLogMessage( ref outText, true );
                        mPerformingUnityOutput = true;
                        UnityEngine.Debug.LogWarning( outText, obj );
                        mPerformingUnityOutput = false;
                }

                if( WarningEvent != null ) {
                        WarningEvent( text, unityLog );
                }

                Output( text );
        }


        /// <summary>
        /// Same sequence as FinalLog, but with a console error and ErrorEvent.
        /// </summary>
        public static void FinalError( string text, bool unityLog = false, UnityEngine.Object obj = null ) {
                if( FConfigCore.ForceUnityLog ) {
                        unityLog = true;
                }

                if( unityLog ) {
                        string outText = text;
                        UpdateLogMessage( ref outText, true );
                        mPerformingUnityOutput = true;
                        UnityEngine.Debug.LogError( outText, obj );
                        mPerformingUnityOutput = false;
                }

                if( ErrorEvent != null ) {
                        ErrorEvent( text, unityLog );
                }

                Output( text );
        }

        public static void FinalUnityLog( string text, UnityEngine.Object obj = null ) {
                FinalLog( text, true, obj );
        }

        public static void FinalUnityWarning( string text, UnityEngine.Object obj = null ) {
                FinalWarning( text, true, obj );
        }

        public static void FinalUnityError( string text, UnityEngine.Object obj = null ) {
                FinalError( text, true, obj );
        }

        // formatted info and warning lines, and lines tagged with the context they belong to

        public static void Info( string format, params object[] args ) {
                // Formats only when arguments are given. Info("{x}") therefore logs {x} as written
                // instead of throwing from string.Format.
                FinalLog( args.Length > 0 ? string.Format( format, args ) : format );
        }

        public static void Warn( string format, params object[] args ) {
                FinalWarning( args.Length > 0 ? string.Format( format, args ) : format );
        }

        /// <summary>
        /// Puts the context in brackets first. LogContext("net", "up") logs "[net] up".
        /// </summary>
        public static void LogContext( string context, string text ) {
                FinalLog( "[" + context + "] " + text );
        }

        /// <summary>
        /// Flags if we're inside of Unity logging. This allows us to catch incoming log messages from Unity
        /// and verify that it's not being sent out by us.
        /// </summary>
        public static bool PerformingUnityOutput {
                get {
                        return mPerformingUnityOutput;
                }
        }

        public static event Action<string, bool> OutputEvent;
        public static event Action<string, bool> WarningEvent;
        public static event Action<string, bool> ErrorEvent;

        /// <summary>
        /// ThreadStatic gives each thread its own flag, so Unity output on one thread does not mark
        /// another.
        /// </summary>
        [ThreadStatic]
        protected static bool mPerformingUnityOutput;

        /// <summary>
        /// Shutdown clears this. The worker checks it in both its wait loop and its outer loop.
        /// </summary>
        protected static bool mWorkerShouldRun = true;
        /// <summary>
        /// Shared by the logging threads and the worker. Every access holds its monitor, which also
        /// carries the Pulse/Wait signalling.
        /// </summary>
        protected static List<string> mLogQueue = new List<string>();

        /// <summary>
        /// Applies the handlers for the file copy, then appends under the lock and pulses the
        /// worker in case it is waiting.
        /// </summary>
        protected static void Output( string text ) {
                UpdateLogMessage( ref text, false );
                lock( mLogQueue ) {
                        mLogQueue.Add( text );
                        Monitor.Pulse( mLogQueue );
                }
        }

        /// <summary>
        /// The run flag is cleared before the pulse so that the woken worker leaves its wait loop,
        /// writes whatever is still queued and exits. Join then blocks until the file is closed.
        /// </summary>
        public static void Shutdown() {
                mWorkerShouldRun = false;
                lock( mLogQueue ) {
                        Monitor.Pulse( mLogQueue );
                }
                mWorkerThread?.Join(); // no worker unless Init ran (the log file is off by default)
        }

        public static void ThreadWorker() {
                FileStream os = null;
                // Tries up to ten names: the base first, then the base plus B through J. For
                // example: game.log, gameB.log, gameC.log. The first name that opens is kept.
                string baseName = mFilenameWithoutExtension;
                for( int i = 0; i < 10; ++i ) {
                        if( i > 0 ) {
                                char c = ( char )( 'A' + i );
                                mFilenameWithoutExtension = baseName + c.ToString();
                                mFilename = mFilenameWithoutExtension + "." + mExtension;
                        }
                        try {
                                // OpenOrCreate keeps the existing contents so they can be copied
                                // to the first old file below. FileShare.Read lets others read the
                                // log while it is open.
                                os = new FileStream( mFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read );
                                break;
                        }
                        catch( Exception ) {
                                // If all ten attempts fail, both fields stay empty and LogFileName
                                // returns an empty string.
                                mFilename = string.Empty;
                                mFilenameWithoutExtension = string.Empty;
                        }
                }
                StreamWriter sw = null;
                if( os != null ) {
                        try {
                                // Shifts copies starting from the oldest. With three kept, _old2
                                // overwrites _old3, then _old1 overwrites _old2, so nothing is
                                // overwritten before it has been copied.
                                for( int i = mKeepOldCount; i >= 2; --i ) {
                                        string oldSource = GetOldFilename( i - 1 );
                                        if( !File.Exists( oldSource ) ) {
                                                continue;
                                        }
                                        string oldDest = GetOldFilename( i );
                                        File.Copy( oldSource, oldDest, true );
                                }
                                // Reads the previous session's contents from the start of the
                                // just-opened stream in 4096-byte chunks and writes them into
                                // _old1.
                                if( mKeepOldCount > 0 ) {
                                        using( FileStream oldFile = new FileStream( GetOldFilename( 1 ), FileMode.Create, FileAccess.Write ) ) {
                                                byte[] buffer = new byte[4096];
                                                int read;
                                                while( ( read = os.Read( buffer, 0, buffer.Length ) ) > 0 ) {
                                                        oldFile.Write( buffer, 0, read );
                                                }
                                        }
                                }
                        }
                        catch( Exception e ) {
                                // A rotation error is reported but does not stop logging to the
                                // current file.
                                UnityEngine.Debug.LogWarning( "Could not keep old log files: " + e.Message );
                        }

                        sw = new StreamWriter( os );
                        // The previous contents are truncated only after they were copied, so the
                        // new session starts with an empty file.
                        os.SetLength( 0 );
                        os.Flush();
                        UnityEngine.Debug.Log( "Logfile is located at: " + mFilename );
                }
                else {
                }

                // Uses TryEnter and simply loops again when the lock is busy, instead of blocking.
                while( mWorkerShouldRun ) {
                        if( Monitor.TryEnter( mLogQueue ) ) {
                                try {
                                        // Waits for a Pulse from Output or Shutdown. The loop
                                        // condition keeps it waiting if it wakes with nothing
                                        // queued while still running.
                                        while( mLogQueue.Count <= 0 && mWorkerShouldRun ) {
                                                Monitor.Wait( mLogQueue );
                                        }

                                        // Writes the whole batch in one pass and flushes once.
                                        // With no open file, the batch is just discarded by Clear.
                                        if( sw != null ) {
                                                for( int i = 0; i < mLogQueue.Count; ++i ) {
                                                        sw.WriteLine( mLogQueue[i] );
                                                }
                                                sw.Flush();
                                        }
                                        mLogQueue.Clear();
                                }
                                finally {
                                        Monitor.Exit( mLogQueue );
                                }
                        }
                }

                // Reached only after Shutdown has cleared the run flag.
                if( sw != null ) {
                        UnityEngine.Debug.Log( "Closing log file." );
                        sw.Close();
                        sw = null;
                }
                else {
                        UnityEngine.Debug.Log( "Log thread shutting down, but we never opened log file successfully." );
                }
        }

}
