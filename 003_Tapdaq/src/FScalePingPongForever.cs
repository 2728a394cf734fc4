/*
 * Pulses its object's scale between 1 and Scale times the scale it had at Start, reversing at each
 * end. It is driven by unscaled time, so it keeps moving while the time scale is zero.
 */
using UnityEngine;

public class FScalePingPongForever : MonoBehaviour 
{
    public float ScaleSpeed;
    public float Scale;

    protected Vector3 mBaseScale;
    protected float mMinScale;
    protected float mMaxScale;
    protected float mCurrentScale;

    protected bool mIncrease;

    // Use this for initialization
    public void Start()
    {
        mBaseScale = gameObject.transform.localScale;

        mCurrentScale = 1.0f;

        // Scale above 1 starts growing from 1; otherwise the object starts shrinking from 1 toward
        // Scale. With ScaleSpeed 2 and Scale 1.5, one half-cycle takes 0.25 s.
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
    }

    // Update is called once per frame
    void Update()
    {
        if (mIncrease)
        {
            mCurrentScale += Time.unscaledDeltaTime * ScaleSpeed;

            if (mCurrentScale >= mMaxScale)
            {
                mCurrentScale = mMaxScale;
                mIncrease = !mIncrease;
            }
        }
        else
        {
            mCurrentScale -= Time.unscaledDeltaTime * ScaleSpeed;
            if (mCurrentScale <= mMinScale)
            {
                mCurrentScale = mMinScale;
                mIncrease = !mIncrease;
            }
        }

        Vector3 scale = mCurrentScale * mBaseScale;
        gameObject.transform.localScale = scale;
    }
}
