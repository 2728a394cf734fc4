// Stand-in for UnityEngine audio (AudioSource, AudioClip, AudioListener): clips are silent; a source "plays" for its clip's length.
namespace UnityEngine
{
    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    /// <summary>A silent clip: a length in samples at a frequency, and its load state.</summary>
    public sealed class AudioClip : Object
    {
        private int mSamples;
        private int mFrequency = 44100;
        private AudioDataLoadState mLoadState = AudioDataLoadState.Loaded;

        public AudioClipLoadType loadType { get; internal set; } = AudioClipLoadType.DecompressOnLoad;

        public float length
        {
            get { return mFrequency > 0 ? (float)mSamples / mFrequency : 0f; }
        }

        public AudioDataLoadState loadState
        {
            get { return mLoadState; }
        }

        public bool LoadAudioData()
        {
            mLoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            mLoadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    /// <summary>Plays its clip silently: it counts as playing until the clip's length (scaled by pitch) has passed, or forever when looping.</summary>
    public class AudioSource : Behaviour
    {
        private bool mPlaying;
        private bool mPaused;
        private float mStartTime;
        private float mPausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float panStereo { get; set; }

        private static float Now
        {
            get { return Time.realtimeSinceStartup; }
        }

        private float Elapsed
        {
            // A negative pitch counts forward here at its absolute rate; Unity plays the clip
            // backwards.
            get { return ((mPaused ? mPausedAt : Now) - mStartTime) * System.Math.Abs(pitch); }
        }

        public bool isPlaying
        {
            get
            {
                if (!mPlaying || mPaused || clip == null)
                {
                    return false;
                }
                if (!loop && Elapsed >= clip.length)
                {
                    mPlaying = false;
                }
                return mPlaying;
            }
        }

        /// <summary>The play position in seconds.</summary>
        public float time
        {
            get
            {
                if (!mPlaying || clip == null || clip.length <= 0f)
                {
                    return 0f;
                }
                float t = Elapsed;
                return loop ? t % clip.length : System.Math.Min(t, clip.length);
            }
            set
            {
                mStartTime = (mPaused ? mPausedAt : Now) - value / System.Math.Max(System.Math.Abs(pitch), 0.0001f);
            }
        }

        public void Play()
        {
            mPlaying = clip != null;
            mPaused = false;
            mStartTime = Now;
        }

        public void Stop()
        {
            mPlaying = false;
            mPaused = false;
        }

        public void Pause()
        {
            if (mPlaying && !mPaused)
            {
                mPaused = true;
                mPausedAt = Now;
            }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
