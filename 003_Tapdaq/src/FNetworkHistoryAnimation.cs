/*
 * Animation-clip samples (normalized time and weight) are fed to FNetworkHistory, with a lerp that
 * handles a looping clip wrapping from its end back to its start. FNetworkHistoryAnimation also
 * carries the clip name that FNetworkAnimation uses to find the AnimationState.
 */
using UnityEngine;
using UnityEngine.Networking;

public struct FAnimationHistoryEntry
{
                public float Time;
                public float Weight;
                public FAnimationHistoryEntry( float time, float weight ) {
                                Time = time;
                                Weight = weight;
                }

                public static FAnimationHistoryEntry LerpUnclamped( FAnimationHistoryEntry a, FAnimationHistoryEntry b,
                                        float t, float animLength ) {
                                FAnimationHistoryEntry r;
                                r = new FAnimationHistoryEntry();
                                // Unwraps a loop. With a.Time 0.9 and b.Time 0.1, a becomes -0.1,
                                // so t 0.5 gives 0.0 rather than running backwards to 0.5.
                                while( b.Time < a.Time ) {
                                                a.Time -= 1f;
                                }
                                r.Time = Mathf.LerpUnclamped( a.Time, b.Time, t );
                                // Weight has no wrap-around and is lerped directly.
                                r.Weight = Mathf.LerpUnclamped( a.Weight, b.Weight, t );
                                return r;
                }
}

public class FAnimHistoryEntryInterpolationHelper : IInterpolationHelper<FAnimationHistoryEntry>
{
                protected float mAnimLength;
                public FAnimHistoryEntryInterpolationHelper( float animLength ) {
                                mAnimLength = animLength;
                }
                public FAnimationHistoryEntry Interpolate( FAnimationHistoryEntry a, FAnimationHistoryEntry b, float t ) {
                                // Each clip gets its own helper holding that clip's length.
                                return FAnimationHistoryEntry.LerpUnclamped( a, b, t, mAnimLength );
                }
}

public class FNetworkHistoryAnimation : FNetworkHistory<FAnimationHistoryEntry>
{
                public FNetworkHistoryAnimation( string name, float animLength ) :
                        base( new FAnimHistoryEntryInterpolationHelper( animLength ) ) {
                                Name = name;
                }
                public string Name { get; protected set; }
}
