/*
 * Animates a label's number toward a goal value at a constant rate, like a rolling score counter.
 * SetNumber picks a direction and a velocity that closes the gap in the requested time. Each
 * HandleUpdate adds velocity times the unscaled frame time, snaps to the goal through Stop once
 * the number reaches or passes it, and rewrites the text through SyncNumber. SyncNumber inserts
 * the number into FormatValues at NumberFormatPosition and formats it with FormatString, or shows
 * it in millions when TruncateHighValue applies.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIPinballText : FLabel
{
    public enum Modes
    {
        None,
        Pause,
        Up,
        Down
    }

    public float MinimumVelocityUp = 10.0f;
    public float MinimumVelocityDown = -10.0f;

    public bool TruncateHighValue;

    protected float mRealNumber;
    protected float mGoalNumber;
    protected float mVelocity;
    protected float mTimeTaken;

    protected string mFormatString;
    protected bool mFormatStringDirty;

    protected object[] mFormatValueArray;

    public FUIPinballText(string name, string fontName, string text, float pointSize) : base(name, fontName, text, pointSize, true, true, false)
    {
        this.InitPinball();
    }

    public Modes Mode { get; set; }

    public bool Done
    {
        get { return this.Mode == Modes.None; }
    }

    public bool Paused { get; set; }

    public string FormatString
    {
        get { return this.mFormatString; }
        set
        {
            this.mFormatString = value;
            // Marks the format as changed, so the next SetNumber with an unchanged value still
            // rebuilds the text.
            this.mFormatStringDirty = true;
        }
    }

    public List<object> FormatValues { get; set; }

    /// <summary>
    /// Must lie between 0 and FormatValues.Count, since the number is inserted at this index with
    /// List.Insert.
    /// </summary>
    public int NumberFormatPosition { get; set; }

    protected void InitPinball()
    {
        this.mRealNumber = 0.0f;
        this.mGoalNumber = 0.0f;
        this.Paused = false;
        this.Text = "0";
        this.mFormatString = "{0:0}";
        this.mFormatStringDirty = false;
        this.NumberFormatPosition = 0;
        this.FormatValues = new List<object>();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (this.Mode == Modes.None)
        {
            return;
        }

        if (this.Paused)
        {
            return;
        }

        // Uses unscaled time, so the count keeps running when the game's time scale is slowed or
        // paused.
        this.mTimeTaken += Time.unscaledDeltaTime;

        float num = this.mVelocity * Time.unscaledDeltaTime;
        this.mRealNumber += num;

        // Stop snaps to the goal, so a frame that overshoots never shows a value past it.
        if (this.Mode == Modes.Up)
        {
            if (this.mRealNumber >= this.mGoalNumber)
            {
                this.Stop();
            }
        }
        else
        {
            if (this.mRealNumber <= this.mGoalNumber)
            {
                this.Stop();
            }
        }

        this.SyncNumber();
    }

    protected void SyncNumber()
    {
        this.mFormatStringDirty = false;

        // 2,500,000 shows as 2.500M; values up to 1,000,000 use the normal format.
        if (this.TruncateHighValue && this.mRealNumber > 1000000)
        {
            this.Text = string.Format("{0:0.000}", this.mRealNumber / 1000000) + "M";
        }
        else
        {
            if (!string.IsNullOrEmpty(this.FormatString))
            {
                this.mFormatValueArray = null;

                if (this.mFormatValueArray == null)
                {
                    // The number becomes format argument NumberFormatPosition: with position 0,
                    // the default {0:0} format prints it rounded to a whole number.
                    List<object> l = new List<object>(this.FormatValues);
                    l.Insert(this.NumberFormatPosition, this.mRealNumber);
                    this.mFormatValueArray = l.ToArray();
                }
                else
                {
                    this.mFormatValueArray[this.NumberFormatPosition] = this.mRealNumber;
                }

                this.Text = FLoc.FormatRaw(this.FormatString, this.mFormatValueArray);
            }
            else
            {
                this.Text = this.mRealNumber.ToString();
            }
        }
    }

    protected void Stop()
    {
        this.Mode = Modes.None;
        this.mVelocity = 0;
        this.mRealNumber = this.mGoalNumber;
    }

    /// <summary>
    /// Adds to the goal, not to the number on screen, so quick successive calls add up: while
    /// showing 40 on the way to 100, adding 50 makes the goal 150.
    /// </summary>
    public void AddNumber(float v, float length, bool immediate, string soundSet)
    {
        this.SetNumber(v + this.mGoalNumber, length, immediate, soundSet);
    }

    public void SetNumber(float n, float length = 1f, bool immediate = false, string soundSet = "")
    {
        // Jumps straight to the value when asked to, when the length is too short to animate, or
        // when only the format changed and the value is effectively the same.
        if (immediate || length < FMath.Epsilon || (this.mFormatStringDirty && Mathf.Abs(n - this.mRealNumber) < FUtil.Epsilon))
        {
            this.mGoalNumber = n;
            this.Stop();
            this.SyncNumber();
            return;
        }

        Modes prevMode = this.Mode;

        this.mGoalNumber = n;

        if (this.mGoalNumber > this.mRealNumber)
        {
            this.Mode = Modes.Up;

            if (!string.IsNullOrEmpty(soundSet))
            {
                FApp.SoundManager.PlaySoundSet(soundSet);
            }
        }
        else if (this.mGoalNumber < this.mRealNumber)
        {
            this.Mode = Modes.Down;

            if (!string.IsNullOrEmpty(soundSet))
            {
                FApp.SoundManager.PlaySoundSet(soundSet);
            }
        }
        else
        {
            this.Mode = Modes.None;
        }

        switch (this.Mode)
        {
            case Modes.None:
                this.mVelocity = 0.0f;
                break;
            case Modes.Up:
            case Modes.Down:
                // The time taken restarts only when the direction changes, so retargeting in the
                // same direction keeps counting.
                if (this.Mode != prevMode)
                {
                    this.mTimeTaken = 0;
                }

                // The rate that closes the gap in length seconds: going from 0 to 100 over 2 gives
                // 50 per second; it is negative when counting down.
                this.mVelocity = (this.mGoalNumber - this.mRealNumber) / length;
                break;
        }
    }

    public void Finish()
    {
        this.Stop();
    }
}
