/*
 * Manages looping sounds in two ways. ExistSoundEntry and its positional subclass share one
 * looping audio helper among many users by counting references: the first reference starts the
 * sound at volume 0 and fades it in over 0.25 s, and the last release fades it out and drops the
 * helper. LoopingSoundCategory plays one sound set at a time as a base layer plus one layer per
 * intensity level, all started together. SetIntensity then fades layers in or out so that levels 1
 * through the chosen intensity are heard. Every volume applied is a caller or relative volume
 * times the sound set's configured MaxVolume, and the ref-counted entries also multiply in the
 * manager's effect and master volumes.
 */
using System.Collections.Generic;
using UnityEngine;


public class ExistSoundEntry
{
    /// <summary>
    /// Number of outstanding AddRef calls; the sound stays on while this is above zero.
    /// </summary>
    protected int mRefCount;
    protected string mSoundSetName;
    /// <summary>
    /// Null whenever nothing is playing; AddRef checks it to decide whether to start a sound.
    /// </summary>
    protected FAudioHelper mCurrentAudioHelper;

    /// <summary>
    /// Copied from the sound set's PlaybackInfo.MaxVolume on construction and multiplied into every
    /// volume this entry applies.
    /// </summary>
    protected float mSoundSetVolume = 1;

    // The relative volume of this sound to it's soundsetvolume
    protected float mVolume = 1;

    /// <summary>
    /// The sound set is looked up once here, so it must already be known to the sound manager when
    /// the entry is built.
    /// </summary>
    public ExistSoundEntry(string soundSetName)
    {
        mSoundSetName = soundSetName;
        FSoundSet soundSet = FApp.SoundManager.GetSoundSet(mSoundSetName);
        mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;
    }

    public void AddRef()
    {
        // Only the first reference starts playback; later ones only raise the count.
        if (mCurrentAudioHelper == null)
        {
            mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(mSoundSetName, 0.0f, 1.0f, true, false);
            if(mCurrentAudioHelper != null)
            {
                // Fades to the full product over 0.25 s, e.g. effect 0.8, master 0.5, set 1 and
                // relative 1 give a target of 0.4.
                mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume, 0.0f, true);
            }
        }
        // Counted even when PlaySoundSet returned null, so a matching ReleaseRef still balances.
        mRefCount++;
    }

    public void ReleaseRef()
    {
        mRefCount--;
        // The fade-out happens once the count falls to zero or below; earlier releases only
        // decrement.
        if (mRefCount > 0)
        {
            return;
        }
        if (mCurrentAudioHelper == null)
        {
            return;
        }
        mCurrentAudioHelper.FadeOut(0.25f, true, true);
        // Clearing the helper lets the next AddRef start a fresh sound while this one is still
        // fading out.
        mCurrentAudioHelper = null;
    }

    public void SetVolume(float volume)
    {
        // Stored even when nothing plays, so the next AddRef fades in to the new relative volume.
        mVolume = volume;
        VolumeChange();
    }

    // Has our SoundManager.EffectVolume or our SoundManager.MasterVolume or our sndVolume game object setting actually changed?
    public void VolumeChange()
    {
        // With no sound playing there is nothing to update; the next AddRef recomputes the full
        // product anyway.
        if(mCurrentAudioHelper != null)
        {
            mCurrentAudioHelper.SetVolume(mVolume * mSoundSetVolume * FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume);
        }
    }
}


public class PositionalExistSoundEntry : ExistSoundEntry
{
    /// <summary>
    /// One entry per AddRefAtPos call, duplicates included; the sound itself stays where the first
    /// reference placed it.
    /// </summary>
    public List<Vector3> Positions = new List<Vector3>();

    public PositionalExistSoundEntry(string soundSetName) : base(soundSetName)
    {
    }

    public void AddRefAtPos(Vector3 pos)
    {
        if (mCurrentAudioHelper == null)
        {
            // Only the first position places the sound; later positions are recorded but do not
            // move it.
            mCurrentAudioHelper = FApp.SoundManager.PlaySoundSetAtPoint(mSoundSetName, pos, 0.0f, 1.0f, true, false);
            if (mCurrentAudioHelper != null)
            {
                // Links the helper back to this entry.
                mCurrentAudioHelper.mPositionalExist = this;
                mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume, 0.0f, true);
            }
        }

        Positions.Add(pos);

        mRefCount++;
    }

    public void ReleaseRefAtPos(Vector3 pos)
    {
        // Removes only the first matching position and releases one reference; a position that
        // matches none changes nothing.
        for(int i = 0; i < Positions.Count; ++i)
        {
            // we don't want those annoying floating point comparison errors
            if(FUtil.EpsilonEqual(Positions[i], pos))
            {
                Positions.RemoveAt(i);
                ReleaseRef();
                return;
            }
        }
    }
}


/// <summary>
/// Holds one looping sound set at a time: a base layer in mCurrentAudioHelper plus the
/// IntensityLevel layers that Play starts alongside it.
/// </summary>
public class LoopingSoundCategory
{
    protected FAudioHelper mCurrentAudioHelper;
    protected string mCurrentSoundSetName;
    protected float mSoundSetVolume = 1;

