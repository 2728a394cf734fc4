/*
 * Defines tags that sit at a fraction of an animation's timeline and are built from XML child
 * elements. CreateFromXml parses the Type attribute into AnimTagTypes and creates the class named
 * by that value's CreatesAttribute. The virtual LoadXml then reads the attributes, and any failure
 * yields null, so the owning entry skips the tag. Sound tags carry sound set names and a HasPlayed
 * flag that Reset clears. Data tags carry a name plus a float and an int.
 */
using System.Xml;
using UnityEngine;

public class FAnimTag
{
	/// <summary>
	/// EvaluateTags multiplies this by the clip duration to get the tag's time in the window.
	/// </summary>
	protected Fix64 mPercentage;
	public string mWaitEvent;
	protected AnimTagTypes mTagType = AnimTagTypes.Unknown;
	private bool mOneWaitPerEvent = false;
	
	public FAnimTag( AnimTagTypes tagType )
	{
		mTagType = tagType;
	}
	
	public AnimTagTypes TagType
	{
		get{ return mTagType; }
	}
	
	public Fix64 Percentage
	{
		get{ return mPercentage; }
	}
	
    public string WaitEvent
    {
        get { return mWaitEvent; }
    }
	
    public bool OneWaitPerEvent
    {
        get { return mOneWaitPerEvent; }
    }
    
    /// <summary>
    /// FAnimEntry.GetTagCount uses this to split counts; subclasses may override it.
    /// </summary>
    public virtual bool Primary
    {
		get { return true; }
    }
	public override string ToString ()
	{
		return string.Format ("AnimTag {0} {1}  {2}", mTagType, Percentage, Time.time);
	}
	
	/// <summary>
	/// Percentage is required; WaitEvent and OneWaitPerEvent are optional.
	/// </summary>
	public virtual bool LoadXml( XmlElement root )
	{
		if( !root.GetAttrib( "Percentage", out mPercentage ) )
			return false;
		
		mWaitEvent = root.GetAttrib( "WaitEvent" );
		mOneWaitPerEvent = root.GetAttrib( "OneWaitPerEvent", mOneWaitPerEvent );
		
		return true;
	}
	
	/// <summary>
	/// Instantiates the attribute's type through its parameterless constructor. Returns null when
	/// no type is given or the type does not derive from FAnimTag.
	/// </summary>
	public static FAnimTag AllocateForType( AnimTagTypes tagType )
	{
        CreatesAttribute createAttrib = tagType.GetEnumAttrib<CreatesAttribute>();
        if (createAttrib.CreatesType == null)
            return null;
        
        if (!typeof(FAnimTag).IsAssignableFrom(createAttrib.CreatesType))
            return null;
        
        return System.Activator.CreateInstance( createAttrib.CreatesType ) as FAnimTag;
	}
	
	public static FAnimTag CreateFromXml( XmlElement root )
	{
		AnimTagTypes tagType = AnimTagTypes.Unknown;
		if( !FEnum.TryParse<AnimTagTypes>( root.GetAttrib( "Type" ), ref tagType ) )
			return null;
		
		FAnimTag tag = AllocateForType( tagType );
		if( tag == null )
			return null;

		bool success = tag.LoadXml( root );
		if( !success )
			return null;
		
		return tag;
	}
	
	public virtual void Reset()
	{
	}
}

public class FAnimTagSound : FAnimTag
{
	protected string mSoundSetName;
    protected string mSoundSetNameVO;
	protected bool mOneshot;
	protected bool mHasPlayed;
	
	public FAnimTagSound() : base( AnimTagTypes.Sound )
	{
	}
	
	public string SoundSetName
	{
		get{ return mSoundSetName; }
	}
	
    public string SoundSetNameVO
    {
        get { return mSoundSetNameVO; }
    }
    
	public bool Oneshot
	{
		get{ return mOneshot; }
	}

	public bool HasPlayed
	{
		get
		{
			return mHasPlayed;
		}
		set
		{
			mHasPlayed = value;
		}
	}
	
	public override bool LoadXml( XmlElement root )
	{
		bool success = base.LoadXml( root );
		if( !success )
			return false;
		
		mSoundSetName = root.GetAttrib( "Name" );
        mSoundSetNameVO = root.GetAttrib( "VOName" );
		mOneshot = root.GetAttrib( "Oneshot", mOneshot );
		
        // A sound tag needs at least one of Name or VOName.
        if (string.IsNullOrEmpty(mSoundSetName) && string.IsNullOrEmpty(mSoundSetNameVO))
        {
            return false;
        }
        
		return true;
	}

	/// <summary>
	/// Called through FAnimEntry.ResetTags, so HasPlayed starts false on each play.
	/// </summary>
	public override void Reset()
	{
		HasPlayed = false;
	}
}

public class FAnimTagData : FAnimTag
{
	protected string mDataName;
	protected Fix64 mDataFloat;
	protected int mDataInt;
	
	public FAnimTagData() : base( AnimTagTypes.Data )
	{
	}
	
	public string DataName
	{
		get{ return mDataName; }
	}
	
	public Fix64 DataFloat
	{
		get{ return mDataFloat; }
	}

	public int DataInt
	{
		get{ return mDataInt; }
	}
	
	public override bool LoadXml( XmlElement root )
	{
		bool success = base.LoadXml( root );
		if( !success )
			return false;
		
		mDataName = root.GetAttrib( "Name" );
		if( !mDataName.Valid() )
			return false;
		
		// -1 marks DataFloat and DataInt as not given.
		mDataFloat = root.GetAttrib( "DataFloat", Fix64.MinusOne );
		mDataInt = root.GetAttrib( "DataInt", -1 );
		
		return true;
	}
}
