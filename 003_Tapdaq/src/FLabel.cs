using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

using Debug = UnityEngine.Debug;

public class FLabel : FNode
{
	protected const float cPointSizeIncrement = 2.0f;
	
	protected bool mUsesMarkup = true;

	// these are the base object not the facade that is used for access
	protected FFont mBaseFont;
	protected FFont mFallBackFont;
	protected bool mMaxFallBackReached = false;
	protected string mFontStyleName;
	
	protected string mRawText;
	protected System.Xml.XmlDocument mMarkupDoc; // this will be null until the first time it is needed
	
	protected List<FTextSpan> mSpans = new List<FTextSpan>();
	
	protected List<FLetterQuadLine> mLetterQuadLines;

	protected bool mMeshIsDirty;
	
	protected FNode.Sides mJustificationX = FNode.Sides.CenterX;
	protected FNode.Sides mJustificationY = FNode.Sides.CenterY;

	protected Vector2 mLocalScale;  // usually set by the bitmap font this label uses
	
	protected FMatrix mLocalConcatenatedMatrix;
	
	protected float mLineHeightDelta;
	protected float mLetterSpacingDelta;
	
	protected bool mDoesTextNeedUpdate;
	protected bool mDoesLocalPositionNeedUpdate;
	protected bool mDoesJustificationNeedUpdate;
	protected bool mDoSpansNeedUpdate;

	protected bool mShrinkToFitContainer = true;
	protected bool mConvertToEllipses = true;
    protected bool mClampToFontPointSize = true;

	protected float mDesiredPtSize = -1.0f;
	protected float mMinimumPointSize = -1.0f;
    protected bool mTryExpand = true;

	
	protected bool mClipX;
	protected bool mClipY;
	
	protected Rect mTextRect;

	protected FTextParams mTextParams;

	// rendering crap, keep or toss?
	protected FShader mShader; // gotten either from mResourceWorld or from mFont
	
	protected int mTotalNumberOfFacetsNeeded;
	
	// New stuff related to dynamic fonts
    protected int mDynamicFontSize = 32;
    protected FontStyle mDynamicFontStyle = FontStyle.Normal;
	
	const float cDynamicFontMinimumPointSize = 6.0f;
	protected bool mIsDynamic;
	
	private Action CreateTextQuadsFunc = null;

	protected Vector2 mCursorPosition = Vector2.zero;
	protected FLabelGeomCache mGeomCache = new FLabelGeomCache();

	protected Vector2 mDefaultCursorPosition = Vector2.zero;
	
	protected float mWrapScale = 1.0f;

	private bool mFailureToGetChar = false;
	
	protected List<FRenderLayer> mLastRenderLayers = new List<FRenderLayer>();

	public FLabel(string name, string fontStyleName, string text, float pointSize, bool shrinkToFitContainer = true, bool usesMarkup = true, bool convertToEllipses=false) : this(name, fontStyleName, text, new FTextParams(), pointSize, shrinkToFitContainer, usesMarkup, convertToEllipses)
	{
	}
	
	public FLabel(string fontStyleName, string text, float pointSize, bool shrinkToFitContainer=true, bool usesMarkup = true, bool convertToEllipses=false) :this(String.Empty, fontStyleName, text, new FTextParams(), pointSize, shrinkToFitContainer, usesMarkup, convertToEllipses)
	{
	}
	
	protected FLabel(string name, string fontStyleName, string text, FTextParams textParams, float pointSize, bool shrinkToFitContainer = true, bool usesMarkup = true, bool convertToEllipses=false) : base(name)
	{
		aTuneVisualAdjustments = Vector4.zero;
		mUsesMarkup = usesMarkup;
	
		mShrinkToFitContainer = shrinkToFitContainer;
		mConvertToEllipses = convertToEllipses;
		
		if (mShrinkToFitContainer) mConvertToEllipses = false;
		
		mLocalScale = Vector2.one;
		mLocalConcatenatedMatrix = new FMatrix();
		
		Color = Color.white;
		
		mTextParams = textParams;
		
		Text = text;
		
		SetFont(fontStyleName, pointSize);
		
		UpdateShader();
	}

    public Vector2 DefaultCursorPosition { get { UpdateJustification(); return mDefaultCursorPosition; } }
    public Vector2 CursorPosition { get { return mCursorPosition; } }
	
	public float MinPointSize
	{
		get{ return mMinimumPointSize; }
		set
		{
			if(mMinimumPointSize != value) 
			{
				mMinimumPointSize = value;
				ResetText();
			}
		}
	}

	
	public bool UsesMarkup
	{
		get { return mUsesMarkup; }
		set 
		{
			if(mUsesMarkup != value) 
			{
				mUsesMarkup = value;
	
				Invalidate();
			}
		}
	}
	
	public FontStyle Style
	{
		get {return mDynamicFontStyle; }
		set 
		{ 
			if(mDynamicFontStyle != value) 
			{
				mDynamicFontStyle = value;
				Invalidate();
			}
		}
	}
	
	public virtual string Text
	{
		get { return mRawText; }
		set
		{
			if(mRawText != value)
			{
				mRawText = value;
				mMarkupDoc = null;
				
				mDoSpansNeedUpdate = true;
				Invalidate();
				MarkDirtyRecursive();
				mDoesJustificationNeedUpdate = true;
			}
		}
	}
	
	// change the justification of the label from the default center
	public FNode.Sides JustificationX
	{
		get { return mJustificationX; }
		set
		{
			if(mJustificationX != value) 
			{
				mJustificationX = value;
				mDoesJustificationNeedUpdate = true;
				
			}
		}
	}
	
	// change the justification of the label from the default center
	public FNode.Sides JustificationY
	{
		get { return mJustificationY; }
		set
		{
			if(mJustificationY != value) 
			{
				mJustificationY = value;
				mDoesJustificationNeedUpdate = true;
			}
		}
	}

	// change the scale of the label from the default the font sets
	// this usually matches the font's image's resource scale
	public virtual Vector2 LocalScale
	{
		get { return mLocalScale; }
		set
		{
			if(mLocalScale != value) 
			{
				mLocalScale = value;
				MatrixIsDirty = true;
			}
		}
	}
	
	// get the facade of the font, either from the node if it's there or the original if not
	public FFont Font 
	{ 
		get
		{
			return mBaseFont;
		}
	}
	
	// return the current visible width of the label
	public float TextWidth
	{
		get 
		{
			if (mDoesTextNeedUpdate) CreateTextQuads();
			
			return mTextRect.width * ScaleX * mLocalScale.x;
		}
	}
	
	public float TextHeight
	{
		get 
		{
			if (mDoesTextNeedUpdate) CreateTextQuads();
			
			return mTextRect.height * ScaleY * mLocalScale.y;
		}
	}
	
	public FTextParams TextParams 
	{
		get { return mTextParams; }
		set { mTextParams = value; }	
	}
	
	public bool Wrap
	{
		get { return mTextParams.Wrap; }
		set 
		{ 
			if(mTextParams.Wrap != value) 
			{
				mTextParams.Wrap = value;
				Invalidate();
			}
		}
	}
	
	public float ClipWidth
	{
		get { return mTextParams.ClipWidth; }
		set 
		{ 
			if(mTextParams.ClipWidth != value) 
			{
				mTextParams.ClipWidth = value;
				Invalidate();
			}
		}
	}
		
	public int WrapAddSpaces
	{
		get { return mTextParams.WrapAddSpaces; }
		set 
		{
			if(mTextParams.WrapAddSpaces != value) 
			{
				mTextParams.WrapAddSpaces = value;
				Invalidate();
			}
		}
	}
	
	public bool ClipX
	{
		get { return mClipX; }
		set 
		{ 
			if(mClipX != value) 
			{
				mClipX = value;
				Invalidate();
			}
		}
	}
	
