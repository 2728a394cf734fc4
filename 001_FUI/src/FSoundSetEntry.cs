/*
 * One clip in a sound set, with its own weight and playback ranges. The clip is either fetched
 * from the asset bundle during LoadXml or deferred by name and fetched the first time Clip is
 * read. Clips whose names contain Music or UI, and streaming clips, are marked not unloadable.
 * Other clips can drop their audio data through Unload and reload it in LoadIfNeeded on next
 * access.
 */
using UnityEngine;
using System;
using System.Xml;

public class FSoundSetEntry
{
    public AudioClip Clip 
    { 
        get 
        {
            // Reading Clip can trigger an asset fetch or an audio-data load, so even play calls
            // can do loading work.
            LoadIfNeeded();
            return mClip; 
        }
        protected set
        {
            mClip = value;
        }
    }

    public string AssetName
    {
        get 
        {
            return mAssetName; 
        }
    }

    private void LoadIfNeeded()
    {
        // Nothing is loaded lazily when on-demand loading is off and no deferred name was
        // recorded.
        if (FConfigCore.LoadOnDemandSound == false && mLoadOnDemand == string.Empty)
        {
            return;
        }

        // After one failed fetch the entry stops retrying and Clip stays null for good.
        if (mError)
        {
            return;
        }

        if (mClip == null && mLoadOnDemand != string.Empty)
        {
            mClip = FAssetBundleManager.Get<AudioClip>("Sounds/" + mLoadOnDemand);

            if (mClip == null)
            {
                mError = true;
                return;
            }

            // The same keep-loaded rule as LoadXml, applied now that a deferred clip exists.
            if (mLoadOnDemand.Contains("Music") || mLoadOnDemand.Contains("UI") || mClip.loadType == AudioClipLoadType.Streaming)
            {
                mUnloadable = false;
            }
        }

        // This brings back data removed by Unload, since the clip reference itself is kept.
        if (mClip != null && mClip.loadState == AudioDataLoadState.Unloaded)
        {
            mClip.LoadAudioData();
        }
    }

    public bool IsDownloaded()
    {
        // A fetched clip counts as downloaded; otherwise the asset bundle is asked about the
        // deferred name.
        if (mClip != null)
        {
            return true;
        }

        return FAssetBundleManager.IsAssetDownloaded("Sounds/" + mLoadOnDemand);
    }

    public bool LoadXml(XmlElement xmlRoot)
    {
        string soundName = xmlRoot.GetAttribute("Name");
        if(string.IsNullOrEmpty(soundName)) 
        {
            return false;
        }

        mAssetName = soundName;

        // In on-demand mode no fetch happens here, so a missing asset only shows up later as a
        // null clip.
        var loading = FConfigCore.LoadOnDemandSound;
        if (loading == true)
        {
            mLoadOnDemand = soundName;
            mClip = null;
        }
        else
        {
            mClip = FAssetBundleManager.Get<AudioClip>("Sounds/" + soundName);
            if (mClip == null)
            {
                // With LoadIfAvailable set, a clip not yet present is deferred instead of failing
                // the entry.
                if (FConfigCore.LoadIfAvailable == true)
                {
                    mLoadOnDemand = soundName;
                    mClip = null;
                }
                else
                {
                    return false;
                }
            }
        }
        



        // insure that music is never removed and ui clips remain loaded
        if(soundName.Contains("Music") || soundName.Contains("UI") || (mClip != null && mClip.loadType == AudioClipLoadType.Streaming)) 
        {
            mUnloadable = false;
        }
        
        // These ranges are applied after the set's own ranges, multiplying into the final volume
        // and pitch.
        PlaybackInfo.LoadXml(xmlRoot);

        // Weight defaults to 1, so unweighted entries are equally likely under Random selection.
        Weight = xmlRoot.GetAttrib("Weight", Weight);
        return true;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
    {
        // A null Clip makes PlayClipAtPoint return null, which propagates up to the caller.
        FAudioHelper helper = FApp.SoundManager.PlayClipAtPoint(Clip, position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay);
        return helper;
    }

    public FAudioHelper PlayAtGameObject(GameObject parentGO, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
    {
        FAudioHelper helper = FApp.SoundManager.PlayClipAtGameObject(Clip, parentGO, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);
        return helper;
    }

    public void Unload()
    {
        // Only audio data is released; mClip is kept so that LoadIfNeeded can reload it.
        if( mClip != null && mUnloadable )
        {
            mClip.UnloadAudioData();
        }
    }

    public AudioClip    mClip;
    private string mAssetName;
    private bool   mError;

    public FSoundPlaybackInfo PlaybackInfo  = new FSoundPlaybackInfo();
    public int                Weight        = 1;

    private bool              mUnloadable     = true;
    private string            mLoadOnDemand   = String.Empty;
}