    protected List<IntensityLevel> mIntensityLevels = new List<IntensityLevel>();
    /// <summary>
    /// Intensity runs from 1 to mMaxIntensity; both reset to 1 whenever the sound set changes or
    /// fades out.
    /// </summary>
    protected int mCurrentIntensity = 1;
    protected int mMaxIntensity = 1;

    public LoopingSoundCategory()
    {
    }

    /// <summary>
    /// True only when both helpers are non-null and are the same object.
    /// </summary>
    public bool MatchesAudioHelper(FAudioHelper ah)
    {
        if(mCurrentAudioHelper == null)
        {
            return false;
        }

        if(ah == null)
        {
            return false;
        }

        return mCurrentAudioHelper == ah;
    }

    public int CurrentIntensity { get { return mCurrentIntensity; } }

    public void Play(string soundsetName, float volume, float fadeOutTime, float fadeInTime, bool fadeIfNotCrossFading, float fadeInStartDelay)
    {
        // Asking for the set already playing changes nothing, so it is not restarted or refaded.
        if(soundsetName == mCurrentSoundSetName)
        {
            return;
        }
        
        // The old set fades out before the new one is looked up, so an unknown name leaves the
        // category silent with no current name.
        bool fadedOut = FadeOut(fadeOutTime);
        FSoundSet soundSet = FApp.SoundManager.GetSoundSet(soundsetName);
        if (soundSet == null)
        {
            return;
        }
        mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;

        // Play base layer
        mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(soundsetName, volume, 1.0f, true, false);

        // Check if something saved our butt
        if(mCurrentAudioHelper == null)
        {
            // Returns before the name is recorded, so a later Play with the same name tries again.
            return;
        }

        bool fadingIn = false;
        // Fades in when something was just faded out or the caller asks for it; otherwise the base
        // is set straight to volume times MaxVolume, e.g. 0.5 and 0.8 give 0.4.
        if (fadedOut || fadeIfNotCrossFading)
        {
            fadingIn = true;
            mCurrentAudioHelper.FadeIn(fadeInTime, volume * mSoundSetVolume, fadeInStartDelay, true);
        }
        else
        {
            mCurrentAudioHelper.SetVolume(volume * mSoundSetVolume);
        }

        mCurrentSoundSetName = soundsetName;
        mCurrentIntensity = 1;
        mMaxIntensity = 1;

        mIntensityLevels.Clear();
        // With intensity levels disabled by config only the base plays and mMaxIntensity stays 1,
        // so SetIntensity always clamps to 1.
        if(!FConfig.DisableMusicIntensityLevels)
        {
            // Play every intensity level
            foreach (KeyValuePair<int, FSoundSetEntry> kv in soundSet.Intensities)
            {
                IntensityLevel ilvl = new IntensityLevel();
                // Layers get the base layer's start delay when it fades in, and no delay
                // otherwise.
                ilvl.Play(soundSet, kv.Key, volume * mSoundSetVolume, fadingIn ? fadeInStartDelay : 0.0f);
                mIntensityLevels.Add(ilvl);

                // mMaxIntensity ends as the largest key in soundSet.Intensities, or 1 if no key is
                // larger.
                if (kv.Key > mMaxIntensity)
                    mMaxIntensity = kv.Key;
            }
        }
    }

    /// <summary>
    /// Returns true only when a base layer was playing; Play uses this to choose between a fade-in
    /// and a direct volume set.
    /// </summary>
    public bool FadeOut(float fadeOutTime)
    {
        if(mCurrentAudioHelper == null)
        {
            return false;
        }

        mCurrentAudioHelper.FadeOut(fadeOutTime, true, true);
        mCurrentAudioHelper = null;
        // Clearing the name lets the same set be played again later.
        mCurrentSoundSetName = null;
        

        if(mIntensityLevels == null)
        {
            return false;
        }

        for(int i = 0; i < mIntensityLevels.Count; ++i)
        {
            if(mIntensityLevels[i] == null)
                continue;

            // Layers are released after this fade, unlike the fades SetIntensity uses.
            mIntensityLevels[i].FadeOut(fadeOutTime, true);
        }
        mIntensityLevels.Clear();

        mCurrentIntensity = 1;
        mMaxIntensity = 1;

        return true;
    }

    public bool IsPlaying()
    {
        if(mCurrentAudioHelper == null)
            return false;

        // Reads isPlaying from the AudioSource component on the base helper's GameObject.
        return mCurrentAudioHelper.GetComponent<AudioSource>().isPlaying;
    }

    public void SetVolume(float volume)
    {
        if (mCurrentAudioHelper != null)
        {
            // The base and every layer get the caller volume times MaxVolume; inactive layers only
            // store it.
            mCurrentAudioHelper.SetVolume(mSoundSetVolume * volume);
        }

        for(int i = 0; i < mIntensityLevels.Count; ++i)
        {
            mIntensityLevels[i].SetVolume(mSoundSetVolume * volume);
        }
    }

