/*
 * Time-stamped samples of a networked value are stored, and a value about 200 ms in the past is
 * returned. Each entry keeps the sender's network timestamp and asks the transport, through the
 * NetworkManager singleton's client connection, how long ago it was sent. GetInterpolatedValue
 * picks the two samples around the 200 ms point and blends them with a type-specific
 * IInterpolationHelper. The Vector3 and Quaternion subclasses supply lerp and slerp helpers.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FNetworkHistoryEntry<T>
{
                public int TimeStamp;
                public T Value;

                public FNetworkHistoryEntry() {
                }

                public FNetworkHistoryEntry( int timeStamp, T val ) {
                                TimeStamp = timeStamp;
                                Value = val;
                }

                public int GetDelayMS() {
                                byte error;
                                // Needs an active client connection on the NetworkManager
                                // singleton. The returned error code is discarded.
                                int ret = NetworkTransport.GetRemoteDelayTimeMS(
                                        NetworkManager.singleton.client.connection.hostId,
                                        NetworkManager.singleton.client.connection.connectionId,
                                        TimeStamp, out error );
                                return ret;
                }

                public override string ToString() {
                                // Also queries the transport, so it needs the same client
                                // connection.
                                int delay = GetDelayMS();
                                return "(Value: " + Value + ", Timestamp: " + TimeStamp + ", Delay: " + delay + ")";
                }
}

public class Vector3InterpolationHelper : IInterpolationHelper<Vector3>
{
                public Vector3 Interpolate( Vector3 a, Vector3 b, float t ) {
                                // GetInterpolatedValue passes t already clamped to 0..1, so the
                                // unclamped lerp stays between a and b there.
                                return Vector3.LerpUnclamped( a, b, t );
                }
}

public class QuaternionInterpolationHelper : IInterpolationHelper<Quaternion>
{
                public Quaternion Interpolate( Quaternion a, Quaternion b, float t ) {
                                // As with Vector3, t arrives clamped from GetInterpolatedValue.
                                return Quaternion.SlerpUnclamped( a, b, t );
                }
}

public class FNetworkHistory<T>
{
                public IInterpolationHelper<T> Helper;
                
                protected CircularBuffer<FNetworkHistoryEntry<T>> mEntries =
                        new CircularBuffer<FNetworkHistoryEntry<T>>( 25, true );

                public FNetworkHistory( IInterpolationHelper<T> helper ) {
                                Helper = helper;
                }

                public CircularBuffer<FNetworkHistoryEntry<T>> Entries {
                                get {
                                                return mEntries;
                                }
                }

                public int Count {
                                get {
                                                return mEntries.Count;
                                }
                }

                /// <summary>
                /// The timestamp is the sender's network timestamp, not local time.
                /// </summary>
                public void Add( int timeStamp, T val ) {
                                FNetworkHistoryEntry<T> entry = new FNetworkHistoryEntry<T>( timeStamp, val );
                                mEntries.Put( entry );
                }

                /// <summary>
                /// Walks the entries by PeekBack index from 0 upward and takes the first whose
                /// delay is at least 200 ms, pairing it with the entry at the preceding index. For
                /// example, delays 250 and 150 give t = (200 - 250) / (150 - 250) = 0.5, halfway
                /// between the two values.
                /// </summary>
                public T GetInterpolatedValue( T defaultVal ) {
                                try {
                                                if( mEntries.Count < 1 ) {
                                                                // An empty history returns the caller's default.
                                                                return defaultVal;
                                                }

                                                FNetworkHistoryEntry<T> firstEntry = null;
                                                FNetworkHistoryEntry<T> secondEntry = null;

                                                int firstDelay = 0;
                                                int secondDelay = 0;

                                                for( int i = 0; i < mEntries.Count; ++i ) {
                                                                FNetworkHistoryEntry<T> entry = mEntries.PeekBack( i );
                                                                firstDelay = entry.GetDelayMS();
                                                                if( firstDelay >= 200 ) {
                                                                        firstEntry = entry;
                                                                        int secondIndex = i - 1;
                                                                        if( secondIndex >= 0 ) {
                                                                                // We found the last two timestamps to interpolate between.
                                                                                secondEntry = mEntries.PeekBack( secondIndex );
                                                                                secondDelay = secondEntry.GetDelayMS();
                                                                        }
                                                                        break;
                                                                }
                                                }

                                                // No entry is 200 ms old yet, so the PeekLast
                                                // entry's value is used as is.
                                                if( firstEntry == null ) {
                                                                return mEntries.PeekLast().Value;
                                                }

                                                // Past 400 ms the sample is returned without
                                                // blending.
                                                if( firstDelay > 400 ) {
                                                                return firstEntry.Value;
                                                }

                                                // The match was at index 0, so there is no neighbour
                                                // to blend towards.
                                                if( secondEntry == null ) {
                                                                return firstEntry.Value;
                                                }

                                                float t = Mathf.InverseLerp( firstDelay, secondDelay, 200.0f );
                                                // Clamped so that a delay pair not bracketing 200 ms
                                                // cannot extrapolate.
                                                t = Mathf.Clamp01( t );

                                                return Helper.Interpolate( firstEntry.Value, secondEntry.Value, t );
                                }
                                finally {
                                }
                }
                
                public void LogEntries() {
                                // Goes through FLog.Log, and each entry's ToString also queries
                                // the transport delay.
                                string msg = "entries (" + mEntries.Count + "): ";
                                for( int i = 0; i < mEntries.Count; ++i ) {
                                                FNetworkHistoryEntry<T> entry = mEntries.PeekBack( i );
                                                msg += entry.ToString();
                                }
                                FLog.Log( msg );
                }
}

public class FNetworkHistoryVector3 : FNetworkHistory<Vector3>
{
                public FNetworkHistoryVector3() :
                        base( new Vector3InterpolationHelper() ) {
                }
}

public class FNetworkHistoryQuaternion : FNetworkHistory<Quaternion>
{
                public FNetworkHistoryQuaternion() :
                        base( new QuaternionInterpolationHelper() ) {
                }
}
