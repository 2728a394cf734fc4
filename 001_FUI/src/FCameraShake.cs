using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

public abstract class FCameraShakeEntry
{
    protected FCameraShakeEntry()
    {
    }

    public abstract bool Update(Camera camera, float deltaTime, ref Vector3 position);
}

public class FCameraShakeEntryPerlin : FCameraShakeEntry
{
    protected float mDuration;
    protected float mMagnitude;
    protected float mElapsedTime;
    protected float mFrequency = 1.0f;
    protected float mSeed = FRandom.Generic.RangeFloat(0.0f, 1.0f);

    public FCameraShakeEntryPerlin(float duration, float frequency, float magnitude)
    {
        mDuration = duration;
        mFrequency = frequency;
        mMagnitude = magnitude;
    }

    public override bool Update(Camera camera, float deltaTime, ref Vector3 position)
    {
        mElapsedTime += deltaTime;
        if (mElapsedTime > mDuration)
        {
            return false;
        }

        float fade1 = Mathf.Clamp((mDuration - mElapsedTime) / mDuration, 0.0f, 1.0f);
        float magFade = mMagnitude * fade1;
        float offsetRight = (Mathf.PerlinNoise(mElapsedTime * mFrequency, mSeed) * 2 - 1) * magFade;
        float offsetUp = (Mathf.PerlinNoise(mSeed, mElapsedTime * mFrequency) * 2 - 1) * magFade;

        position += camera.transform.right * offsetRight;
        position += camera.transform.up * offsetUp;

        return true;
    }
}

public class FCameraShakeEntryImpulse : FCameraShakeEntry
{
    protected float mDuration;
    protected float mElapsedTime;
    protected Vector3 mScaledDirection;

    public FCameraShakeEntryImpulse(float duration, Vector3 scaledDirection)
    {
        mDuration = duration;
        mScaledDirection = scaledDirection;
    }

    public override bool Update(Camera camera, float deltaTime, ref Vector3 position)
    {
        mElapsedTime += deltaTime;
        if (mElapsedTime > mDuration)
        {
            return false;
        }

        float t = Mathf.Clamp(mElapsedTime / mDuration, 0.0f, 1.0f);
        float overallOffsetDamping = 0.0f;
        if (t < 0.5f)
        {
            overallOffsetDamping = GoEaseQuadratic.EaseOut(t, 0.0f, 1.0f, 0.5f);
        }
        else
        {
            overallOffsetDamping = 1.0f - GoEaseQuadratic.EaseIn(t - 0.5f, 0.0f, 1.0f, 0.5f);
        }
        Vector3 tempOffset = overallOffsetDamping * mScaledDirection;

        position += tempOffset;

        return true;
    }
}

public class FCameraShake : MonoBehaviour
{
    protected Camera mCamera;

    protected Vector3 mOffset = Vector3.zero;

    protected HashSet<FCameraShakeEntry> mEntries = new HashSet<FCameraShakeEntry>();

    protected List<FCameraShakeEntry> mEntriesToRemove = new List<FCameraShakeEntry>();

    public void Start()
    {
        mCamera = GetComponent<Camera>();
    }

    public void Update()
    {
        mOffset = Vector3.zero;
        float dt = Time.deltaTime;

        foreach (FCameraShakeEntry entry in mEntries)
        {
            bool valid = entry.Update(mCamera, dt, ref mOffset);
            if (!valid)
            {
                mEntriesToRemove.Add(entry);
            }
        }

        foreach (FCameraShakeEntry entry in mEntriesToRemove)
        {
            mEntries.Remove(entry);
        }
        mEntriesToRemove.Clear();
    }

    public void StartShakePerlin(Vector3 position, float duration, float frequency, float magnitude)
    {
        float fade, pan;
        ComputeScreenSpaceFadePan(position, out fade, out pan);

        if (fade < FMath.Epsilon)
        {
            return;
        }

        FCameraShakeEntry entry = new FCameraShakeEntryPerlin(duration, frequency, fade * magnitude);
        mEntries.Add(entry);
    }

    public void StartShakeImpulse(Vector3 position, float duration, Vector3 scaledDirection)
    {
        float fade, pan;
        ComputeScreenSpaceFadePan(position, out fade, out pan);

        if (fade < FMath.Epsilon)
        {
            return;
        }

        FCameraShakeEntry entry = new FCameraShakeEntryImpulse(duration, fade * scaledDirection);
        mEntries.Add(entry);
    }

    public void OnPreCull()
    {
        Camera camera = GetComponent<Camera>();
        if (camera == null)
        {
            return;
        }

        StartCoroutine(DoOffset(camera));
    }

    public System.Collections.IEnumerator DoOffset(Camera camera)
    {
        camera.transform.position += mOffset;
        yield return new WaitForEndOfFrame();
        camera.transform.position -= mOffset;
    }

    protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan)
    {
        fade = 1.0f;
        pan = 0.0f;
        if (mCamera == null)
        {
            mCamera = GetComponent<Camera>();
        }
        Vector3 realCoords = FUtil.WorldToCenteredViewportPoint(mCamera, pos);
        float edge = Mathf.Max(Mathf.Abs(realCoords.x), Mathf.Abs(realCoords.y));

        fade = Mathf.Clamp((1.25f - edge) / 0.75f, 0.0f, 1.0f);

        pan = realCoords.x * 0.75f;
    }
}

public static class FCameraShakeHelpers
{
    public static void ShakePerlin(this Camera camera, float duration, float frequency, float magnitude)
    {
        ShakePerlin(camera, camera.transform.position + Vector3.forward, duration, frequency, magnitude);
    }

    public static void ShakePerlin(this Camera camera, Vector3 position, float duration, float frequency, float magnitude)
    {
        FCameraShake shake = FUtil.GetOrCreateComponent<FCameraShake>(camera.gameObject);
        shake.StartShakePerlin(position, duration, frequency, magnitude);
    }

    public static void ShakeImpulse(this Camera camera, float duration, Vector3 scaledDirection)
    {
        ShakeImpulse(camera, camera.transform.position + Vector3.forward, duration, scaledDirection);
    }

    public static void ShakeImpulse(this Camera camera, Vector3 position, float duration, Vector3 scaledDirection)
    {
        FCameraShake shake = FUtil.GetOrCreateComponent<FCameraShake>(camera.gameObject);
        shake.StartShakeImpulse(position, duration, scaledDirection);
    }
}
