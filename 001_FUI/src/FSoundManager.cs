/*
 * Runs the game's audio: a pool of 64 reusable FAudioHelper objects, a table of named FSoundSets
 * loaded from XML, two looping channels for music and an ambient bed, and reference-counted
 * "exist" sounds keyed by set name. A play request goes from a set name to its FSoundSet, which
 * picks an FSoundSetEntry, which calls back into PlayClipAtPoint or PlayClipAtGameObject here.
 * Those take a helper from the pool and apply the effect and master volumes. Helpers return to the
 * pool through ReleaseHelper. The volume setters push new levels into the looping channels and
 * exist-sound entries that are already playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class FSoundManager
{
    public static float DefaultMasterVolume = 1.0f;
    public static float DefaultMusicVolume = 0.5f;
    public static float DefaultEffectVolume = 1.0f;

    /// <summary>
    /// There is no initializer, so this starts at 0 until MasterVolume is assigned, and every
    /// volume product below uses it as a factor.
    /// </summary>
    protected float mMasterVolume;
    protected float mMusicVolume = 0.5f;
    protected float mEffectVolume = 1.0f;

    protected GameObject mAudioHelpersParent;

    /// <summary>
    /// Inactive helpers ready for reuse, kept as a stack: GetAudioHelper takes from the end and
    /// ReleaseHelper appends.
    /// </summary>
    protected List<FAudioHelper> mFreeHelpers                                  = new List<FAudioHelper>();
    /// <summary>
    /// Keyed by FSoundSet.Name; when two sets share a name, LoadXml keeps the first one loaded.
    /// </summary>
    public    Dictionary<string, FSoundSet> SoundSets                          = new Dictionary<string, FSoundSet>();
    protected LoopingSoundCategory mMusic                                      = new LoopingSoundCategory();
    protected LoopingSoundCategory mAmbientBed                                 = new LoopingSoundCategory();
    /// <summary>
    /// One reference-counted entry per set name, created on the first PlayExistSound for that name
    /// and left in the table afterwards.
    /// </summary>
    protected Dictionary<string, ExistSoundEntry> mExistSoundEntries           = new Dictionary<string, ExistSoundEntry>();
    protected Dictionary<string, PositionalExistSoundEntry> mPositionalExistSoundEntries = new Dictionary<string, PositionalExistSoundEntry>();

    public FSoundManager()
    {
        // Outside play mode no pool is built, so GetAudioHelper later returns null and every play
        // call yields null.
        if (Application.isPlaying)
        {
            GameObject res = FApp.PrefabPool.GetPrefab("AudioHelper");
            if (res == null)
            {
                // Without the prefab the pool stays empty and its parent object is never created.
                return;
            }
            mAudioHelpersParent = new GameObject("zzzzzzAudioHelpers");
            // DontDestroyOnLoad keeps the pooled helpers alive across scene loads.
            GameObject.DontDestroyOnLoad(mAudioHelpersParent);

            // The pool size is fixed here and never grows, so at most 64 helpers can be in use at
            // once.
            for (int i = 0; i < 64; ++i)
            {
                GameObject newGO = UnityEngine.Object.Instantiate<GameObject>(res);
                newGO.transform.parent = mAudioHelpersParent.transform;
                FAudioHelper audioHelper = newGO.GetComponent<FAudioHelper>();
                if (audioHelper == null)
                {
                    // Stops filling early; the pool keeps only the helpers created before this
                    // point.
                    return;
                }
                // New helpers take the same path as returned ones: reparented, reset, deactivated
                // and pushed onto the free list.
                ReleaseHelper(audioHelper);
            }
        }
    }

    // Properties
    public float MasterVolume
    {
        get
        {
            return mMasterVolume;
        }
        set 
        {
            mMasterVolume = value;

            // Both looping channels get MusicVolume * MasterVolume; for example 0.5 * 0.8 gives
            // 0.4.
            mMusic.SetVolume(MusicVolume * MasterVolume);
            mAmbientBed.SetVolume(MusicVolume * MasterVolume);

            // Exist-sound entries recompute their own levels, so master changes reach sounds that
            // are already sustained.
            foreach(KeyValuePair<string, ExistSoundEntry> existSoundEntry in mExistSoundEntries)
            {
                existSoundEntry.Value.VolumeChange();   // Effect & Master volumes are contained herein
            }
            foreach(KeyValuePair<string, PositionalExistSoundEntry> existSoundEntry in mPositionalExistSoundEntries)
            {
                existSoundEntry.Value.VolumeChange();   // Effect & Master volumes are contained herein
            }
        }
    }

    public float MusicVolume
    {
        get
        {
            return mMusicVolume;
        }
        set 
        {
            // Only the two looping channels change here; exist-sound entries do not depend on the
            // music volume.
            mMusicVolume = value;

            mMusic.SetVolume(MusicVolume * MasterVolume);
            mAmbientBed.SetVolume(MusicVolume * MasterVolume);
        }
    }

    public void DoFadeOutMusic(float fadeTime)
    {
        if (mMusic == null)
            return;

        if (!mMusic.IsPlaying())
            return;

        // A negative fade time is clamped to 0. FadeOutMusic passes its time through unclamped and
        // skips the playing check.
        float fadeEnd = Mathf.Max(fadeTime, 0.0f);

        mMusic.FadeOut(fadeEnd);
    }

    /// <summary>
    /// Reads the music channel's current level as set through SetMusicIntensity or
    /// ChangeMusicIntensity.
    /// </summary>
    public int MusicIntensity{ get { return mMusic.CurrentIntensity; } }
    public float EffectVolume
    {
        get
        {
            return mEffectVolume;
        }
        set 
        {
            // The effect volume does not affect the music or ambient channels, only exist-sound
            // entries and later PlayClip calls.
            mEffectVolume = value;

            foreach(KeyValuePair<string, ExistSoundEntry> existSoundEntry in mExistSoundEntries)
            {
                existSoundEntry.Value.VolumeChange();   // Effect & Master volumes are contained herein
            }
            foreach(KeyValuePair<string, PositionalExistSoundEntry> existSoundEntry in mPositionalExistSoundEntries)
            {
                existSoundEntry.Value.VolumeChange();   // Effect & Master volumes are contained herein
            }
        }
    }

    public bool AddSoundSets(string filename)
    {
        // Returns false only when the XML asset fails to load; the result of LoadXml is not passed
        // on.
        XmlElement sundataelem = FUtil.LoadXmlAsset(filename);
        if (sundataelem != null) 
        {
            LoadXml(sundataelem);
        }
        else 
        {
            return false;
        }
        return true;
    }

    public void UnloadSoundData()
    {
        // Unloading is opt-in through configuration; when it is off this call does nothing.
        if (FConfigCore.SoundDataUnloading == false)
        {
            return;
        }

        if (FConfigCore.SoundFix && SoundSets == null)
        {
            return;
        }

        // Each set's Unload drops audio data for entries that are allowed to unload, and their
        // clips reload it on next access.
        var soundSetEnumerator = SoundSets.GetEnumerator();
        while (soundSetEnumerator.MoveNext())
        {
            if (FConfigCore.SoundFix)
            {
                if (soundSetEnumerator.Current.Value == null)
                {
                    continue;
                }
            }

            soundSetEnumerator.Current.Value.Unload();
        }
    }

    public bool LoadXml(XmlElement root)
    {
        // In edit mode nothing is parsed and the call still reports success.
        if (!Application.isPlaying)
            return true;
        
        bool result = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            var soundSet = new FSoundSet();
            bool succeeded = soundSet.LoadXml(node as XmlElement);
            if (succeeded) 
            {
                // A second set with an existing name is dropped silently, so the first definition
                // wins.
                if (SoundSets.ContainsKey(soundSet.Name))
                    continue;
                SoundSets.Add(soundSet.Name, soundSet);
            } 
            else 
            {
                // A failed set marks the whole load as failed, but the remaining children are
                // still parsed.
                result = false;
            }
        }

        return result;
    }

    public FSoundSet GetSoundSet(string name)
    {
        FSoundSet soundset = null;
        if (SoundSets.TryGetValue(name, out soundset))
        {
            return soundset;
        }

        return null;
    }

    public FAudioHelper PlaySoundSet(string soundSetName)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, 1.0f, 1.0f, false, true);
    }
    
    public FAudioHelper PlaySoundSetLooping(string soundSetName)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, 1.0f, 1.0f, true, false);
    }

    public FAudioHelper PlaySoundSet(string soundSetName, float volume, float pitch, bool looping=false, bool selfDestruct=true)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, volume, pitch, looping, selfDestruct);
    }

    public FAudioHelper PlaySoundSetAtPoint(string soundSetName, Vector3 position, float volume = 1.0f, float pitch = 1.0f, bool looping = false, bool selfDestruct = true)
    {
        // This guard is needed because Dictionary.TryGetValue throws on a null key.
        if(soundSetName == null)
            return null;

        FSoundSet soundSet = GetSoundSet(soundSetName);
        if(soundSet == null)
            return null;

        FAudioHelper helper = soundSet.PlayAtPoint(position, volume, pitch, looping, selfDestruct);
        return helper;
    }

    /// <summary>
    /// Unlike the other play calls, the defaults here are volume 0, looping and not
    /// self-destructing, so a caller that omits volume starts the layer silent.
    /// </summary>
    public FAudioHelper PlayIntensityLevel(FSoundSet soundSet, int level, float volume = 0.0f, float pitch = 1.0f, bool looping = true, bool selfDestruct = false)
    {
        if (soundSet == null)
        {
            return null;
        }

        // Intensity playback goes by level and skips the set's MinTimeBetweenPlays throttle.
        FAudioHelper helper = soundSet.PlayIntensity(level, volume, pitch, looping, selfDestruct);
        return helper;
    }

    public FAudioHelper PlaySoundSetAtGameObject(string soundSetName, GameObject parentGO, float volume = 1.0f, float pitch = 1.0f, bool looping = false, bool selfDestruct = true)
    {
        if(soundSetName == null)
            return null;

        FSoundSet soundSet = GetSoundSet(soundSetName);
        if(soundSet == null)
            return null;

        FAudioHelper helper = soundSet.PlayAtGameObject(parentGO, volume, pitch, looping, selfDestruct);
        return helper;
    }

    public FAudioHelper GetAudioHelper()
    {
        // Taking the last element avoids shifting the list on removal.
        int index = mFreeHelpers.Count - 1;
        if(index < 0)
        {
            // An empty pool returns null, and every play path passes that null back to its caller.
            return null;
        }

        FAudioHelper helper = mFreeHelpers[index];

        helper.gameObject.SetActive(true);
        mFreeHelpers.RemoveAt(index);

        return helper;
    }
    public FAudioHelper PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
    {
        if (clip == null)
        {
            return null;
        }
        FAudioHelper helper = GetAudioHelper();
        if (helper == null)
        {
            return null;
        }
        // The volume already carries the set and entry factors; for example 0.8 * EffectVolume 1.0
        // * MasterVolume 0.5 gives 0.4.
        helper.PlayAtPoint(clip, position, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay);
        return helper;
    }
    
    public FAudioHelper PlayClipAtGameObject(AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
    {
        if (clip == null)
        {
            return null;
        }
        FAudioHelper helper = GetAudioHelper();
        if (helper == null)
        {
            return null;
        }
        helper.PlayAtGameObject(clip, parentGO, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);
        return helper;
    }

    public void ReleaseHelper(FAudioHelper helper)
    {
        // The helper goes back under the pool root and is reset with OnReleaseObject before it is
        // deactivated, so the free list holds only inactive, reset helpers.
        helper.transform.parent = mAudioHelpersParent.transform;
        helper.OnReleaseObject();
        helper.gameObject.SetActive(false);
        mFreeHelpers.Add(helper);
    }

    public void PlayMusic(string soundsetName, float fadeOutTime=1.0f, float fadeInTime=0.25f, bool fadeIfNotCrossFading=false, float fadeInStartDelay=1.0f)
    {
        // Returns quietly when music is disabled in config or the set's clips are not downloaded.
        if (!FConfig.Music)
            return;
        
        if (!IsSoundSetDownloaded(soundsetName))
        {
            return;
        }

        mMusic.Play(soundsetName, (MusicVolume * MasterVolume), fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public void SetMusicIntensity(int level)
    {
        mMusic.SetIntensity(level);
    }

    public void ChangeMusicIntensity(int delta)
    {
        mMusic.ChangeIntensity(delta);
    }

    public string GetMusicDebugInfo(string indention, string indent)
    {
        return mMusic.GetDebugInfo(indention, indent);
    }

    public bool IsSoundSetDownloaded(string soundsetName)
    {
        // Looks the set up through the FApp.SoundManager instance rather than this object.
        FSoundSet soundSet = FApp.SoundManager.GetSoundSet(soundsetName);

        if (soundSet == null)
        {
            return false;
        }

        // True only when every Sound and Intensity entry of the set reports its clip as available.
        return soundSet.IsDownloaded();
    }

    public bool FadeOutMusic( float fadeTime )
    {
        return mMusic.FadeOut( fadeTime );
    }

    public bool IsMusicPlaying()
    {
        return mMusic.IsPlaying();
    }

    public void StopAllNonMusicSounds()
    {
        // FindObjectsOfType returns only active objects, so the inactive helpers waiting in the
        // pool are not touched.
        FAudioHelper[] audioHelpers = GameObject.FindObjectsOfType<FAudioHelper>();
        for(int i = 0; i < audioHelpers.Length; ++i)
        {
            FAudioHelper audioHelper = audioHelpers[i];
            if (!audioHelper.enabled)
            {
                continue;
            }

            // Only the music channel is spared; helpers playing the ambient bed are stopped and
            // released like effects.
            if (mMusic != null && mMusic.MatchesAudioHelper(audioHelper))
            {
                continue;
            }

            AudioSource source = audioHelper.GetComponent<AudioSource>();
            if (source != null)
            {
                source.Stop();
            }
            audioHelper.Release();
        }
    }

    //
    //  Start "Ambient Bed"  stuff    ------------------------
    //
    public void PlayAmbientBed(string soundsetName, float fadeOutTime=0.25f, float fadeInTime=0.25f, bool fadeIfNotCrossFading=false, float fadeInStartDelay=0.0f)
    {
        if (!FConfig.Music)
            return;

        if (!IsSoundSetDownloaded(soundsetName))
        {
            return;
        }
        // Uses the same config and download gating as PlayMusic and the same music-times-master
        // level, with shorter default fades and no start delay.
        mAmbientBed.Play(soundsetName, (MusicVolume * MasterVolume), fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public bool FadeOutAmbientBed( float fadeTime )
    {
        return mAmbientBed.FadeOut( fadeTime );
    }
    //
    //  end "Ambient Bed"  stuff    ------------------------
    //

    public void PlayExistSound(string soundSetName)
    {
        ExistSoundEntry soundEntry;
        // Every call adds one reference, so each PlayExistSound needs a matching StopExistSound
        // for the same name.
        if(!mExistSoundEntries.TryGetValue(soundSetName, out soundEntry))
        {
            soundEntry = new ExistSoundEntry(soundSetName);
            mExistSoundEntries.Add(soundSetName, soundEntry);
        }
        soundEntry.AddRef();
    }

    public void StopExistSound(string soundSetName)
    {
        ExistSoundEntry soundEntry = null;
        mExistSoundEntries.TryGetValue(soundSetName, out soundEntry);
        // Stopping a name that was never played does nothing; a known entry stays in the table
        // even after its references are released.
        if(soundEntry == null)
            return;
        soundEntry.ReleaseRef();
    }

    public void PlayExistSoundAtPoint(string soundSetName, Vector3 position)
    {
        PositionalExistSoundEntry soundEntry;
        if(!mPositionalExistSoundEntries.TryGetValue(soundSetName, out soundEntry))
        {
            soundEntry = new PositionalExistSoundEntry(soundSetName);
            mPositionalExistSoundEntries.Add(soundSetName, soundEntry);
        }
        // Positional entries are kept in a separate table keyed by set name, and the position is
        // passed to the entry with each reference.
        soundEntry.AddRefAtPos( position );
    }

    public void StopExistSoundAtPoint(string soundSetName, Vector3 position)
    {
        PositionalExistSoundEntry soundEntry = null;
        mPositionalExistSoundEntries.TryGetValue(soundSetName, out soundEntry);
        if(soundEntry == null)
            return;
        soundEntry.ReleaseRefAtPos( position );
    }
}
