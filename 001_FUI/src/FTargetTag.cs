/*
 * Represents one typed value in a dotted target tag list: a keyword, string, int, float, Vector3
 * or alliance number, each with an inversion flag. Parse reads text for an expected type, turns a
 * leading '!' into Inverse, and records the type only on success. BinWrite and BinRead store the
 * type as an int, then the value in a form that depends on the type, then the flag. The save hooks
 * route through them.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A single tag of a Target Tags list (see FTargetTags).
/// A tag can be negated by adding a ! before it.
/// </summary>
public class FTargetTag : ISaveRef, IBinReadWrite
{
	public enum TagTypes
	{
		None,
		KeyWord,
		String,
		Int,
		Float,
		Vector3,
		Alliance,
	}

	public	TagTypes							TagType				{ get; protected set; }
	public object								Data				{ get; protected set; }
	public bool									Inverse				{ get; protected set; }

	public FTargetTag() 
	{

	}

	public FTargetTag(TagTypes type, object data, bool inverse)
	{
		TagType = type;
		Data = data;
		Inverse = inverse;
	}

	public bool Parse(TagTypes expectedType, string tag)
	{
		// The '!' is stripped and Inverse is set before parsing, so Inverse stays set even when
		// parsing then fails, including on a retry with the same instance as FTargetTags does.
		if(tag != null && tag.Length > 0 && tag[0] == '!')
		{
			tag = tag.Remove(0, 1);
			Inverse = true;
		}
		switch(expectedType)
		{
			case TagTypes.KeyWord:
			{
				var kw = FTargetTags.KeyWords.None;
				if(FEnum.TryParse(tag, ref kw))
				{
					Data = kw;
				}
				else
				{
					return false;
				}
				break;
			}
			case TagTypes.String:
			{
				Data = tag;
				break;
			}
			case TagTypes.Float:
			{
				float f = 0f;
				// Commas become dots before invariant parsing, so '1,5' reads as 1.5; for the same
				// reason, with AllowThousands, '1,000' also reads as 1.0.
				tag = tag.Replace(",", ".");
				if(float.TryParse(tag, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f))
				{
					Data = f;
				}
				else
				{
					return false;
				}
				break;
			}
			case TagTypes.Int:
			case TagTypes.Alliance:
			{
				int i = 0;
				if(int.TryParse(tag, out i))
				{
					Data = i;
				}
				else
				{
					return false;
				}
				break;
			}
			case TagTypes.Vector3:
			{
				Vector3 v = Vector3.zero;
				if(FParseUnityTypes.TryParseVector3(tag, out v))
				{
					Data = v;
				}
				else
				{
					return false;
				}
				break;
			}
		}
		// None also reaches this point, leaving Data unchanged and still returning success.
		TagType = expectedType;
		return true;
	}

	public FTargetTag DeepCopy()
	{
		return new FTargetTag() { TagType = this.TagType, Data = this.Data, Inverse = this.Inverse };
	}

	/// <summary>
	/// Returns default(T) instead of throwing when Data is null or of another type.
	/// </summary>
	public T GetData<T>()
	{
		if(!(Data is T))
		{
			return default(T);
		}
		T t = (T)Data;
		if(t == null)
		{
			return default(T);
		}
		return t;
	}

	/// <summary>
	/// Produces text such as '!(Float)2.5'; Data must not be null here.
	/// </summary>
	public override string ToString()
	{
		if(Inverse)
		{
			return String.Format("!({0}){1}", TagType.ToString(), Data.ToString());
		}
		else
		{
			return String.Format("({0}){1}", TagType.ToString(), Data.ToString());
		}
	}

	public bool BinRead(FBinReader reader)
	{
		TagTypes outTagType;
		// An unreadable type falls back to None, after which no value is read, only the inversion
		// flag.
		if(reader.ReadUnremappedEnumFromInt<TagTypes>(out outTagType))
		{
			TagType = outTagType;
		}
		else
		{
			TagType = TagTypes.None;
		}
		switch(TagType)
		{
			case TagTypes.KeyWord:
			{
				FTargetTags.KeyWords kw;
				if(reader.ReadUnremappedEnumFromInt(out kw))
				{
					Data = kw;
				}
				else
				{
					Data = FTargetTags.KeyWords.None;
				}
				break;
			}
			case TagTypes.String:
			{
				Data = reader.ReadNullableString();
				break;
			}
			case TagTypes.Int:
			case TagTypes.Alliance:
			{
				Data = reader.ReadInt();
				break;
			}
			case TagTypes.Float:
			{
				Data = reader.ReadFloat();
				break;
			}
			case TagTypes.Vector3:
			{
				Data = reader.ReadVector3();
				break;
			}
		}
		Inverse = reader.ReadBool();
		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write((int)TagType);
		switch(TagType)
		{
			case TagTypes.String:
				writer.WriteNullableString((string)Data);
				break;
			case TagTypes.KeyWord:
			case TagTypes.Alliance:
				writer.Write((int)Data);
				break;
			case TagTypes.Int:
				writer.Write((int)Data);
				break;
			case TagTypes.Float:
				writer.Write((float)Data);
				break;
			case TagTypes.Vector3:
				writer.Write((Vector3)Data);
				break;
		}
		writer.Write(Inverse);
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
