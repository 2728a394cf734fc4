/*
 * Text is modelled as a list of spans, where each span is either a run of characters in one font
 * and size or a single atlas image. FTextSpanListHelper adds up the span lengths and maps a flat
 * character index to the span holding it and the offset inside that span. It also joins every
 * span's wrap string into one string whose positions line up with those flat indices. An image
 * counts as one position and appears as a single space in the wrap string.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FTextSpan
{
	public Color32 Color = UnityEngine.Color.white;

	public virtual int Length => 0;

	public virtual string WrapString => string.Empty;

	public virtual bool IsWhiteSpaceAtIndex(int index) => false;

	public virtual FAtlas Atlas => null;
}

public class FTextSpanString : FTextSpan
{
	public string Text;
	public FFont Font;
	public float PointSize;

	public override int Length => Text != null ? Text.Length : 0;

	public override string WrapString => Text;

	public override FAtlas Atlas => Font != null && Font.element != null ? Font.element.Atlas : null;

	/// <summary>
	/// An index before the start or past the end counts as whitespace, so callers probing the
	/// neighbours of a run's first or last character see a boundary.
	/// </summary>
	public override bool IsWhiteSpaceAtIndex(int index)
		=> index < 0 || index >= Text.Length ? true : char.IsWhiteSpace(Text[index]);
}

public class FTextSpanImage : FTextSpan
{
	public FAtlasElement AtlasElement;

	public override int Length => 1;

	/// <summary>
	/// One space matches Length of 1, so an image keeps its slot in the wrap string and line
	/// breaking can happen on either side of it.
	/// </summary>
	public override string WrapString => " ";

	public override FAtlas Atlas => AtlasElement != null ? AtlasElement.Atlas : null;

	public void SetElementByName(string elementName)
	{
		this.AtlasElement = Futile.AtlasManager.GetElementWithName(elementName, false);
	}
}

public class FTextSpanListHelper
{
	protected List<FTextSpan> mSpans;
	protected int mTotalLength;
	protected int mIndex;
	protected int mIndexWithinSpan;
	protected int mSpanIndex;
	protected FTextSpan mSpan;

	public FTextSpanListHelper(List<FTextSpan> spans)
	{
		mSpans = spans;

		for (int i = 0; i < spans.Count; i++)
		{
			mTotalLength += spans[i].Length;
		}

		// SetIndex throws when no span covers the index, so it is only called when there is
		// content. With no content, Span stays null and IsWhiteSpace reports true.
		if (mTotalLength > 0)
			SetIndex(0);
	}

	public int TotalLength => mTotalLength;

	public FTextSpan Span => mSpan;

	public int IndexWithinSpan => mIndexWithinSpan;

	public bool IsWhiteSpace => Span == null ? true : Span.IsWhiteSpaceAtIndex(IndexWithinSpan);

	/// <summary>
	/// This is a linear scan over the spans. For span lengths 3, 0 and 2, index 4 skips the first
	/// span (4 is not below 3, running total 3), skips the empty span (1 is not below 0), then
	/// lands in the third span at offset 1.
	/// </summary>
	public void SetIndex(int index)
	{
		int totalSoFar = 0;
		for (int i = 0; i < mSpans.Count; i++)
		{
			FTextSpan span = mSpans[i];
			int spanLength = span.Length;
			int indexWithinSpan = index - totalSoFar;
			if (indexWithinSpan < spanLength)
			{
				mIndex = index;
				mSpan = span;
				mIndexWithinSpan = indexWithinSpan;
				return;
			}

			totalSoFar += spanLength;
		}

		// This is reached when the index is at or beyond TotalLength.
		throw new System.IndexOutOfRangeException();
	}

	/// <summary>
	/// Each span's WrapString has exactly Length characters (a null Text appends nothing and has
	/// length 0), so index i in this string is the same position SetIndex(i) resolves.
	/// </summary>
	public string GetWrapString()
	{
		var sb = new StringBuilder();
		for (int i = 0; i < mSpans.Count; i++)
		{
			FTextSpan span = mSpans[i];
			sb.Append(span.WrapString);
		}

		return sb.ToString();
	}
}
