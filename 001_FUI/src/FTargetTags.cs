/*
 * Holds an ordered list of FTargetTag values, built from a dotted string or added by hand,
 * together with a cursor that consumers walk with Peek, PeekType, Take and HasNextTag. ParseTags
 * picks each segment's expected type from the keyword before it, so a numeric or alliance argument
 * must follow the keyword that takes it. The cursor is saved with the list and copied by DeepCopy,
 * so a restored or copied list resumes where it was.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Target Tags allow custom cards and traps (in the future also powers and spells) to have full control over their effect without having to use an interpreter language such as JS.
/// Tags are strung together using a single dot.
/// You can also negate tags by adding a ! before the item.
/// Targets List:
///		Source: The Unit that casts this card.
///		Target: The Target of this card cast.
/// </summary>
public class FTargetTags : ISaveRef, IBinReadWrite
{
	public enum KeyWords
	{
		None,
		Source,
		Target,
		Targets,
		Units,
		Unit,
		Player,
		Players,
		Random,
		All,
		Damaged,
		Stunned,
		Rooted,
		Poisoned,
		Armored,
		Radius,
		Cone,
		Rect,
		Width,
		Length,
		Alliance,
		Alive,
		AliveOrDying,
		Powered,
		Selectable,
		NamedUnit,
	}

	protected	int							mCurrTagIndex;
	protected List<FTargetTag>				mTags			= new List<FTargetTag>();
	public		int							Index			{ get { return mCurrTagIndex;	} set { mCurrTagIndex = value;	} }

	public FTargetTags()
	{

	}

	public FTargetTags(string stringTag)
	{
		ManualAddTag(FTargetTag.TagTypes.String, stringTag, false);
	}

	public void Clear()
	{
		mTags.Clear();
		mCurrTagIndex = 0;
	}

	public int Count
	{
		get { return mTags.Count; }
	}
	
	public void ManualAddKeywordTag(KeyWords keyword, bool inverse)
	{
		ManualAddTag(FTargetTag.TagTypes.KeyWord, keyword, inverse);
	}
	
	public void ManualAddTag(FTargetTag.TagTypes type, object value, bool inverse)
	{
		var tag = new FTargetTag(type, value, inverse);
		mTags.Add(tag);
	}

	public bool ParseTags(string tags)
	{
		if(String.IsNullOrEmpty(tags))
		{
			return true; //empty tags are actually valid
		}
		// Empty segments are dropped, so 'Target..Unit' gives two tags. Each segment is tried
		// first as the expected type, then as an int, then as a string.
		var splitTags = tags.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
		FTargetTag.TagTypes nexType = FTargetTag.TagTypes.KeyWord;
		for(int i = 0; i < splitTags.Length; i++)
		{
			var ftarget = new FTargetTag();
			if(ftarget.Parse(nexType, splitTags[i]))
			{
				mTags.Add(ftarget);
				switch(ftarget.TagType)
				{
					case FTargetTag.TagTypes.KeyWord:
					{
						// Radius, Cone, Width and Length expect a float next, Alliance expects an
						// alliance number, and anything else expects another keyword. Because
						// splitting on dots happens first, a decimal must use a comma:
						// 'Units.Radius.3,5' gives Units, Radius and then 3.5.
						switch(ftarget.GetData<KeyWords>())
						{
							case KeyWords.Radius:
							case KeyWords.Cone:
							case KeyWords.Width:
							case KeyWords.Length:
								nexType = FTargetTag.TagTypes.Float;
								break;
							case KeyWords.Alliance:
								nexType = FTargetTag.TagTypes.Alliance;
								break;
							default:
								nexType = FTargetTag.TagTypes.KeyWord;
								break;
						}
						break;
					}
					default:
					{
						nexType = FTargetTag.TagTypes.KeyWord;
						break;
					}
				}
			}
			else if(ftarget.Parse(FTargetTag.TagTypes.Int, splitTags[i]))
			{
				// A segment taken by the int or string fallback leaves the expected type unchanged
				// for the next segment.
				mTags.Add(ftarget);
			}
			else if(ftarget.Parse(FTargetTag.TagTypes.String, splitTags[i]))
			{
				mTags.Add(ftarget);
			}
			else
			{
				return false;
			}
		}
		return true;
	}

	public FTargetTags DeepCopy()
	{
		var copy = new FTargetTags();
		copy.mCurrTagIndex = mCurrTagIndex;
		for(int i = 0; i < mTags.Count; i++)
		{
			copy.mTags.Add(mTags[i].DeepCopy());
		}
		return copy;
	}

	public void ResetCurrentTagIndex()
	{
		mCurrTagIndex = 0;
	}

	public FTargetTag Peek()
	{
		if(!HasNextTag())
		{
			return null;
		}
		return mTags[mCurrTagIndex];
	}

	public FTargetTag.TagTypes PeekType()
	{
		if(!HasNextTag())
		{
			return FTargetTag.TagTypes.None;
		}
		return mTags[mCurrTagIndex].TagType;
	}

	public FTargetTag Take()
	{
		if(!HasNextTag())
		{
			return null;
		}
		// The cursor advances before the return, so the tag returned is the one Peek would have
		// given.
		mCurrTagIndex++;
		return mTags[mCurrTagIndex - 1];
	}

	public bool HasNextTag()
	{
		return mTags.Count > mCurrTagIndex;
	}

	public override string ToString()
	{
		// Joins with commas rather than dots, so this output is not a form ParseTags reads back.
		return String.Join(",", mTags.Select(tag => tag.ToString()).ToArray());
	}

	public bool BinRead(FBinReader reader)
	{
		mCurrTagIndex = reader.ReadInt();
		mTags = reader.ReadBinaryObjectList<FTargetTag>();
		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(mCurrTagIndex);
		writer.WriteBinaryObjectList(mTags);
	}

	//ISaveRef
	public void		SaveInternal(FSavegameWriter writer)
	{
		BinWrite(writer.BinWriter);
	}

	public void		LoadInternal(FSavegameReader reader)
	{
		BinRead(reader.BinReader);
	}
}
