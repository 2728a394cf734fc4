/*
 * Memory and object usage are reported to the log. StartPeriodicLogging runs MemLogWorker on its
 * own thread, which samples usage through a static Java method every five seconds and raises
 * PeriodicLogCallback until StopPeriodicLogging signals it. The latest sample is cached for
 * GetMemUsage and GetMemUsageMB. The dump methods walk every loaded object and log totals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

/// <summary>
/// Utilities to report object and texture usage.
/// </summary>
public class FMemDebug
{
        /// <summary>
        /// Raised on the worker thread, after each sample.
        /// </summary>
        public static event Action PeriodicLogCallback;

        protected static AndroidJavaClass mAppObject = new AndroidJavaClass( "com.dordelin.tools.salsa.IXTENORTools" );

        public static void StartPeriodicLogging() {
                // Only one worker runs at a time; calling this while one is running does nothing.
                if( mThread != null ) {
                        return;
                }
                mThread = new Thread( () => {
                        MemLogWorker();
                } );
                mThread.Start();
        }

        public static void StopPeriodicLogging() {
                if( mThread != null ) {
                        // AutoReset, so the worker's WaitOne consumes the signal and the handle is
                        // ready for the next start.
                        mStopHandle.Set();
                        mThread.Join();
                }
                mThread = null;
        }

        protected static Thread mThread = null;
        protected static EventWaitHandle mStopHandle = new EventWaitHandle( false, EventResetMode.AutoReset );
        /// <summary>
        /// Volatile because the worker writes it while other threads read it through the getters.
        /// It is 0 until the first sample.
        /// </summary>
        private static volatile uint mMemUsage = 0;

        public static void MemLogWorker() {
                // The thread must be attached to the JVM before GetMemUsageInternal calls into
                // Java. It is detached again when the loop ends.
                AndroidJNI.AttachCurrentThread();
                for( ; ; ) {
                        try {
                                LogUsage( "periodic" );
                                if( PeriodicLogCallback != null ) {
                                        PeriodicLogCallback();
                                }
                        }
                        catch( Exception e ) {
                                // An exception ends only the current sample; the loop keeps
                                // running.
                                FCoreUtil.Log( "Mem logging exception: " + e );
                        }
                        // Returns true as soon as the stop handle is set, otherwise after five
                        // seconds.
                        if( mStopHandle.WaitOne( 5000 ) ) {
                                break;
                        }
                }
                AndroidJNI.DetachCurrentThread();
        }

        public static void LogUsage( string label ) {
                mMemUsage = GetMemUsageInternal();
                // Treats the sample as bytes, so 52428800 gives 50.00.
                string mbUsed = ( ( float ) mMemUsage / ( 1024.0f * 1024.0f ) ).ToString( "F2" );
                if( label != null ) {
                        // FLog.Log is Conditional on FALSE, so this output exists only in builds
                        // that define that symbol.
                        FLog.Log( "Memory Used: " + mbUsed + " (" + label + ")" );
                }
                else {
                        FLog.Log( "Memory Used: " + mbUsed );
                }
        }

        public static uint GetMemUsage() {
                return mMemUsage;
        }

        public static float GetMemUsageMB() {
                return ( float ) mMemUsage / ( 1024.0f * 1024.0f );
        }

        private static uint GetMemUsageInternal() {
                int mem = mAppObject.CallStatic<int>( "GetMemUsage" );
                return ( uint ) mem;
        }

        public static void DumpTextures() {
                Texture2D[] tex = Resources.FindObjectsOfTypeAll( typeof( Texture2D ) ) as Texture2D[];
                int total = 0;
                foreach( Texture2D t in tex ) {
                        // Sums pixel counts (width times height), not bytes.
                        total += t.width * t.height;
                }
                FLog.Log( "-------------- Textures Dump --------------" );
                FLog.Log( "TOTAL SIZE: " + total );
                FLog.Log( "-------------- Textures Dump End --------------" );
        }

        public static void DumpObjectCounts() {
                UnityEngine.Object[] all = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Object ) );
                Dictionary<string, int> objectTypes = new Dictionary<string, int>();
                foreach( UnityEngine.Object obj in all ) {
                        Type t = obj.GetType();
                        string typeName = t.ToString();
                        if( objectTypes.ContainsKey( typeName ) ) {
                                ++objectTypes[typeName];
                        }
                        else {
                                objectTypes[typeName] = 1;
                        }
                }

                List<KeyValuePair<string, int>> sortList = new List<KeyValuePair<string, int>>( objectTypes );
                sortList.Sort( ( firstPair, nextPair ) => {
                        // Arguments are compared in reverse, so the most common type is listed
                        // first. For example, 300 instances of one type come before 120 of
                        // another.
                        return nextPair.Value.CompareTo( firstPair.Value );
                } );

                FLog.Log( "-------------- Memory Usage per Type --------------" );
                foreach( KeyValuePair<string, int> kvp in sortList ) {
                        FLog.Log( string.Format( "{0} : {1}", kvp.Key, kvp.Value ) );
                }
                FLog.Log( "--------------" );
        }

}
