/*
 * Timeline clip asset whose CreatePlayable builds a script playable with no inputs from the
 * serialized template behaviour; ClipCaps.None means the clip supports no blending, looping,
 * extrapolation or speed changes.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Rendering;

[System.Serializable]
public class FPlayableClipMakeNonInteractive : PlayableAsset, ITimelineClipAsset
{ 
    public FPlayableBehaviourMakeNonInteractive template = new FPlayableBehaviourMakeNonInteractive ();

    public override Playable CreatePlayable (PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<FPlayableBehaviourMakeNonInteractive>.Create (graph, template, 0);
        return playable;
    }

    public ClipCaps clipCaps {
        get { return ClipCaps.None; }
    }
}
