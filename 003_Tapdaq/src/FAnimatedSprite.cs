/// <summary>
/// An animated sprite, using an FSpriteAnim to drive animation internally.
/// </summary>
public class FAnimatedSprite : FSlicedSprite
{
    /// <summary>
    /// The animation's time.
    /// </summary>
    protected float mTime;

    /// <summary>
    /// The internal animation.
    /// </summary>
    protected FSpriteAnim mAnim;

    /// <summary>
    /// The last update's time.
    /// </summary>
    protected float mLastUpdateTime = -1.0f;

    /// <summary>
    /// Animated sprite constructor for subclasses.
    /// </summary>
    protected FAnimatedSprite()
    {
    }

    /// <summary>
    /// Animated sprite constructor.
    /// </summary>
    /// <param name="animName">The name of the animation.</param>
    /// <param name="startTime">Where to start the animation at.</param>
    /// <param name="borderLeft">The left border, in screenspace pixels.</param>
    /// <param name="borderTop">The top border, in screenspace pixels.</param>
    /// <param name="borderRight">The right border, in screenspace pixels.</param>
    /// <param name="borderBottom">The bottom border, in screenspace pixels.</param>
    public FAnimatedSprite(string animName, float startTime = 0.0f, float borderLeft = -1.0f, float borderTop = -1.0f, float borderRight = -1.0f, float borderBottom = -1.0f)
        : base()
    {
        // Does all the setup through SetAnim, so the first frame's element is applied during
        // construction.
        SetAnim(animName, startTime, borderLeft, borderTop, borderRight, borderBottom);
    }

    /// <summary>
    /// Gets or sets the animation.
    /// </summary>
    public FSpriteAnim Anim
    {
        get
        {
            return mAnim;
        }

        set
        {
            mAnim = value;
            // Only swaps the animation; mTime keeps its value and the matching frame is chosen on
            // the next update.
            HandleElementChanged();
        }
    }

    /// <summary>
    /// Sets the animation and moves its time to the start time.
    /// </summary>
    /// <param name="animName">The name of the animation.</param>
    /// <param name="startTime">Where to start the animation at.</param>
    /// <param name="borderLeft">The left border, in screenspace pixels.</param>
    /// <param name="borderTop">The top border, in screenspace pixels.</param>
    /// <param name="borderRight">The right border, in screenspace pixels.</param>
    /// <param name="borderBottom">The bottom border, in screenspace pixels.</param>
    public void SetAnim(string animName, float startTime = 0.0f, float borderLeft = -1.0f, float borderTop = -1.0f, float borderRight = -1.0f, float borderBottom = -1.0f)
    {
        // An unknown name leaves mAnim null, so the current sprite stays and HandleUpdate stops
        // changing frames.
        mAnim = Futile.SpriteAnimManager.GetAnim(animName);
        if (mAnim != null)
        {
            // The frame for startTime is applied at once, so the sprite is correct before the
            // first update.
            mTime = startTime;
            FSpriteAnimFrame frame = mAnim.GetFrameForTime(mTime);
            SetSprite(frame.Element, borderLeft, borderTop, borderRight, borderBottom);
        }
    }

    #region internal methods

    /// <summary>
    /// Called when this or one of its parent nodes is added to the stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Registers the per-frame update that advances mTime and swaps frames.
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    /// <summary>
    /// Main update loop. Drives the animation as necesssary.
    /// </summary>
    protected override void HandleUpdate()
    {
        // Uses scaled Time.time, so setting Time.timeScale to zero freezes the animation.
        float updateTime = UnityEngine.Time.time;
        // The -1 sentinel makes the first update only record the time: a first update at 12.0
        // leaves mTime at startTime, and a second at 12.016 adds 0.016.
        if (mLastUpdateTime >= 0.0f)
        {
            float updateTimeDiff = updateTime - mLastUpdateTime;

            mTime += updateTimeDiff;
        }
        mLastUpdateTime = updateTime;

        if (mAnim != null)
        {
            FSpriteAnimFrame frame = mAnim.GetFrameForTime(mTime);
            // The sprite is reset only when the frame's element differs, and it keeps the current
            // border values.
            if (frame.Element != mElement)
            {
                SetSprite(frame.Element, mBorderLeft, mBorderTop, mBorderRight, mBorderBottom);
            }
        }

        base.HandleUpdate();
    }
    #endregion
}
