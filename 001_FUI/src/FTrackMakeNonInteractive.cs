/*
 * A Timeline track type whose clips are FPlayableClipMakeNonInteractive.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

[TrackColor(0.855f, 0.903f, 0.87f)]
[TrackClipType(typeof(FPlayableClipMakeNonInteractive))]
public class FTrackMakeNonInteractive : TrackAsset
{
}
