/*
 * A named group of clips read from XML: weighted Sound entries, one of which is chosen on each
 * play, and Intensity entries addressed by level. PlayAtPoint and PlayAtGameObject first enforce a
 * minimum gap between plays, then pick an entry by the configured SelectType, randomize volume and
 * pitch through PlaybackInfo, and hand off to the entry, which calls the sound manager.
 * PlayIntensity skips both the gap and the selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FSoundSet
{
    public enum SelectType
    {
        Random,
        Cycle,
        ShuffledCycle
    };

    public string                            Name;
    public List<FSoundSetEntry>              Entries                  = new List<FSoundSetEntry>();
    public Dictionary<int, FSoundSetEntry>   Intensities              = new Dictionary<int, FSoundSetEntry>();
    public FSoundPlaybackInfo                PlaybackInfo             = new FSoundPlaybackInfo();
    /// <summary>
    /// Measured in Time.time seconds; a play inside this gap after the last successful play returns
    /// null.
    /// </summary>
    public float                             MinTimeBetweenPlays      = 0.01f;
    protected SelectType                     mSelectType;
    /// <summary>
    /// LoadXml sets this to Entries.Count, so the first SelectCycle rolls over to index 0 and, for
    /// ShuffledCycle, shuffles first.
    /// </summary>
    protected int                            mCurrentIndex            = 0;
    protected int                            mTotalWeight             = 0;
    /// <summary>
    /// Starting at negative infinity means the first play always passes the gap check.
    /// </summary>
    protected float                          mLastTimePlayed          = Mathf.NegativeInfinity;

    public FSoundSet()
    {
    }

    public bool LoadXml(XmlElement xmlRoot)
    {
        Name = xmlRoot.GetAttribute("Name");

        // mSelectType starts as Random, the enum's first value.
        FEnum.TryParse(xmlRoot.GetAttribute("SelectType"), ref mSelectType);
        MinTimeBetweenPlays = xmlRoot.GetAttrib("MinTimeBetweenPlays", MinTimeBetweenPlays);

        PlaybackInfo.LoadXml(xmlRoot);

        foreach (XmlNode node in xmlRoot.ChildNodes) 
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            if (node.Name == "Sound")
            {
                var entry = new FSoundSetEntry();
                bool succeeded = entry.LoadXml(node as XmlElement);

                if (succeeded) 
                {
                    Entries.Add(entry);
                    // The running weight total drives SelectRandom.
                    mTotalWeight += entry.Weight;
                }
            }
            else if (node.Name == "Intensity")
            {
                XmlElement intensityElement = node as XmlElement;
                int level = intensityElement.GetAttrib("Level", -1);
                // Levels must be positive and unique; a missing Level reads as -1 and is skipped,
                // and for a repeated level the first one is kept.
                if (level <= 0 || Intensities.ContainsKey(level))
                    continue;

                var entry = new FSoundSetEntry();
                bool succeeded = entry.LoadXml(intensityElement);

                if (succeeded == true)
                {
                    Intensities.Add(level, entry);
                }
            }

        }

        mCurrentIndex = Entries.Count;

        return true;
    }

    protected FSoundSetEntry SelectRandom()
    {
        // The loop returns the first entry whose running weight sum exceeds n; for example weights
        // 1 and 3 give sums 1 and 4, so n=0 picks the first entry and n=1 to 3 pick the second.
        int n = FRandom.Generic.RangeInt(0, mTotalWeight-1);
        int sum = 0;
        foreach(FSoundSetEntry entry in Entries)
        {
            sum += entry.Weight;
            if (n < sum)
            {
                return entry;
            }
        }

        // Reached only if n is not below the total weight, for example when all weights are zero.
        return null;
    }

    protected FSoundSetEntry SelectCycle(bool shuffleOnRollover)
    {
        ++mCurrentIndex;
        if(mCurrentIndex >= Entries.Count)
        {
            // Sets of two or fewer entries keep their order on rollover.
            if(shuffleOnRollover  &&  Entries.Count > 2)
            {
                // The draw's upper bound is Count-2 and the later shuffle starts at index 1, so
                // slot 0 does not receive the entry that sat in the last slot and just played.
                int exceptLast = (int)FRandom.Generic.RangeUInt(0, (uint)(Entries.Count-2));
                FSoundSetEntry sound = Entries[exceptLast];
                Entries[exceptLast] = Entries[0];
                Entries[0] = sound;
                Entries.Shuffle(1, -1);
            }
            mCurrentIndex = 0;
        }

        return Entries[mCurrentIndex];
    }

    protected FSoundSetEntry Select()
    {
        // An unknown value yields null, which the play methods turn into a null helper.
        switch(mSelectType)
        {
        case SelectType.Random:
            return SelectRandom();
        case SelectType.Cycle:
            return SelectCycle(false);   // do not shuffle on rollover
        case SelectType.ShuffledCycle:
            return SelectCycle(true);    // shuffle on rollover
        default:
            return null;
        }
    }

    public bool IsDownloaded()
    {
        for (int ix = 0; ix < Entries.Count; ix++)
        {
            var entry = Entries[ix];
            if (!entry.IsDownloaded())
            {
                return false;
            }
        }

        foreach (var pair in Intensities)
        {
            var entry = pair.Value;
            if (!entry.IsDownloaded())
            {
                return false;
            }
        }

        return true;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume = 1.0f, float parentPitch = 1.0f, bool looping = false, bool selfDestruct = true)
    {
        if (Entries.Count <= 0)
        {
            return null;
        }

        // The gap uses scaled Time.time, so a paused time scale also stalls it.
        float elapsed = Time.time - mLastTimePlayed;
        if(elapsed < MinTimeBetweenPlays)
        {
            return null;
        }

        FSoundSetEntry sound = Select();
        if (sound == null)
        {
            return null;
        }

        FAudioHelper helper = sound.PlayAtPoint(position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
        if (helper == null)
        {
            return null;
        }

        // Only a successful play starts a new gap; a failed attempt does not block the next call.
        mLastTimePlayed = Time.time;
        return helper;
        
    }

    public FAudioHelper PlayIntensity(int level, float parentVolume = 1.0f, float parentPitch = 1.0f, bool looping = false, bool selfDestruct = true)
    {
        if (Intensities == null)
        {
            return null;
        }
        if (!Intensities.ContainsKey(level))
        {
            return null;
        }

        FSoundSetEntry sound = Intensities[level];
        if (sound == null)
        {
            return null;
        }

        // Intensity layers play at the origin with alwaysPlay set, and they neither check nor
        // update mLastTimePlayed.
        FAudioHelper helper = sound.PlayAtPoint(Vector3.zero, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance, true);
        if (helper == null)
        {
            return null;
        }

        return helper;
    }

    public FAudioHelper PlayAtGameObject(GameObject parentGO, float parentVolume = 1.0f, float parentPitch = 1.0f, bool looping = false, bool selfDestruct = true)
    {
        if (Entries.Count <= 0)
        {
            return null;
        }

        float elapsed = Time.time - mLastTimePlayed;
        if(elapsed < MinTimeBetweenPlays)
        {
            return null;
        }

        FSoundSetEntry sound = Select();
        if (sound == null)
        {
            return null;
        }

        FAudioHelper helper = sound.PlayAtGameObject(parentGO, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
        if (helper == null)
        {
            return null;
        }

        mLastTimePlayed = Time.time;
        return helper;
    }

    public void Unload()
    {
        for (int ix = 0; ix < Entries.Count; ix++)
        {
            var entry = Entries[ix];
            // Null entries are skipped only when the SoundFix flag is on.
            if (FConfigCore.SoundFix && entry == null)
            {
                continue;
            }

            entry.Unload();
        }

        foreach (var pair in Intensities)
        {
            pair.Value.Unload();
        }
    }
}
