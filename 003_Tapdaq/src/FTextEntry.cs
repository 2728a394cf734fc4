using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This node is a text entry field.
/// </summary>
public class FTextEntry : FDimNode
{
	public enum Modes
	{
		None,
		Alphanumeric,
		Alpha,
		Numeric
	}

	protected Modes mMode = Modes.Alphanumeric;

	protected FLabel mTextDisplay;  // Show the text to the user

	protected FUICollider mCollider;  // Where we are touchy, in local coords.

	protected FSprite mCursor;    // A fake cursor.

	protected bool mEditing;
	
	protected string mTextString = string.Empty; // The actual string we've been input.
	protected string mWaitingString = string.Empty;

	protected readonly int cMaxInputLength;

	public FKeyboardOptions KeyboardOptions;

	protected FNode.Sides mDefaultJustificationX = FNode.Sides.CenterX;

	protected Color mTextColor = Color.white;

	protected float mCursorWidth = 16.0f;

	protected Vector2 mCursorOffset = new Vector2(32.0f, 0.0f);

	protected bool mNeedsEscaped = true;
	
	public FTextEntry( string name, 
	                  string font,
	                  float fontSize,
	                  HorizSide justificationX,
	                  VertSide justificationY,
	                  int maxInputLength,
	                  bool allowWrap=false,
						bool needsEscaped=true) : base(name)
	{
		cMaxInputLength = maxInputLength;
		
		WantsFocus = true;
		ClipToExtents = true;
		
        mTextDisplay = new FLabel(font, string.Empty, fontSize, false, false, false);
        mTextDisplay.SetParent(this, false);
        mTextDisplay.Color = mTextColor;
        mTextDisplay.Wrap = allowWrap;
        mTextDisplay.UsesMarkup = false;
        
        // Select the label to use to justify left, center, or right (align not avail as a constructor)
		if (justificationX == HorizSide.Left)
		{
			mDefaultJustificationX = FNode.Sides.Left;
		}
		else if (justificationX == HorizSide.Right)
		{
			mDefaultJustificationX = FNode.Sides.Right;
		}
		else
		{
			mDefaultJustificationX = FNode.Sides.CenterX;
		}
		
		mTextDisplay.JustificationX = mDefaultJustificationX;
		
		if (justificationY == VertSide.Top)
		{
			mTextDisplay.JustificationY = FNode.Sides.Top;
		}
		else if (justificationY == VertSide.Bottom)
		{
			mTextDisplay.JustificationY = FNode.Sides.Bottom;
		}
		else
		{
			mTextDisplay.JustificationY = FNode.Sides.CenterY;
		}
		
		mNeedsEscaped = needsEscaped;

        mTextDisplay.ExpandToFill(this, -mCursorWidth * 2.0f, 0);

        mCollider = new FUICollider(this.Name + "_Collider", false);
        mCollider.SetParent(this, false);
        mCollider.ExpandToFill(this, 0.0f, 0.0f);

        mCollider.AddSignalPress( HandleColliderPress );

		KeyboardOptions.KeyboardType = TouchScreenKeyboardType.Default;
		KeyboardOptions.Autocorrect = true;

        if (!Futile.OnSmallScreen)
        {
            // If we're on the desktop lets make this thinner
            mCursorWidth = 3.0f;
        }
        
        mCursor = new FSprite( "WhiteSquare.png");
        mCursor.SetParent(this, false);
        mCursor.Color = mTextColor;
        mCursor.DockInside(this, InnerDock.Center, mCursorWidth, fontSize, mCursorOffset);

		FEntityActionSequence tblinkCursor = new FEntityActionSequence(
			new FEntityActionTweenPropertyToColor(0.3f, "Color", Color.grey, GoEaseType.Linear),
			new FEntityActionTweenPropertyToColor(0.3f, "Color", Color.white, GoEaseType.Linear)
		);
        mCursor.AddAction( new FEntityActionRepeat(-1, tblinkCursor) );

        this.SyncDisplay();
	}
	