	public bool ClipY
	{
		get { return mClipY; }
		set 
		{ 
			if(mClipY != value) 
			{
				mClipY = value;
				Invalidate();
			}
		}
	}
	
	public override Color Color
	{
		get { return mColor; }
		set 
		{ 
			if(mColor != value)
			{
				Invalidate();
				mColor = value;
				
				AlphaIsDirty = true;
				mDoSpansNeedUpdate = true; // Need to update because we put the color into the mSpans.  Could put it into the quads instead.
			}
		}
	}
	
	public float PointSize 
	{
		get 
		{ 
			if (mBaseFont.mIsDynamic)
				return mDynamicFontSize;
			
			return mLocalScale.x * mBaseFont.PointSize;
		}
	}

	public void SetPointSize(float value)
    {
        var unchangedPointSize = (value == this.PointSize);

        float scaleMultiplier = 1.0f;

        if (null == mBaseFont || !mBaseFont.mIsDynamic)
            mBaseFont = Futile.AtlasManager.GetFontWithStyleAndSize(mFontStyleName, Mathf.RoundToInt(value));

        if (null != mBaseFont && mBaseFont.mIsDynamic)
            mDynamicFontSize = (int)Mathf.Max(cDynamicFontMinimumPointSize, value);
        
        if(mClampToFontPointSize) 
        {
                 mLocalScale.Set(scaleMultiplier, scaleMultiplier);
                 mWrapScale = 1.0f;
                
                 if (mIsDynamic)
                 {
                     mDynamicFontSize = ClampDynamicFontSize((int)mDynamicFontSize);
                 }
        
        } else { 
                 float scaleFactor = 1.0f / mBaseFont.PointSize;
                 mLocalScale.x = value * scaleFactor;
                 mLocalScale.y = value * scaleFactor;
                
                 mWrapScale = mLocalScale.x / scaleMultiplier;
        }

        if (0 > mDesiredPtSize)
        {
            mDesiredPtSize = value;
        }
        if (unchangedPointSize) return;

        Invalidate();
    }

	public void SetFont(string fontStyleName, float pointSize, bool allowAutoDynamic=true)
	{
        if (mFontStyleName == fontStyleName && Mathf.Abs(mDesiredPtSize - pointSize) < Mathf.Epsilon) return;

		bool useDynamicFonts = FConfigCore.DynamicFonts;
		bool useHybridDynamic = FConfigCore.HybridDynamicFonts;

        if (allowAutoDynamic)
        {
            if (FFont.cConvertBitmapFontsToDynamicFontsWhenPossible && useHybridDynamic)
            {
                fontStyleName = FFont.ConvertToDynamicFontHybridList(fontStyleName);
            }
            else if (FFont.cConvertBitmapFontsToDynamicFontsWhenPossible && useDynamicFonts)
            {
                fontStyleName = FFont.ConvertToDynamicFont(fontStyleName);
            }
        }
        var useSpriteFonts = !useDynamicFonts;
		if (useSpriteFonts)
		{
			fontStyleName = FFont.ConvertToDynamicFontToSpriteFont(fontStyleName);
		}

		mFontStyleName = fontStyleName;	
        if (FFont.DynamicFonts.ContainsKey(fontStyleName))
        {
            mIsDynamic = true;
			mBaseFont = FFont.DynamicFonts[fontStyleName];
			mMinimumPointSize = cDynamicFontMinimumPointSize;
            mDesiredPtSize = pointSize;
            mDynamicFontSize = (int)pointSize;
			SetPointSize(pointSize);
			
			mDynamicFontStyle = FontStyle.Normal;

			Font.mDFontLabels.Add(new WeakReference(this));

			CreateTextQuadsFunc = CreateTextQuadsDynamic;
            mIsDynamic = true;
        }
        else
        {
            FFontStyle fontStyle = Futile.AtlasManager.GetFontStyle(mFontStyleName);

            if(null != fontStyle) {
					mMinimumPointSize = fontStyle.SmallestPointSize;
			}

            if (null == fontStyle) // If we couldn't find it, fallback to default.
		    { 
				string defaultStyleName = "DefaultStyle";
				mFontStyleName = defaultStyleName;						
				fontStyle = Futile.AtlasManager.GetFontStyle(mFontStyleName);
					
				//If it exists lets check the the style loaded its style.
				if(null != fontStyle) {
					mMinimumPointSize = fontStyle.SmallestPointSize;
				}
			}
			
			mDesiredPtSize = pointSize;            //For when ClampToFontSize is set false.
			
			float scaleMultiplier = 1.0f;
			
			mBaseFont = Futile.AtlasManager.GetBaseFontWithStyleAndSize(mFontStyleName, Mathf.RoundToInt(pointSize), out scaleMultiplier);
				
			SetPointSize(pointSize);
				
			CreateTextQuadsFunc = CreateTextQuadsInternal;
            mIsDynamic = false;
        }
        UpdateShader();
	}
		
	public void ShrinkToFitContainer(bool which)
	{
		if (mShrinkToFitContainer != which)
		{
			mShrinkToFitContainer = which;
			
			if (mShrinkToFitContainer) mConvertToEllipses = false;
	
			ResetText();
		}	
	}

	public void ConvertToEllipses(bool which)
	{
		if (mConvertToEllipses != which && !mShrinkToFitContainer)
		{
			mConvertToEllipses = which;

			ResetText();
		}	
	}
    public void ClampToFontPointSize(bool clamp)
    {
        if (mClampToFontPointSize != clamp)
        {
            mClampToFontPointSize = clamp;
            ResetText();
        }
    }
    protected void ResetText()
	{
		SetPointSize(mDesiredPtSize);
		mTryExpand = true;
		Invalidate();
		MarkDirtyRecursive();
	}

	public void ShrinkToFitTests()
	{
	}
	
	// mark our label as needing updating
	// NOTE: this tends to be more costly in labels than in something like a sprite. Use with discretion depending on how often the label is actually likely to change.
	public override void Invalidate() 
	{
		mDoesTextNeedUpdate = true;
		mDoesJustificationNeedUpdate = true;
		
		mMeshIsDirty = true;
		
		mGeomCache.IsDirty = true;
		
		mInValidationCounter = 5;//make 5 updates
		
		if( FConfigCore.LessLabelInv )
		{
			mInValidationCounter = 2;	
		}
	}
	
	public override void DelayedDispose()
	{
		base.DelayedDispose();

		ReleaseShader();
		ReleaseQuadData();
	}
	
	protected virtual void UpdateShader()
	{
		mShader = Font != null ? Font.FontShader: FShader.DefaultShader;
	}
	
	protected void ReleaseShader()
	{
		mShader = null;
	}
	
	private void DoTextUpdate()
	{
		if (mDoSpansNeedUpdate)
		{
			if (mUsesMarkup)
			{
				if(mMarkupDoc != null)
                    mSpans=FTextBuilder.GetSpansFromMarkup(mMarkupDoc, mBaseFont, Color);
                else 
				    mSpans=FTextBuilder.GetSpansFromMarkup(mRawText, mBaseFont, Color, out mMarkupDoc);
			}
			else // if we don't want to use markup, we just set it to a new span
			{
                mSpans.Clear();

				FTextSpanString spanString = new FTextSpanString();
				spanString.Text = mRawText;
				spanString.Font = mBaseFont;
				spanString.Color = Color;
                spanString.PointSize = mDesiredPtSize;
				mSpans.Add(spanString);
			}
			
			mDoSpansNeedUpdate = false;
		}
		
		mDoesTextNeedUpdate = false;
    }

