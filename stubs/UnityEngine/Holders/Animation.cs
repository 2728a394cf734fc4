// Stand-in for UnityEngine animation (Animation, AnimationState, AnimationClip, Animator, AnimatorStateInfo): clip times run with game time, nothing is posed; Animator keeps its parameters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>A clip's playback on an Animation: its time runs with game time (times speed) while enabled.</summary>
    public sealed class AnimationState
    {
        private float mTime;
        private float mLastUpdate;
        private bool mEnabled;
        private float mSpeed = 1f;

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        /// <summary>Brings the time up to now (time runs only while enabled).</summary>
        private void Advance()
        {
            float now = Time.time;
            if (mEnabled)
            {
                mTime += (now - mLastUpdate) * mSpeed;
            }
            mLastUpdate = now;
        }

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                Advance();
                mEnabled = value;
            }
        }

        public float speed
        {
            get { return mSpeed; }
            set
            {
                Advance();
                mSpeed = value;
            }
        }

        public float time
        {
            get
            {
                Advance();
                return mTime;
            }
            set
            {
                Advance();
                mTime = value;
            }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        /// <summary>Playing: enabled and, unless it wraps, not past its end.</summary>
        internal bool IsRunning
        {
            get
            {
                if (!mEnabled)
                {
                    return false;
                }
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever)
                {
                    return true;
                }
                return time < length;
            }
        }
    }

    /// <summary>Legacy animation: named states over clips; playing runs their times, nothing is posed.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        /// <summary>
        /// Nothing can add states to this private list, so it stays empty: Play returns false for
        /// any name, isPlaying is false and GetClipCount is 0. In Unity, the list is filled from
        /// the component's clips and from AddClip.
        /// </summary>
        private readonly List<AnimationState> mStates = new List<AnimationState>();

        public AnimationCullingType cullingType { get; set; } = AnimationCullingType.BasedOnRenderers;

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in mStates)
                {
                    if (s.name == name)
                    {
                        return s;
                    }
                }
                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return mStates.ToArray().GetEnumerator();
        }

        public int GetClipCount()
        {
            return mStates.Count;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in mStates)
                {
                    if (s.IsRunning)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState s in mStates)
            {
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer))
                {
                    StopState(s);
                }
            }
            if (!state.IsRunning)
            {
                state.time = 0f;
            }
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            // The fade length is ignored, and the state starts at full weight at once; Unity
            // blends it in over fadeLength seconds.
            Play(animation, mode);
        }

        public void Stop()
        {
            foreach (AnimationState s in mStates)
            {
                StopState(s);
            }
        }

        private static void StopState(AnimationState s)
        {
            s.enabled = false;
            s.time = 0f;
            s.weight = 0f;
        }

        /// <summary>Poses the object at the current state times: nothing is posed here.</summary>
        public void Sample()
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal int mHash;
        internal float mNormalizedTime;
        internal float mLength;
        internal bool mLoop;

        public int shortNameHash { get { return mHash; } }
        public float normalizedTime { get { return mNormalizedTime; } }
        public float length { get { return mLength; } }
        public bool loop { get { return mLoop; } }
    }

    /// <summary>Keeps its parameters and the state last asked for; with no state machine here, states have no length and never move on.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> mFloats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> mInts = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> mBools = new Dictionary<int, bool>();
        private int mStateHash;

        public float speed { get; set; } = 1f;

        /// <summary>A stable hash of a state or parameter name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        /// <summary>
        /// Any name is stored under its hash, with no check that the parameter exists; Unity logs a
        /// warning for a parameter the controller lacks.
        /// </summary>
        public void SetFloat(string name, float value) { mFloats[StringToHash(name)] = value; }

        public void SetInteger(string name, int value) { mInts[StringToHash(name)] = value; }

        public void SetBool(string name, bool value) { mBools[StringToHash(name)] = value; }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1)
        {
            mStateHash = stateHashName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.mHash = mStateHash;
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        /// <summary>Transitions are instant here.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }
    }
}