	// Can be overwritten just like our own HandleAddedToStage.  Useful for initializing things that might respond to signals.
	public override void HandleAddedToStage()
	{
		this.SyncDisplay();
		base.HandleAddedToStage();
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
		Futile.Instance.AddSignalUpdate(this.HandleUpdate);
	}
	
	// We need to remove our signal update, Futile is only setup to pay attention to this when the node is on stage
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
	}
	
	protected event Action<FNode, string> mHandleAppKeyboardFinished;
	public void AddHandleAppKeyboardFinished(Action<FNode, string> d) { mHandleAppKeyboardFinished -= d; mHandleAppKeyboardFinished += d; }

	protected override void HandleUpdate () {
		base.HandleUpdate();
	}
	
	public void SetWiatingMessage(string msg)
	{
		mWaitingString = msg;
	}

	
	public void SetSecure(bool which)
	{
		this.KeyboardOptions.Secure = which;
	}
	
	public void SetKeyboardType(TouchScreenKeyboardType newType)
	{
		this.KeyboardOptions.KeyboardType = newType;
	}

	public void SetKeyboardMultiLine(bool multiline)
	{
		this.KeyboardOptions.Multiline = multiline;
	}

	public void SetKeyboardAutocorrect(bool autocorrect)
	{
		this.KeyboardOptions.Autocorrect = autocorrect;
	}

	protected void SyncDisplay()
	{
		string theText = mTextString;

		if (KeyboardOptions.Secure)
		{
			int theLength = mTextString.Length;
			
			char[] theChars = new char[theLength];
			
			for ( int index = 0; index < theLength; index++ )
			{
				theChars[index] = '*';
			}
			
			theText = new string(theChars);
		}

		if (string.IsNullOrEmpty(theText) && !string.IsNullOrEmpty(mWaitingString))
		{
			mTextDisplay.Text = mWaitingString;
			mTextDisplay.Color = FUtil.FromHex(this.Color, "5f5f5f");
		}
		else
		{
			mTextDisplay.Color = mTextColor;
			mTextDisplay.Text = theText;
		}

		// Decide if we want to shove the text to the right for local alignment or set it back to the default
		float theTextWidth = 0.0f;
		
		if (mTextDisplay.HasConstraints() && mTextDisplay.Text != null && mTextDisplay.Text != "")
		{
			theTextWidth = mTextDisplay.TextWidth;
		}
		
		if (theTextWidth > Mathf.Epsilon && theTextWidth + mCursorWidth + mCursorOffset.x > this.Width)
		{
			mTextDisplay.JustificationX = FLabel.Sides.Right;
		}
		else
		{
			mTextDisplay.JustificationX = mDefaultJustificationX;
		}

		if (!mEditing)
		{
			mCursor.Visible = false;
		}
        else
        {
            Vector2 offset = new Vector2(0, 0);
            if (Futile.OnSmallScreen)
            {
                offset.x = 6;
            }

            mCursor.Position = string.IsNullOrEmpty(mTextString) ? mTextDisplay.DefaultCursorPosition : mTextDisplay.CursorPosition + offset;
        }

		this.MarkDirtyRecursive();
	}

	public void SetText( string text, bool escaped = false )
	{
		if(escaped)
			text = FCoreUtil.UnEscapeXML( text );

		text = FCoreUtil.StripEmoji( text );

		if ( text.Length > cMaxInputLength ) 
		{
			text = text.Substring( 0, cMaxInputLength );
		}
		
		mTextString = text;

		this.SyncDisplay();
	}

	protected bool ProcessDelete()
	{
		if (mTextString.Length > 0)
		{
			mTextString = mTextString.Remove(mTextString.Length - 1);
			return true;
		}
		
		return false;
	}
	
	protected bool ProcessAdd( char letter )
	{
		if ( mTextString.Length < cMaxInputLength )
		{
			mTextString += letter;
			return true;
		}
		
		return false;
	}

	public override void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
	{
        if(e == null) 
			return;

		// don't accept anything if we're not "focused"
		if ( !Futile.IsFocusNode( this ) ) return;
		
		// Don't bother processing anything if we aren't currently editing our string
		if ( !mEditing) return;

		bool consumed = e.Consume(this);
		if ( consumed  ) {
           bool dirty = this.ProcessCharacter( e.Character );
           if (dirty) {
				this.SyncDisplay();
           }
		}

	}

	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
        if(e == null)
            return;
		// don't accept anything if we're not "focused"
		if ( !Futile.IsFocusNode( this ) ) return;
		
		// Don't bother processing anything if we aren't currently editing our string
		if ( !mEditing) return;

		// if delete:
		if ( e.ConsumeMatchingKeyEvent(  this, KeyCode.Delete, EventModifiers.FunctionKey, true, false ) ) {

			bool dirty = this.ProcessDelete();
			if (dirty)
				this.SyncDisplay();

			return;
		}
		
		// if backspace:
		if ( e.ConsumeMatchingKeyEvent( this, KeyCode.Backspace, EventModifiers.FunctionKey, true, false ) ) 
		{
			bool dirty = this.ProcessDelete();
			if (dirty)
				this.SyncDisplay();

			return;
		}
	}

	public override void HandleKeyInput(  string input  ) 
	{
		// Don't bother processing anything if we aren't currently editing our string
		if ( ! mEditing ) return;
	
        bool dirty = false;

		input = FCoreUtil.StripEmoji( input );

		if (TouchScreenKeyboard.visible)
		{
			mTextString = string.Empty;
			dirty = true;
		}

        for ( var i =0; i<input.Length; i++ ) {
            var result = this.ProcessCharacter( input[i] );
            if (result)
                dirty = true;
        }
		if (dirty)
			this.SyncDisplay();
	}

    private bool ProcessCharacter(char c)
    {
		bool didProcess = false;
		
        //if illegal character, don't add to our string
        if (c == '`')
        {
            didProcess = false;
        }
        //handle newline
        else if (c == '\n') // Through Unity, a return comes back as '\n', no separate keycode.
        {
            didProcess = false;
        }
        else if (c == '\r') // Backup in case this is what actually comes through
        {
            didProcess = false;
        }
        else if (c == '\t')
        {
            didProcess = false;
        }
        else if (c == '\v')
        {
            didProcess = false;
        }
        else if (c == '\x1b') // this is what the back key on the phone is. (27)
        {
            didProcess = false;
        }
        else if (c == '\x7f') // mac delete character (127)
        {
            didProcess = ProcessDelete();
        }
        else if (c == '\b') //1.5.1 - Unity iPhone Jump - backspace now comes through as 8. 
        {
			didProcess = ProcessDelete();
        }
        else
        {
			didProcess = ProcessAdd( c );
        }

		return didProcess;
    }
	
	public void SetEditing( bool v)
	{
		mEditing = v;
		
		mCursor.Visible = mEditing;
	}
	
	public virtual void HandleColliderPress( FUICollider collider, FTouch touch )
	{
        // Make this into the focus
        Futile.SetFocusNode(this);

        if(Futile.Instance.OpenAppKeyboard == null)
            return;

		Futile.Instance.OpenAppKeyboard( delegate(bool didFinish, string text)
		{
			if (didFinish)
			{
				SetText(text);
				if (mHandleAppKeyboardFinished != null)
					mHandleAppKeyboardFinished(this, this.Text);
				return;
			}
		}, KeyboardOptions, mTextString, string.Empty);
	}
	
	public override void OnGetFocus()
	{
		base.OnGetFocus();
		
		SetEditing(true);
		
		this.SyncDisplay();
	}
	
	public override void OnLoseFocus()
	{
		SetEditing(false);
		
		base.OnLoseFocus();
	}

	public string EscapedText
	{
		get
		{
			return FCoreUtil.EscapeXML(mTextString);
		}
	}

	public string Text
	{
		get
		{
			return mNeedsEscaped ? EscapedText : mTextString;
		}
	}

	public bool IsEditing
	{
		get
		{
			return mEditing;
		}
	}
}