	void GetShrinkWrapSettings(out bool allowShrink, out float wrapScale)
    {
        allowShrink = false;
        wrapScale = 1.0f;

        Rect extents = Extents;

        if (mShrinkToFitContainer && extents.width > 0 && extents.height > 0)
        {
            float decPointSize;
            if (CanDecPointSize(out decPointSize))
            {
                allowShrink = true;
            }
            wrapScale = mWrapScale;
        }
    }

	private void ReleaseQuadData()
	{
        if (!FConfigCore.PoolFLetterQuad)
        {
            return;
        }

		if (mLetterQuadLines != null)
		{
			for(int i = 0; i < mLetterQuadLines.Count; ++i)
			{
				FLetterQuadLine quadLine = mLetterQuadLines[i];
				quadLine.ReleaseData(mIsDynamic);
			}

			mLetterQuadLines.Clear();
		}
	}

	protected void CreateTextQuadsInternal()
	{
		// at the end of do spans update mDoesTextNeedUpdate = false;
		if (mDoesTextNeedUpdate)
			DoTextUpdate();

		if (mBaseFont != null && mSpans.Count > 0)
		{
            bool allowShrink;
            float wrapScale;
            GetShrinkWrapSettings(out allowShrink, out wrapScale);
			
            int oldNumberOfFacets = mTotalNumberOfFacetsNeeded;

            if ((Wrap || mConvertToEllipses) && mTextParams.ClipWidth <= 0)
            {
                // Set clip width to controlling rect if we're wrapping/ellipting, and doing so before the container has been sized.
                mTextParams.ClipWidth = Extents.width;
            }

			ReleaseQuadData();

			bool localFailure;
			mLetterQuadLines = FTextBuilder.GetQuadInfoForText(mSpans, mTextParams, allowShrink, wrapScale, mConvertToEllipses, mBaseFont, out localFailure, mMaxFallBackReached, 24, FontStyle.Normal);

			// Sometimes the font doesn't have the chars needed to make the text. Here we find another font that has the needed chars, then fallback to the system font if we can't find anything. 
			mTotalNumberOfFacetsNeeded = 0;
			
			if (mLetterQuadLines == null)
			{
				ProcessFontFailure(mSpans);

				mTotalNumberOfFacetsNeeded = 0;
				// if we failed to build anything it will need another try
				mFailureToGetChar = true;
				return;
			}
			
			for(int i = mLetterQuadLines.Count , init = 0; init < i; init++)
			{
				mTotalNumberOfFacetsNeeded += mLetterQuadLines[init].GetTotalQuadCount();
			}

			if(mOnStage && mTotalNumberOfFacetsNeeded != oldNumberOfFacets)
			{
				mStage.HandleFacetsChanged();
			}

            UpdateLocalPosition();
        }
		else
		{
			ClearQuads();
		}
	}

	public void ClearQuads()
	{
		ReleaseQuadData();
		
		mLetterQuadLines = null;
		mTotalNumberOfFacetsNeeded = 0;
	}

	public void CreateTextQuadsDynamic()
	{
		// Determine shrink-wrapping parameters
		bool allowShrink;
		float wrapScale;
		GetShrinkWrapSettings(out allowShrink, out wrapScale);
		
		// Rebuild text, if necessary.
		if (mDoesTextNeedUpdate)
			DoTextUpdate();
		
		// Prepare to update
		int oldNumberOfFacets = mTotalNumberOfFacetsNeeded;
		
		// Clip and wrap, if necessary
		if ((Wrap || mConvertToEllipses) && mTextParams.ClipWidth <= 0)
		{
			// Set clip width to controlling rect if we're wrapping/ellipting, and doing so before the container has been sized.
			mTextParams.ClipWidth = Extents.width;
		}
		
		// Release the old quad data	
		ReleaseQuadData();
		
		// Get new quad data
		bool localFailure;
		mLetterQuadLines = FTextBuilder.GetQuadInfoForText(mSpans, mTextParams, allowShrink, wrapScale, mConvertToEllipses, mBaseFont, out localFailure, mMaxFallBackReached, mDynamicFontSize, mDynamicFontStyle);
		
		// Sometimes the font doesn't have the chars needed to make the text. Here we find another font that has the needed chars, then fallback to the system font if we can't find anything. 
		if (mLetterQuadLines == null)
		{
			ProcessFontFailure(mSpans);

			mTotalNumberOfFacetsNeeded = 0;
			// if we failed to build anything it will need another try
			mFailureToGetChar = true;
			return;
		}
		
		// Assign results, update layers
		mTotalNumberOfFacetsNeeded = 0;
		
		for (int i = 0, iap = mLetterQuadLines.Count; i < iap; i++)
		{
			mTotalNumberOfFacetsNeeded += mLetterQuadLines[i].GetTotalQuadCount();
		}
		
		if (mOnStage && mTotalNumberOfFacetsNeeded != oldNumberOfFacets)
		{
			mStage.HandleFacetsChanged();
		}
		
		// Update local position
		UpdateLocalPosition();
	}

	private void ProcessFontFailure(List<FTextSpan> spans)
	{
		FFont fontForTest = mBaseFont;

		if(mFallBackFont != null) 
		{
			fontForTest = mFallBackFont;
		}

		// 1. Find the first missing char so we can find a font that has something we need.
		bool hasMissingChar = false;

		string missingCharString = String.Empty;

		for(int i = 0; i < spans.Count; ++i) 
		{
			FTextSpanString currentSpan = spans[i] as FTextSpanString;

			if(null != currentSpan && fontForTest.HasMissingChars(currentSpan.Text)) {
				hasMissingChar = true;
				missingCharString = currentSpan.Text;
				break;
			}
		}

		// 2. See whether we can find a font that has the char.
		if(hasMissingChar) {
			bool maxFallbackUsed;
			var fallback = FFont.GetFallBackFont(fontForTest, mFontStyleName, missingCharString, out maxFallbackUsed);
			SetFont(fallback, PointSize, false);

			mFallBackFont= mBaseFont;
			mMaxFallBackReached = maxFallbackUsed;
		} 
	}

	private void DoShrinkToFitLoop()
	{

	}

	public void ForceUpdateUVs()
	{
		if (mIsDynamic)
		{
			CreateTextQuads();
			PopulateRenderLayerDirect();
		}
	}
	
	public void CreateTextQuads()
	{
		if (string.IsNullOrEmpty(mRawText))
		{
			ClearQuads();
			mSpans.Clear();
			mDoesTextNeedUpdate = false;
		}
		else
		{
            CreateTextQuadsFunc();

		    if (mFailureToGetChar) return;
				
            Rect extents = Extents;

		    if (DebugMe)
		    {
		    }

            if (mShrinkToFitContainer && extents.width > 0 && extents.height > 0)
            {
                const int maxAttempts = 10;
                for (int pass=0; pass < maxAttempts; ++pass) // fixed number of passes to avoid hanging
		        {
			        if (mTryExpand)
			        {
				        if (TextWidth < Extents.width * 0.9f || TextHeight < Extents.height * 0.9f)
				        {
					        if (IncPointSize())
					        {
						        CreateTextQuadsFunc();
					        }
					        else
					        {
						        mTryExpand = false;
					        }

					        if (mFailureToGetChar) return;
					        continue;
				        }
			        }

			        if (TextWidth - Extents.width > 3.0f || TextHeight - Extents.height > 3.0f)
			        {
				        mTryExpand = false;
				        if (DecPointSize())
				        {
					        CreateTextQuadsFunc();
				        }
				        else
				        {
					        break; // point size didnt decrement. exit!
				        }
			        }
			        else
			        {
				        break; // text fit, no need to shrink more. exit!
			        }
			
			        if (mFailureToGetChar) return;
		        }
            }
        }
	}

    protected override void UpdateLocalMatrix()
	{
		mLocalConcatenatedMatrix.PreScale(mLocalScale.x, mLocalScale.y, mConcatenatedMatrix);
	}
	
	
	protected int GetQuadLineCount()
	{
		return mLetterQuadLines != null ? mLetterQuadLines.Count : 0;
	}

