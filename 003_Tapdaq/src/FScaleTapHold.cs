/*
 * Animates its object's scale from its Start scale toward Scale times it, holds at the end for
 * HoldTime seconds, then snaps back and repeats in the same direction, using unscaled time. With
 * FadeOut set, the sprite material's alpha falls from 1 to 0 as the scale nears its target and
 * stays at 0 during the hold.
 */
using UnityEngine;

public class FScaleTapHold : MonoBehaviour
{
    public float ScaleSpeed;
    public float Scale;
    public float HoldTime;

    protected Vector3 mBaseScale;
    protected float mMinScale;
    protected float mMaxScale;
    protected float mCurrentScale;

    protected bool mIncrease;
    protected float mHoldTimer;

    public bool FadeOut;
    protected SpriteRenderer mSpriteRenderer;
    protected float mCurrentAlpha;


    // Use this for initialization
    public void Start()
    {
        mBaseScale = gameObject.transform.localScale;

        mCurrentScale = 1.0f;

        if (Scale > 1.0f)
        {
            mIncrease = true;
            mMinScale = 1.0f;
            mMaxScale = Scale;
        }
        else
        {
            mIncrease = false;
            mMinScale = Scale;
            mMaxScale = 1.0f;
        }

        mHoldTimer = 0.0f;

        if (FadeOut)
        {
            mSpriteRenderer = GetComponent<SpriteRenderer>();
        }

        mCurrentAlpha = 1.0f;
    }

    // Update is called once per frame
    void Update()
    {
        // During the hold nothing changes. When the timer runs out, the scale jumps back to its
        // starting end and the step below runs in the same frame.
        if (mHoldTimer > 0.0f)
        {
            mHoldTimer -= Time.unscaledDeltaTime;
            if (mHoldTimer > 0.0f)
                return;

            mHoldTimer = 0.0f;
            if (mIncrease)
            {
                mCurrentScale = mMinScale;
            }
            else
            {
                mCurrentScale = mMaxScale;
            }

            mCurrentAlpha = 1.0f;
        }

        float alpha = 0.0f;

        if (mIncrease)
        {
            mCurrentScale += Time.unscaledDeltaTime * ScaleSpeed;

            if (mCurrentScale >= mMaxScale)
            {
                mCurrentScale = mMaxScale;
                mHoldTimer = HoldTime;
                alpha = 1.0f;
            }
            else
            {
                // Progress fraction: with Scale 2 and a current scale of 1.5, alpha is 1 - 0.5/1 =
                // 0.5, so the sprite is drawn at alpha 0.5.
                alpha = 1.0f - (mMaxScale - mCurrentScale) / (mMaxScale - mMinScale);
            }
        }
        else
        {
            mCurrentScale -= Time.unscaledDeltaTime * ScaleSpeed;
            if (mCurrentScale <= mMinScale)
            {
                mCurrentScale = mMinScale;
                mHoldTimer = HoldTime;
                alpha = 1.0f;
            }
            else
            {
                alpha = 1.0f - (mCurrentScale - mMinScale) / (mMaxScale - mMinScale);
            }
        }

        Vector3 scale = mCurrentScale * mBaseScale;
        gameObject.transform.localScale = scale;

        if (FadeOut && mSpriteRenderer != null)
        {
            // Reading .material gives this renderer its own material instance, so the fade does
            // not affect other objects that share the material.
            Color materialColor = mSpriteRenderer.material.color;
            materialColor.a = 1f - alpha;
            mSpriteRenderer.material.color = materialColor;
        }
    }
}