    public void SetIntensity(int intensity)
    {
        // Clamped to 1..mMaxIntensity: with layers 1 to 3, SetIntensity(5) becomes 3 and
        // SetIntensity(0) becomes 1.
        if(intensity < 1)
        {
            intensity = 1;
        }

        if(intensity > mMaxIntensity)
        {
            intensity = mMaxIntensity;
        }

        mCurrentIntensity = intensity;

        // go through all intensity levels and MAKE IT SOOOOOOOOO
        for(int i = 0; i < mIntensityLevels.Count; ++i)
        {
            IntensityLevel ilvl = mIntensityLevels[i];

            // At intensity 2, levels 1 and 2 fade in over 4 s and level 3 fades out; layers whose
            // Play failed keep Level -1 and never activate.
            if(ilvl.Level > 0 && ilvl.Level <= intensity)
            {
                if(!ilvl.Active)
                {
                    ilvl.FadeIn(4);
                }
            }
            else
            {
                if(ilvl.Active)
                {
                    // Passes false so the helper is kept and can be faded back in at a higher
                    // intensity.
                    ilvl.FadeOut(4, false);
                }
            }
        }
    }

    public void ChangeIntensity(int delta)
    {
        // A relative change, clamped by SetIntensity.
        SetIntensity(mCurrentIntensity + delta);
    }

    /// <summary>
    /// Builds multi-line text; indention is the current prefix and indent is added once per nesting
    /// level.
    /// </summary>
    public string GetDebugInfo(string indention, string indent)
    {
        if(!IsPlaying())
        {
            return indention + "Nothing Playing";
        }

        string ret = indention + "Currently Playing " + mCurrentSoundSetName + "\n";
        ret += indention + indent + "Base\n";
        ret += indention + indent + indent + mCurrentAudioHelper.GetDebugInfo();

        if(mIntensityLevels.Count > 0)
        {
            ret += "\n" + indention + indent + "Intensity: " + mCurrentIntensity + "/" + mMaxIntensity;
            
            for(int i = 0; i < mIntensityLevels.Count; ++i)
            {
                ret += ("\n" + mIntensityLevels[i].GetDebugInfo(indention + indent + indent, indent));
            }
        }

        return ret;
    }

    /// <summary>
    /// One intensity layer, silent until FadeIn raises it to mVolumeScalar.
    /// </summary>
    public class IntensityLevel
    {
        protected FAudioHelper mCurrentAudioHelper;
        /// <summary>
        /// Target volume for FadeIn, already scaled by the category's set volume.
        /// </summary>
        protected float mVolumeScalar;
        protected bool mActive;
        protected int mLevel = -1;

        public IntensityLevel()
        {
        }

        public int Level { get { return mLevel; } }
        public bool Active { get { return mActive; } }

        public void Play(FSoundSet soundSet, int lvl, float volumeScalar, float timeStartOffset)
        {
            // Reset first so a null sound set leaves Level -1, which SetIntensity never activates.
            mLevel = -1;
            mVolumeScalar = 0.0f;
            mActive = false;

            if(soundSet == null)
            {
                return;
            }
            
            mLevel = lvl;
            mVolumeScalar = volumeScalar;
            // Starts at volume 0 and inactive.
            mCurrentAudioHelper = FApp.SoundManager.PlayIntensityLevel(soundSet, lvl, 0, 1.0f, true, false);

            if(mCurrentAudioHelper == null)
            {
                return;
            }

            if(timeStartOffset > 0)
            {
                // When the base is delayed, a 0.01 s fade to volume 0 begins after the same
                // offset.
                mCurrentAudioHelper.FadeIn(0.01f, 0, timeStartOffset, true);
            }
        }

        public void FadeIn(float time)
        {
            if(mCurrentAudioHelper == null)
            {
                return;
            }

            mCurrentAudioHelper.FadeIn(time, mVolumeScalar, 0.0f, false);
            // Once active, SetVolume applies new volumes directly.
            mActive = true;
        }

        public void FadeOut(float time, bool releaseWhenDone)
        {
            if(mCurrentAudioHelper == null)
            {
                return;
            }

            mCurrentAudioHelper.FadeOut(time, releaseWhenDone, false);
            mActive = false;

            // Only a releasing fade drops the helper; a non-releasing one keeps it for a later
            // FadeIn.
            if(releaseWhenDone)
            {
                mCurrentAudioHelper = null;
            }
        }

        public void SetVolume(float volume)
        {
            if(mCurrentAudioHelper == null)
            {
                return;
            }

            // The target is stored even while inactive so the next FadeIn uses it, but the audio
            // is only touched when active.
            mVolumeScalar = volume;
            if(mActive)
            {
                mCurrentAudioHelper.SetVolume(volume);
            }
        }

        public string GetDebugInfo(string indention, string indent)
        {
            // Produces text such as "I2: Active vol:0.4" followed by the helper's own debug line.
            string ret = indention + string.Format("I{0}: {1} vol:{2}\n", Level, Active ? "Active" : "Inactive", mVolumeScalar);
            if (mCurrentAudioHelper == null)
            {
                ret += indention + indent + "null";
            }
            else
            {
                ret += indention + indent + mCurrentAudioHelper.GetDebugInfo();
            }

            return ret;
        }
    }
}