	public void UpdateLocalPosition()
	{
		mDoesLocalPositionNeedUpdate = false;
		
		int numberOfLines = GetQuadLineCount();
		if (numberOfLines > 0)
		{
			float minX = Single.MaxValue;
			float maxX = Single.MinValue;
			
			float minY = Single.MaxValue;
			float maxY = Single.MinValue;
			
			for(int i = 0; i < numberOfLines; ++i)
			{
				minY = Math.Min(mLetterQuadLines[i].Bounds.yMin, minY);
				maxY = Math.Max(mLetterQuadLines[i].Bounds.yMax, maxY);
			}
			
			float offsetY = GetOffsetForJustificationY(minY, maxY);
			
			for(int j = 0; j < numberOfLines; ++j)
			{
				FLetterQuadLine letterLine = mLetterQuadLines[j];
				if (DebugMe)
				{
					string log4dbg = string.Empty;
					if (letterLine.LetterQuadGroups.Count > 0 && letterLine.LetterQuadGroups[0].Quads.Count > 0)
					{
						FLetterQuad q = letterLine.LetterQuadGroups[0].Quads[0];
						log4dbg = q.rect.ToString();
					}
				}
				
				float offsetX = GetOffsetForJustificationX(letterLine.Bounds.width);
				
				minX = Math.Min(offsetX, minX);
				maxX = Math.Max(offsetX + letterLine.Bounds.width, maxX);
				
				letterLine.CalculateVectors(offsetX, offsetY, ScaleX * mLocalScale.x);
				
				if (j == numberOfLines - 1)
				{
					mCursorPosition.x = (offsetX + letterLine.Bounds.width) * Futile.ResourceScaleInverse;
					mCursorPosition.y = (letterLine.Bounds.center.y + offsetY) * Futile.ResourceScaleInverse;
				}
			}
			
			mTextRect.x = minX;
			mTextRect.y = minY + offsetY;
			
			mTextRect.width = maxX - minX;
			mTextRect.height = maxY - minY;
			
			mMeshIsDirty = true;
		}
		else
		{
			mTextRect.Set(0, 0, 0, 0);
			mMeshIsDirty = true;
            mCursorPosition = mDefaultCursorPosition;
		}
	}
	
	protected float GetOffsetForJustificationX(float lineWidth)
	{
		float offsetX = 0;
		
		switch(mJustificationX)
		{
			case FNode.Sides.Left:
				offsetX = (-0.5f * Extents.width) + Mathf.Round(-lineWidth * 0f);
				break;
			case FNode.Sides.Right:
				offsetX = (0.5f * Extents.width) + Mathf.Round(-lineWidth * 1f);
				break;
			case FNode.Sides.CenterX:
				offsetX = Mathf.Round(-lineWidth * 0.5f);
				break;
		}
		
		return offsetX;
	}
	
	protected float GetOffsetForJustificationY(float minY, float maxY)
	{
		float offsetY = 0;
		switch(mJustificationY)
		{
			case FNode.Sides.Top:
				offsetY = Mathf.Round((0.5f * Extents.height) - (minY + ( maxY - minY) * 1f) + 1f * mBaseFont.VerticalCenteringOffset);
				break;
			case FNode.Sides.Bottom:
				offsetY = Mathf.Round(-0.5f * Extents.height - (minY + ( maxY - minY) * 0f) + 0f * mBaseFont.VerticalCenteringOffset);
				break;
			case FNode.Sides.CenterY:
				offsetY =Mathf.Round( -(minY + ( maxY - minY) * 0.5f) + (0.5f * mBaseFont.VerticalCenteringOffset));
				break;
		}
		
		return offsetY;
	}
	
	public void UpdateJustification()
	{
		mDoesJustificationNeedUpdate = false;
		
		Rect extents = Extents;

        if (mClipX)
        {
            mTextParams.ClipWidth = 1.0f / (ScaleX * mLocalScale.x) * extents.width;
        }

        if (mClipY)
        {
            mTextParams.ClipHeight = 1.0f / (ScaleY * mLocalScale.y) * extents.height;
        }
        
		mDoesLocalPositionNeedUpdate = true;

		float offsetY = GetOffsetForJustificationY(-PointSize, 0);
		float offsetX = GetOffsetForJustificationX(1);
        mDefaultCursorPosition = new Vector2((offsetX + 1) * Futile.ResourceScaleInverse, (-PointSize/2 + offsetY) * Futile.ResourceScaleInverse);
	}

	
	public override void RedrawPrep(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if( mInValidationCounter > 0)
		{
			if(DebugMe)
			{	
			}
			mInValidationCounter--;
			mDoesTextNeedUpdate = true;
		}


        if (aTuneVisualAdjustments != aTuneVisualAdjustmentsLast)
        {
            aTuneVisualAdjustmentsLast = aTuneVisualAdjustments;
            mDoesTextNeedUpdate = true;
        }
		
		if(mFailureToGetChar) {
			if(Parent != null) {
			}
			mDoesTextNeedUpdate = true;
			mFailureToGetChar = false;
		}
		
		if (mShader == null) 
		{ 
			UpdateShader(); 
		}
    
        if ( mDoesTextNeedUpdate || FStage.HackDirtyQuads )
        {
            if (null != Font && Font.mIsDynamic)
            {
                Font.WrappedRequestCharactersInTexture(Text, mDynamicFontSize, mDynamicFontStyle);
            }
         
            CreateTextQuads();
            mMeshIsDirty = true;
        }
		
		if(shouldForceDirty && wasMatrixDirty && UseRootMotion )
		{
			
		}
		else if (shouldForceDirty || wasAlphaDirty)
		{
			mMeshIsDirty = true;
		}
		
		if(wasMatrixDirty) 
		{
			if(UseRootMotion) {
				RootPositionDirty = true; // For an image/sprite we can just change the root position.
			} else {
				mMeshIsDirty = true; 
			}
		}
		
		if (mDoesJustificationNeedUpdate)
		{
			UpdateJustification();
		}
		
		if(mDoesLocalPositionNeedUpdate)
		{
			UpdateLocalPosition();
		}
	}
	
	// we conditionally redraw the label depending on whether it's dirty
	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if(wasMatrixDirty)
        {
			if(UseRootMotion) {
				RootPositionDirty = true; // For an image/sprite we can just change the root position.
			} else {
				mMeshIsDirty = true; 
			}
		}
		
		Vector3 curRoot = CalcRootPosition();
		
        // If we are using root motion see if we need to update our facets (due to the root change).
		if(UseRootMotion && mLastRenderLayers != null && mLastRenderLayers.Count > 0 && mLastRenderLayers[0] != null)
        {
			for(int i = 0; i < mLastRenderLayers.Count; ++i) {
                if (mLastRenderLayers[i] == null)
                    continue;
				int frameNumber = Futile.RenderCounter;
				if( mLastRenderLayers[i].mRenderLayerTracking.Count > 1 && mLastRenderLayers[i].RootMotionPosition != curRoot) {
					mMeshIsDirty = true;
				} 
				mLastRenderLayers[i].LastFrameAccessed = frameNumber;
			}
		}

        // We need to update our facets if we no longer line up with what is on the screen (like what happens after a major alpha change).
		if(mConcatenatedAlpha != mLastConcatAlpha) {
            mMeshIsDirty = true;
		}

        // Always set if we have no ratioed (or live) render layers this can happen when our stage size changes and we make a new buffer render layer
		if(mRenderLayerTracking != null && mRenderLayerTracking.Count == 0) {
		    mRenderLayerDirty = true;
		}

        // Store the current position so we can use it.
		mLastRootMotionPosition = curRoot;
		
        // If we are dirty update the facets
        // Note: Kinda backwards logic here but we check if we need a re-render last since it is expensive we also keep track of the flag
        // because we also need to check all of our children.        
		if(mMeshIsDirty || mRenderLayerDirty || (mLastRenderLayers != null && mLastRenderLayers.Count > 0 && mLastRenderLayers[0].NeedsRerender()))
        {
            // Clear the flag.
            mRenderLayerDirty = false;

			// Update root position
			if(UseRootMotion) {
				RootPositionDirty = true;
				curRoot = CalcRootPosition();
			}
			
            // Do all the recalculation.
			PopulateRenderLayer();

			// Set the root initial position 
			RootInitialPosSet = true;
			RootMotionUpdateFMatrix.Identity(); // Zero it out
			if(UseRootMotion) {
				for(int i = 0; i < mLastRenderLayers.Count; ++i)
				{
					var rl = mLastRenderLayers[i];
					rl.UpdateLayerMeshIfNeeded();
				}
			}
		} else {
		    // This is the case were we aren't setting any of the mesh data (since it hasn't changed) but the renderer still needs
		    // to know the new camera info (since it may have just moved (alpha change does not trigger this since it does not change
		    // the root motion)
		    for(int j=0;j<mLastRenderLayers.Count;++j) {
		         mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayers[j]);
		    }
		}
		
		// Root motion
		if(UseRootMotion && RootInitialPosSet && mLastRenderLayers.Count > 0) {
			// Check centering
			FMatrix curMatrixValue = GetMatrixForRootMotion(); // Local offsets should have been offset (Hopefully) here becaue we cleared out the old values.
			
			bool changedAMatrixFlag = false;
			curRoot = CalcRootPosition();
				
			// For Loop 
			if(! RootMotionUpdateFMatrix.SameTranslation(curMatrixValue)) {
				for(int i = 0; i < mLastRenderLayers.Count; ++i) {
					
					var rl = mLastRenderLayers[i];
					rl.SetRootPosition(curRoot);				
				}
				
				changedAMatrixFlag = true;
			}
			
			// See if our cache info has changed 
			if(! RootMotionUpdateFMatrix.SameScaleRotation(curMatrixValue)) {
				Vector3 finalScale = CalcRootScale();
				float finalRot = CalcRootRotation();
				if( finalRot != 0.0f ) finalRot = 57.29578f * finalRot;
				
				// for loop
				for(int i = 0; i < mLastRenderLayers.Count; ++i) {
					FRenderLayer rl = mLastRenderLayers[i];
					rl.SetRootScale(finalScale);
					rl.SetRootRotation(finalRot); // Unused unless Billboarding is enabled.
				}
				changedAMatrixFlag = true;
			}
			if(changedAMatrixFlag) {
                RootMotionUpdateFMatrix = curMatrixValue.Clone();
			}
            
			RootPositionDirty = false; // Many ways to get flipped so just flip it off at the end because we should have handled it properly above.
		}
		
		mLastRootMotionPosition = curRoot;
	}

	protected override GameObject Make3DInternal(F3DTracker tracker) {
		RecycleCounter = 0;
		tempRenderLayers.Clear();
		mLabelMaking3D = true; 
		PopulateRenderLayer();
		mLabelMaking3D = false;
		for(int i = 0; i < tempRenderLayers.Count; ++i) {
			var item = tempRenderLayers[i];
			var go = item.GetRenderGO();
			
			item.BakeMesh3D();
			
			MeshFilter mft = FUtil.GetOrCreateComponent<MeshFilter>(go);
			
			mft.mesh = item.GetMesh();

			go.SetActive(true);
			tracker.AddRenderLayer(go, item);
		}
		return null;
	}
	
	private bool mLabelMaking3D;

    /// <summary>
    /// Start collecting data for the label.
    /// 
    /// NOTE: If we need better performance for some reason we don't give up tracking its render layer.
    /// Also note that we don't change the verticies until the root position changes (big saving).
    /// </summary>
 	public override void PopulateRenderLayer()
	{
        if (String.IsNullOrEmpty(mRawText))
        {
            prevLayers.Clear();
            prevLayers.AddRange(mLastRenderLayers);
            mLastRenderLayers.Clear();
            ClearRenderLayerTracking(false);
            for (int i = 0; i < prevLayers.Count; ++i)
            {
                LabelBookKeepingPostPass(prevLayers[i]);
            }
        }

        if (!mOnStage || mTotalNumberOfFacetsNeeded <= 0 || mBaseFont == null || mBaseFont.element == null)
            return;

        FFutilePerfCounters.FLabel_PRLI++;

		if (FConfigCore.LabelGeomCache) {
			if (mGeomCache.IsDirty) {
				UpdateGeomCache();
			}
			PopulateFromGeomCache();
		} else {
	        PopulateRenderLayerDirect();
		}

		mLastConcatAlpha = mConcatenatedAlpha;
        base.PopulateRenderLayer();
    }

    // gather necessary mesh data, must already have a langth-of-print quad list and font from which to get data
	protected void PopulateRenderLayerDirect()
	{
		float pointSizeRatio = PointSize/48f; // May only be for text scale mesh as well?
		Vector2 globalAdj = Vector2.zero;
		float outlineScale = 1f;
		float outlineExpand = 1f;
		if (null == Font || null == prevLayers || null == mLastRenderLayers) {
            if (null != mLastRenderLayers && null != mRenderLayerTracking) {
                mLastRenderLayers.Clear();
                ClearRenderLayerTracking(false);
            }
				return;
        }

        if (Font.mIsDynamic)
        {
            Vector4 adjustments;
			if(!Font.TryGetVisualAdjustmentsBySize(PointSize, out adjustments))
				adjustments = Font.mDynamicOffsetAdjustment;
			
			if(aTuneVisualAdjustments != new Vector4(0f, 0f, 0f, 0f))
			{
				if(aTuneVisualAdjustments.w <= 0)
					aTuneVisualAdjustments = adjustments;
				
				adjustments = aTuneVisualAdjustments;
			}
			
			outlineScale = adjustments.z;
			outlineExpand = adjustments.w;
			
            globalAdj = (.020833333333333334f * new Vector2(adjustments.x, adjustments.y)) * pointSizeRatio;
        }

        prevLayers.Clear();
        prevLayers.AddRange(mLastRenderLayers);
		mLastRenderLayers.Clear();
		ClearRenderLayerTracking(false);

		// If we don't have a font or quads where just done because we are not dirty.
		if(!mOnStage || mTotalNumberOfFacetsNeeded <= 0 || mBaseFont == null || mBaseFont.element == null) return;
		
		mMeshIsDirty = false;

		Vector4 additiveTintColor = ConcatenatedAdditiveTintColor;
		Color concatenatedColor = mParent != null ? (mParent.ConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha)) : new Color(1.0f, 1.0f, 1.0f, mConcatenatedAlpha);
		
		float edge = 3f*outlineScale*outlineExpand; // Text Scale Mesh has extra space around its quad to compensate for interpolation
		
        // 0,3 /--| 2,3
	    //    /  /
        // 0,1 |  | 2,1
        //     |--/ 2,0
        // 0,0
		Vector3 A = new Vector3((-edge), (edge), 0);
		Vector3 B = new Vector3((edge), (edge), 0);
		Vector3 C = new Vector3((edge), (-edge), 0);
		Vector3 D = new Vector3((-edge), (-edge), 0);

		Vector3 mRootMotionCenteringOffset = Vector3.zero;
		Vector2 mRootMotionInitialScale = Vector2.one;
		float mRootMotionInitialRotation = 0.0f;
		if(UseRootMotion) {
			mRootMotionCenteringOffset = GetRootCenteringOffset();
			Vector3 tmp = GetRootInitialScale();
			mRootMotionInitialScale = new Vector2(tmp.x, tmp.y); 
			mRootMotionInitialRotation = GetRootInitialRotation();
			RootMotionLastRenderCentering = mRootMotionCenteringOffset;
			RootMotionLastRenderScale = mRootMotionInitialScale;
			RootMotionBakedRotation = mRootMotionInitialRotation;
		}
		
		for (int i = 0, len = GetQuadLineCount(); i < len; i++) // for each line...
		{
			FLetterQuadLine letterLine = mLetterQuadLines[i];
            if (null == letterLine)
            {
                return;
            }

			for (int k = 0; k < letterLine.LetterQuadGroups.Count; k++) // for each atlas used by this line...
			{
				FLetterQuadGroup quadGroup = letterLine.LetterQuadGroups[k];
				List<FLetterQuad> quadsValues = quadGroup.Quads;//let's us pretend Dictionary is ordered.
				if (null == quadGroup || null == quadsValues)
                {
                    return;
                }
				int quadsCount = quadsValues.Count;
				if (quadsCount <= 0) continue; // No quads, continue to the next quad group (next "atlas" or "pages");
				Color quadColor = concatenatedColor * (Color)quadGroup.Color;

                FRenderLayerSpriteAtlas layer;
                if(!mLabelMaking3D) {
				    mStage.Renderer.GetRenderLayerSpriteAtlas(out layer, NoRenderLayerSharing,
							                              	quadGroup.Atlas, quadGroup.Shader, 
				                                              quadsCount, mIsDynamic, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);
				
                    mLastRenderLayers.Add(layer);
				    prevLayers.Remove(layer);
				    LabelBookKeepingPrePass(layer);
				    NewRLTracking(layer, layer.vertices.Count, layer.indexCount, (quadsCount * 2), (quadsCount * 4));
                } else {
                    mStage.Renderer.Get3DFacetRenderLayer(out layer, quadGroup.Atlas, quadGroup.Shader, quadsCount, mIsDynamic, RecycleRef, RecycleCounter); 
					RecycleCounter ++;
					tempRenderLayers.Add(layer);
                }

                if (UseRootMotion)
                {
                    layer.SetBakedOffsets(mRootMotionCenteringOffset, mRootMotionInitialScale, mRootMotionInitialRotation);
					// Ugly hack to prevent the effects of this layers getting affected by root motion.
					layer.TempClearRootPosition();
                }
                int vertexCounterForTriangles = layer.vertices.Count;// local 0-3


                bool somethingChanged = false;
                somethingChanged = layer.LogMaterialValue("_ShadowColor", Font.ShadowColor);
				somethingChanged |= layer.LogMaterialValue("_OutlineColor", Font.OutlineColor);
                
                Material mat = layer.GetSharedMaterial();
                if (mat != null)
                {
                    mat.SetColor("_ShadowColor", Font.ShadowColor);
                    mat.SetColor("_OutlineColor", Font.OutlineColor);
                    layer.HackSharedTexture(); // After setting Font Bleed it seems the main texture is lost.
                }
                else
                {
                    return;
                }

				List<Vector3> meshVertices = layer.vertices;
				List<Vector2> meshUVs = layer.uvs; // main texture
				List<Color> meshColors = layer.colors; // color
				List<Vector4> meshColors2 = layer.colors2;
				List<Vector2> meshUV2 = layer.uv2;
				List<Vector2> meshUV3 = layer.uv3;
				List<Vector4> meshUV4 = layer.uv4;

				if(mIsDynamic) {
                    if (meshVertices == null || meshUV2 == null || meshUV3 == null || meshUV4 == null)
                    {
                        return;
                    }
				}

				for (int j = 0; j < quadsCount; j++) // for each quad/glyph
				{
					FLetterQuad quad = quadsValues[j];
					if (null == quad || null == quad.charInfo)
					{
						return;
					}
					Vector2 currentAdj = Vector2.zero;
					currentAdj = new Vector2(globalAdj.x, globalAdj.y);
					bool isDynamicTextMesh = false;

					if (mIsDynamic && !quad.IsImage)
					{
						isDynamicTextMesh = true;
					}
					
					// apply arbitrary vertex rotation, if requested
					FMatrix renderMatrix = mLocalConcatenatedMatrix;

					if(quad.rotation != 0.0f) {
						renderMatrix = renderMatrix.Clone();
						FMatrix quadRotMatrix = new FMatrix();

						Vector2 origin = 0.5f * (quad.bottomLeft + quad.bottomRight);
						origin.y += quad.charInfo.offsetY; //Since Unity Always rotate around the center of the quad we are actually rotating the charInfo, which does not have its y offset yet. 
						quadRotMatrix.Translate(-origin);
						quadRotMatrix.Rotate(quad.rotation);
						quadRotMatrix.Translate(origin);
						renderMatrix.ConcatOther(quadRotMatrix);
					}

					if (!isDynamicTextMesh)
					{
						meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.topLeft + currentAdj, 0f));
						meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.topRight + currentAdj, 0f));
						meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.bottomRight + currentAdj, 0f));
						meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.bottomLeft + currentAdj, 0f));
						
						meshUVs.Add(quad.uvTopLeft);
						meshUVs.Add(quad.uvTopRight);
						meshUVs.Add(quad.uvBottomRight);
						meshUVs.Add(quad.uvBottomLeft);
					}
					
					meshColors.Add(quadColor);
					meshColors.Add(quadColor);
					meshColors.Add(quadColor);
					meshColors.Add(quadColor);

					meshColors2.Add(additiveTintColor);
					meshColors2.Add(additiveTintColor);
					meshColors2.Add(additiveTintColor);
					meshColors2.Add(additiveTintColor);
					if (mIsDynamic && !quad.IsImage)
					{
						isDynamicTextMesh = true;
						
						float buffer = 0.0009f;
						float thisUvDistX =
							Mathf.Max(quad.uvTopLeft.x, quad.uvBottomRight.x) - Mathf.Min(quad.uvTopLeft.x, quad.uvBottomRight.x);
						buffer = buffer * thisUvDistX * 12.5f;
						Vector2 dynamicBuffer = new Vector2(Mathf.Min(quad.uvTopLeft.x, quad.uvBottomRight.x) - buffer,
						                                    Mathf.Min(quad.uvTopLeft.y, quad.uvBottomRight.y) - buffer);
						Vector2 dynamicInsetBuffer = new Vector2(Mathf.Max(quad.uvTopLeft.x, quad.uvBottomRight.x) + buffer,
						                                         Mathf.Max(quad.uvTopLeft.y, quad.uvBottomRight.y) + buffer);
						
						meshUV2.Add(dynamicBuffer);
						meshUV2.Add(dynamicBuffer);
						meshUV2.Add(dynamicBuffer);
						meshUV2.Add(dynamicBuffer);
						meshUV3.Add(dynamicInsetBuffer);
						meshUV3.Add(dynamicInsetBuffer);
						meshUV3.Add(dynamicInsetBuffer);
						meshUV3.Add(dynamicInsetBuffer);
						
						Vector4 currentPxArea = new Vector4(0f, 0f, 0f, 0f);
						
						Vector2 vectorX = quad.uvTopLeft - quad.uvTopRight;
						Vector2 vectorY = quad.uvTopRight - quad.uvBottomRight;
						vectorX.Normalize();
						vectorY.Normalize();
						
						currentPxArea.x = vectorX.x;
						currentPxArea.y = vectorX.y;
						currentPxArea.z = vectorY.x;
						currentPxArea.w = vectorY.y;
						if (!isDynamicTextMesh)
						{
						    meshUV4.Add(currentPxArea);
						    meshUV4.Add(currentPxArea);
						    meshUV4.Add(currentPxArea);
						    meshUV4.Add(currentPxArea);
						}
						if (isDynamicTextMesh)
						{
							meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.topLeft + currentAdj + (Vector2)A, 0f));
							meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.topRight + currentAdj + (Vector2)B, 0f));
							meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.bottomRight + currentAdj + (Vector2)C, 0f));
							meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(quad.bottomLeft + currentAdj + (Vector2)D, 0f));

                            var localUvsScaleRatioX = 1.0f;
                            var localUvsScaleRatioY = 1.0f;

                            var localQuadWidthUnits = quad.topRight.x - quad.topLeft.x;
                            var localQuadHeightUnits = quad.topRight.y - quad.bottomLeft.y;
                            if(localQuadWidthUnits != 0.0f) {
                                localUvsScaleRatioX = (quad.uvTopRight.x - quad.uvTopLeft.x) / localQuadWidthUnits;
                            }
                            if (localQuadHeightUnits != 0.0f)
                            {
                                localUvsScaleRatioY = (quad.uvTopRight.y -  quad.uvBottomLeft.y) / localQuadHeightUnits;
                            }

                            //signs of top and bottom match if not flipped...
                            var localSigns = quad.uvTopRight.y - quad.uvTopLeft.y;
							// sign of y at the top and bottom should be alike unless flipped.
							var flipScale = Mathf.Sign( localSigns );

							var flippedY = 1f; // if this isn't changed there is no change in what we will do.
							if(localUvsScaleRatioX > 0) {
								flippedY = Mathf.Abs(localUvsScaleRatioY/localUvsScaleRatioX);
							}
							
							if(flipScale == -1.0f && localQuadWidthUnits != 0.0f && localQuadHeightUnits != 0.0f) {
							    var tempY = Mathf.Abs(quad.uvTopRight.y - quad.uvTopLeft.y) / localQuadWidthUnits;
							    localUvsScaleRatioY = tempY;
							
							    var tempX = Mathf.Abs(quad.uvTopRight.x - quad.uvBottomRight.x) / localQuadHeightUnits;
							    localUvsScaleRatioX = tempX;
							
							    if(localUvsScaleRatioY > 0 && localUvsScaleRatioX > 0.0f) {
							        flippedY = Mathf.Abs(localUvsScaleRatioY/localUvsScaleRatioX);
							    }
							}							
							
							// vert stuff
														
							if(quad.charInfo.DynamicScaleMult != 0f) {
								currentPxArea *= 1.0f/quad.charInfo.DynamicScaleMult;
							}
							// This works perfect for PTSansExcellent at lots of font sizes. (e) for uv2, (uv3 and uv4 used in the shader) 
							currentPxArea *= quad.charInfo.mFont.mOutlineMult*outlineExpand;
							
                            meshUV4.Add(currentPxArea);
                            meshUV4.Add(currentPxArea);
                            meshUV4.Add(currentPxArea);
                            meshUV4.Add(currentPxArea);

							
							Vector2 uvAvg = (quad.uvTopLeft + quad.uvTopRight + quad.uvBottomRight + quad.uvBottomLeft) * 0.25f;

							// x flip
							Vector2 di = (quad.uvTopLeft - uvAvg);
							di.x = Mathf.Sign(di.x);
							di.y = Mathf.Sign(di.y) * flippedY;
							meshUVs.Add(quad.uvTopLeft + (di * edge * localUvsScaleRatioX) );
							
							di = (quad.uvTopRight - uvAvg);
							di.x = Mathf.Sign(di.x);
							di.y = Mathf.Sign(di.y) * flippedY;
							meshUVs.Add(quad.uvTopRight + (di * edge * localUvsScaleRatioX) );
							
							di = (quad.uvBottomRight - uvAvg);
							di.x = Mathf.Sign(di.x);
							di.y = Mathf.Sign(di.y) * flippedY;
							meshUVs.Add(quad.uvBottomRight + (di * edge * localUvsScaleRatioX) );
							
							di = (quad.uvBottomLeft - uvAvg);
							di.x = Mathf.Sign(di.x);
							di.y = Mathf.Sign(di.y) * flippedY;
							meshUVs.Add(quad.uvBottomLeft + (di * edge * localUvsScaleRatioX) );
						}
					}
				}
				layer.AddSimpleQuadList(vertexCounterForTriangles);
                layer.SetLayerMeshDirty();
			} // for $each atlas in letterLine.Count
		} // for $each letterLine (clump of letters) in quadLines
		base.PopulateRenderLayer();

        // Unlink any remaining layers that we don't need anymore.
        for (int k = 0; k < prevLayers.Count; ++k) // remove any remaining layers
        {
            LabelBookKeepingPostPass(prevLayers[k]);
        }
	}

    protected void PopulateFromGeomCache()
    {
        mMeshIsDirty = false;

        prevLayers.Clear();
        prevLayers.AddRange(mLastRenderLayers);
        mLastRenderLayers.Clear();
        ClearRenderLayerTracking(false);

		Vector3 mRootMotionCenteringOffset = Vector3.zero;
		if(UseRootMotion) {
			mRootMotionCenteringOffset = GetRootCenteringOffset();
		}

        foreach (var entry in mGeomCache.Entries)
        {
            FAtlas atlas = entry.Key.Item1;
            FShader shader = entry.Key.Item2;
			
			FLabelGeomCacheEntry cacheEntry = entry.Value;
			
  
            FRenderLayerSpriteAtlas layer;
            int quadsCount = cacheEntry.Vertices.Count/4;
            if(!mLabelMaking3D) {               					
                mStage.Renderer.GetRenderLayerSpriteAtlas(out layer, NoRenderLayerSharing,
                    atlas, shader, quadsCount, mIsDynamic, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);

                mLastRenderLayers.Add(layer);
                prevLayers.Remove(layer);
                LabelBookKeepingPrePass(layer);
                NewRLTracking(layer, layer.vertices.Count, layer.indexCount, (quadsCount * 2), (quadsCount * 4));
            } else {
                mStage.Renderer.Get3DFacetRenderLayer(out layer, atlas, shader, quadsCount, mIsDynamic, RecycleRef, RecycleCounter);   
				RecycleCounter ++;
				tempRenderLayers.Add(layer);
            }
            int vertexCounterForTriangles = layer.vertices.Count;// local 0-3

            bool somethingChanged = false;
            somethingChanged = layer.LogMaterialValue("_ShadowColor", Font.ShadowColor);
            somethingChanged |= layer.LogMaterialValue("_OutlineColor", Font.OutlineColor);

            Material mat = layer.GetSharedMaterial();

            
			// Blindly setting shadow outline, might be faster than checking. (unknown about second call).
			mat.SetColor("_ShadowColor", Font.ShadowColor);
			mat.SetColor("_OutlineColor", Font.OutlineColor);
			layer.HackSharedTexture(); // after setting font bleed it seems texture is lost - don't even know if we need it. (it was useful when this was in Staitc.cs).

			
			List<Vector3> meshVertices = layer.vertices;
			List<Vector2> meshUVs = layer.uvs; // main texture
			List<Color> meshColors = layer.colors; // color
			List<Vector4> meshColors2 = layer.colors2;
			List<Vector2> meshUV2 = layer.uv2;
			List<Vector2> meshUV3 = layer.uv3;
			List<Vector4> meshUV4 = layer.uv4;
			
			FMatrix renderMatrix = mLocalConcatenatedMatrix;
			for(int j=0;j<cacheEntry.Vertices.Count;++j) {
				meshVertices.Add(mRootMotionCenteringOffset + renderMatrix.GetVector3FromLocalVector2(cacheEntry.Vertices[j], 0.0f));
			}
			
			meshUVs.AddRange(cacheEntry.UVs);
			meshColors.AddRange(cacheEntry.Colors);
			meshColors2.AddRange(cacheEntry.Colors2);
			meshUV2.AddRange(cacheEntry.UV2);
			meshUV3.AddRange(cacheEntry.UV3);
			meshUV4.AddRange(cacheEntry.UV4);
			
			layer.AddSimpleQuadList(vertexCounterForTriangles);
        }
        // remove any remaining old layers for perf.
        for (int prevLen = prevLayers.Count, i = 0; i < prevLen; ++i)
        {
            LabelBookKeepingPostPass(prevLayers[i]);
        }
    }

    protected void LabelBookKeepingPrePass(FRenderLayer layer)
    {
        if (!layer.mBoundNodes.Contains(this))
            layer.mBoundNodes.Add(this);
    }

    protected void LabelBookKeepingPostPass(FRenderLayer layer)
    {
        // Let the layer know it is unbound.
        layer.mBoundNodes.Remove(this);
        // Then if no one is using the layer "release" it.
        if (0 == layer.mBoundNodes.Count)
        {
            mStage.Renderer.ReleaseLiveLayer(layer, false, false);
        }
    }

    protected void UpdateGeomCache()
    {
        mMeshIsDirty = false;
        mGeomCache.Clear();
    }
 
	public override void SelfResizeExtents()
	{
		// NOTE: Had to move conditions around to make sure pawns resize their background smoothly. (Note that this is a node method not label specific!
		if(HasConstraints()) 
		{
			if (CalculateExtents())
			{
				if (mShrinkToFitContainer)
				{
					SetPointSize(mDesiredPtSize);
					mTryExpand = true;
				}
				
				Rect newExtents = GetExtentsForSelfResizeOverload();
				Position = newExtents.center;
			}
		}
	}
	
	public void Justify(FNode.Sides jx, FNode.Sides jy = FNode.Sides.CenterY) // only used in FTextField
	{
		JustificationX = jx;
		JustificationY = jy;
	}
	
	public void ClipAndWrap(bool v) // only used in FTextField
	{
		ClipX = v;
		ClipY = v;
		Wrap = v;
		
		Invalidate();
	}

	
	protected bool CanIncPointSize(out float newPointSize)
	{
		newPointSize = -1.0f;

		float curPointSize = PointSize;
		if (curPointSize >= mDesiredPtSize - 0.1f)
		{
			return false;
		}

		if (mClampToFontPointSize)
		{
			int prevSize = Mathf.RoundToInt(curPointSize);
			int nextSize = Futile.AtlasManager.GetNextLargerPointSize(mFontStyleName, prevSize);
			if (nextSize < 0 || nextSize <= prevSize || nextSize >= mDesiredPtSize + FMath.Epsilon)
				return false;
			newPointSize = nextSize;
		}
		else
		{
            var newSize = Mathf.Min(curPointSize + cPointSizeIncrement, mDesiredPtSize);
			if (newSize < 0f || newSize <= curPointSize || newSize >= mDesiredPtSize + FMath.Epsilon)
				return false;
			newPointSize = newSize;
		}

		return true;
	}
	
	
	private void LogClampingWarning(int inputSize, int clampedSize)
	{
		string useName = this.DebugName;
		if (!useName.Valid() && this.Parent != null) 
		{
			useName = "parent:" + this.Parent.DebugName;
			if (!useName.Valid()) 
			{
				useName = "parentType:" + this.Parent.GetType().Name;
			}
		}
		if (!useName.Valid()) 
		{
			useName = this.GetHashCode().ToString();
		}
	}
	
	protected int ClampDynamicFontSize(int inputSize)
	{
        int clampedSize = inputSize;
		
		if(inputSize > 120) return clampedSize;
		
		// Clamp to nearest preset value on font object.
		if (mBaseFont.mAvailablePointSizes != null)
		{
			if (mBaseFont.mAvailablePointSizes[0] > inputSize)
			{
				clampedSize = mBaseFont.mAvailablePointSizes[0];
				return clampedSize;
			}
			
			if (mBaseFont.mAvailablePointSizes[mBaseFont.mAvailablePointSizes.Length-1]
			    < inputSize)
			{
				clampedSize = mBaseFont.mAvailablePointSizes[mBaseFont.mAvailablePointSizes.Length-1];
				return clampedSize;
			}
		}

        if (FConfigCore.FontClampFix)
        {
            var pretendSizes = mPretendFontSizes;
            if (null != mBaseFont.mAvailablePointSizes)
            {
                pretendSizes = mBaseFont.mAvailablePointSizes;
            }

            //If we now don't have a base font (BECAUSE THE BASE SIZE HAS BEEN CHANGE!!) we need to pretend to have one at the break points.
            for (int i = 0; i < pretendSizes.Length; ++i)
            {
                var thisSize = pretendSizes[i];
                if (thisSize <= inputSize)
                {
                    clampedSize = thisSize;
                }
                else
                {
                    break;
                }
            }      
        }

		return clampedSize;
	}

	protected bool CanDecPointSize(out float newPointSize)
	{
		newPointSize = -1.0f;
	
		float curPointSize = PointSize;
		if (curPointSize <= mMinimumPointSize + 0.1f)
		{
			return false;
		}
        if (mClampToFontPointSize && !mBaseFont.mIsDynamic)
        {
			int prevSize = Mathf.RoundToInt(curPointSize);
			int nextSize = Futile.AtlasManager.GetNextSmallerPointSize(mFontStyleName, prevSize);
			if (nextSize < 0 || nextSize >= prevSize || nextSize <= mMinimumPointSize - FMath.Epsilon)
				return false;
			newPointSize = nextSize;
		}
        else if (mBaseFont.mIsDynamic)
		{
            var nextSize = 1000;

            var pretendSizes = mPretendFontSizes;
            if (null != mBaseFont.mAvailablePointSizes){
                pretendSizes = mBaseFont.mAvailablePointSizes;
            }

            for (int i = 0; i < pretendSizes.Length; ++i)
            {
                var thisSize = pretendSizes[i];
                if (thisSize < PointSize) {
                    nextSize = thisSize;
                }
            }

            if (nextSize >= 1000) // or use a minimum const
			    return false;

            newPointSize = Math.Max(mMinimumPointSize, (float)nextSize);
		}
		else
		{
            var newSize = Mathf.Max(curPointSize - cPointSizeIncrement, mMinimumPointSize);
			if (newSize < 0f || newSize >= curPointSize || newSize <= mMinimumPointSize - FMath.Epsilon)
				return false;
			newPointSize = newSize;
		}

		return true;
	}
	
	protected bool IncPointSize()
	{
		bool isIncremented = false;

		float newPointSize = -1.0f;
		bool doInc = CanIncPointSize(out newPointSize);
		if (doInc && newPointSize > 0f)
		{
			SetPointSize(newPointSize);
			isIncremented = true;
		}
		
		return isIncremented;
	}
	
	protected bool DecPointSize()
	{
		bool isDecremented = false;

		float newPointSize = -1.0f;
		bool doDec = CanDecPointSize(out newPointSize);
		if (doDec && newPointSize > 0f)
		{
			SetPointSize(newPointSize);
			isDecremented = true;
		}

		return isDecremented;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		if(!mOnStage)
		{
			mStage.HandleFacetsChanged();
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		if(mOnStage)
		{
			mStage.HandleFacetsChanged();
		}
	}

    private List<FRenderLayerSpriteAtlas> tempRenderLayers = new List<FRenderLayerSpriteAtlas>();

    Vector4 aTuneVisualAdjustmentsLast = Vector4.zero;
    public Vector4 aTuneVisualAdjustments { get; set; }

    List<FRenderLayer> prevLayers = new List<FRenderLayer>();

    int[] mPretendFontSizes = new int[] {6, 7, 8, 9, 10, 11, 12, 16, 20, 24, 28, 32, 36, 48, 64, 72, 96, 128, 172};
}
