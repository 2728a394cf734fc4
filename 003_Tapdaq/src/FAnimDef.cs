/*
 * Loads animation definitions from XML and picks clips from them. FAnimDefManager reads each
 * registered file, and each FAnimDef in it holds FAnimSets keyed by an integer animation type.
 * Each set holds weighted FAnimEntry clips, and each entry's tags are sorted by percentage.
 * GetOrCreateAnimTypeID turns type names into integers, and the static constructor seeds it from
 * the AnimTypes enum names. At runtime a caller asks a definition for a type and gets a weighted
 * random entry, then asks that entry to fire the tags that fall inside an elapsed time window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Read-only timing view of a playing animation, so callers need not know which playback component
/// drives it.
/// </summary>
public abstract class FAnimState 
{
	public abstract float Duration { get; }
	public abstract float CurrentTime { get; }
	public abstract float Speed { get; }
	public abstract bool Enabled { get; }
}

/// <summary>
/// One clip choice inside a set: its name, selection weight, crossfade time and the tags placed
/// along its timeline.
/// </summary>
public class FAnimEntry
{
	protected string mName;
	/// <summary>
	/// Hashed with Animator.StringToHash so the Animator path can compare it with state short-name
	/// hashes.
	/// </summary>
	public int NameHash;
	protected int mWeight = 1;
	protected float mCrossfadeTime = 0.3f;
	protected List<FAnimTag> mTags = new List<FAnimTag>();
		
	public string Name
	{
		get{ return mName; }
	}
	
	public int Weight
	{
		get{ return mWeight; }
	}
	
	public float CrossfadeTime
	{
		get{ return mCrossfadeTime; }
	}
	
	/// <summary>
	/// Returns false only when Name is missing. Weight defaults to 1 and CrossfadeTime keeps 0.3
	/// when absent. Child elements that cannot become a tag are skipped.
	/// </summary>
	public bool LoadXml( XmlElement root )
	{
		mName = root.GetAttrib( "Name" );
		if( mName == null )
			return false;

		NameHash = Animator.StringToHash(mName);
		mWeight = root.GetAttrib( "Weight", 1 );
		mCrossfadeTime = root.GetAttrib( "CrossfadeTime",mCrossfadeTime );
		
		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
				continue;
			
			FAnimTag animTag = FAnimTag.CreateFromXml( childNode as XmlElement );
			if( animTag == null )
				continue;

			mTags.Add( animTag );
		}
		
		// Sorting makes tags that share a window fire in timeline order, and OrderBy keeps file
		// order for ties.
		mTags = mTags.OrderBy( tag => tag.Percentage ).ToList();

		return true;
	}
	
	/// <summary>
	/// Fires each tag whose time (percentage times animDuration) lies in the window (startTime,
	/// endTime]. A tag at exactly zero also fires when the window starts at zero, because the open
	/// lower bound would otherwise skip it. Example: duration 2 and percentage 0.5 give a tag time
	/// of 1. That tag fires for a window from 0.8 to 1.2, but not for one from 1 to 1.5.
	/// </summary>
	public void EvaluateTags( Fix64 startTime, Fix64 endTime, Fix64 animDuration, int actionID, IAnimTagResponder TagResponder )
	{
		if( startTime == endTime ) return;

		for ( int i = 0; i < mTags.Count; ++i )
		{
			Fix64 tagTime = mTags[ i ].Percentage * animDuration;
			if( (tagTime == Fix64.Zero && startTime == Fix64.Zero) || 
			    (tagTime > startTime && tagTime <= endTime) )
				TagResponder.FireTag( mTags[i], actionID );
				
		}
	}
	
	/// <summary>
	/// Counts tags of one type, split by the Primary flag, which FAnimTag reports as true unless a
	/// subclass overrides it.
	/// </summary>
	public int GetTagCount( AnimTagTypes tagType, bool primary )
	{
		int count = 0;
		for( int i = 0; i < mTags.Count; ++i )
		{
			if( mTags[i].TagType == tagType && mTags[i].Primary == primary )
				++count;
		}
		return count;
	}

	/// <summary>
	/// Lets each tag clear its per-play state, such as a sound tag's HasPlayed flag.
	/// </summary>
	public void ResetTags()
	{
		for (int i = 0; i < mTags.Count; ++i)
		{
			mTags[i].Reset();
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("[FAnimEntry: Name={0}, Weight={1}]",
		                      Name,
		                      Weight);
	}

	/// <summary>
	/// Returns the live list, so changes made by the caller affect later evaluation.
	/// </summary>
	public List<FAnimTag> GetAllTags()
	{
		return mTags;
	}
}

public class FAnimSet
{
	protected int mTotalWeight;
	protected int mAnimType = -1;
	protected List<FAnimEntry> mAnimEntries = new List<FAnimEntry>();
	
	public int AnimType
	{
		get{ return mAnimType; }
	}
	
	/// <summary>
	/// XmlElement.GetAttribute returns an empty string for a missing Type, and that maps to -1, so
	/// the set is rejected. An unknown type name gets a new ID instead. Only Anim children are
	/// read, and entries that fail to load add no weight.
	/// </summary>
	public bool LoadXml( XmlElement root )
	{
		mAnimType = FAnimDefManager.GetOrCreateAnimTypeID( root.GetAttribute( "Type" ) );
		if( mAnimType < 0 )
			return false;
		
		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
				continue;

			if (childNode.Name == "Anim")
			{
				FAnimEntry animEntry = new FAnimEntry();
				bool success = animEntry.LoadXml( childNode as XmlElement );
				if( success == false )
					continue;
				
				mAnimEntries.Add( animEntry );
				mTotalWeight += animEntry.Weight;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Walks the entries and returns the first whose cumulative weight exceeds the draw. Example:
	/// weights 1 and 3 give a total of 4, so a draw of 2 passes the first entry (sum 1) and returns
	/// the second (sum 4). Returns null if the walk ends without a match.
	/// </summary>
	public FAnimEntry Select( FRandom random )
	{
		int randomValue = random.RangeInt( 0, mTotalWeight - 1 );
		int weightSum = 0;
		foreach( FAnimEntry entry in mAnimEntries )
		{
			weightSum += entry.Weight;
			if( randomValue < weightSum )
				return entry;
		}

		return null;
				
	}
	
	public bool HasEntries()
	{
		return mAnimEntries.Count > 0;
	}
	
	/// <summary>
	/// Returns null for an out-of-range index, and PlayAnim then falls back to a random pick.
	/// </summary>
	public FAnimEntry GetAnimEntryByIndex(int index)
	{
		if(mAnimEntries != null && index >= 0 && index < mAnimEntries.Count)
		{
			return mAnimEntries[index];
		}
		return null;
	}
	
	/// <summary>
	/// Matches by reference and returns -1 for an entry not held by this set.
	/// </summary>
	public int GetIndexForAnimEntry(FAnimEntry entry)
	{
		if(mAnimEntries == null)
		{
			return -1;
		}
		
		for(int index = 0; index < mAnimEntries.Count; ++index)
		{
			if(mAnimEntries[index] == entry)
			{
				return index;
			}
		}
		return -1;
	}
	
	public override string ToString ()
	{
		return string.Format ("[FAnimSet: AnimType={0}]",
		                      AnimType);
	}

	public List<FAnimEntry> GetAllEntries()
	{
		return mAnimEntries;
	}
}

public class FAnimDef
{
	protected string mName;
	protected Dictionary< int, FAnimSet > mAnimSets = new Dictionary<int, FAnimSet>();
	
	public string Name
	{
		get{ return mName; }
	}
	
	/// <summary>
	/// Fails only when Name is missing. Child sets that fail to load are skipped, and
	/// Dictionary.Add throws if two sets share a type.
	/// </summary>
	public bool LoadXml( XmlElement root )
	{
		mName = root.GetAttrib( "Name" );
		if( mName == null )
			return false;
		
		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
				continue;
			
			FAnimSet animSet = new FAnimSet();
			bool success = animSet.LoadXml( childNode as XmlElement );
			if( success == false )
				continue;

			mAnimSets.Add( animSet.AnimType, animSet );
		}
		
		return true;
	}
	
	public FAnimSet GetAnimSet( int animType )
	{
		FAnimSet animSet;
		if( !mAnimSets.TryGetValue( animType, out animSet ) )
			return null;

		return animSet;
	}
	
	public FAnimEntry SelectForType( int animType, FRandom random )
	{
		FAnimSet animSet = GetAnimSet( animType );
		if( animSet == null )
			return null;

		FAnimEntry entry = animSet.Select( random );
		return entry;		
	}
	
	public bool HasAnim( int animType )
	{
		FAnimSet animSet = GetAnimSet( animType );
		if( animSet == null )
			return false;
		
		return animSet.HasEntries();
	}
			
	/// <summary>
	/// Writes a presence flag, then the name. A null definition, or one with an empty name, is
	/// written as false alone.
	/// </summary>
	public static void SaveRef( FBinWriter writer, FAnimDef animDef )
	{
		if( animDef == null || string.IsNullOrEmpty( animDef.Name ) )
		{
			writer.Write( false );
			return;
		}
		
		writer.Write( true );
		writer.Write( animDef.Name );
	}

	/// <summary>
	/// Resolves the name through FAnimDefManager, so definitions must be loaded before references
	/// are read. An unknown name yields null.
	/// </summary>
	public static FAnimDef LoadRef( FBinReader reader )
	{
		bool valid = reader.ReadBool();
		if( !valid )
			return null;
		
		string name = reader.ReadString();
		return FAnimDefManager.GetAnimDef( name );
	}
	
	public override string ToString ()
	{
		return string.Format ("[FAnimDef: Name={0}]",
		                      Name);
	}

	/// <summary>
	/// Returns a copy, unlike the entry and tag getters, which hand out their live lists.
	/// </summary>
	public List<FAnimSet> GetAllAnimSets()
	{
		return new List<FAnimSet>( mAnimSets.Values );
	}
}

public class FAnimDefManager
{
	protected static Dictionary<string, int> mAnimTypeIDs = new Dictionary<string, int>();
	protected static Dictionary<int, string> mAnimReverseTypeIDs = new Dictionary<int, string>();
	protected static Dictionary<string, FAnimDef> mAnimDefs = new Dictionary<string, FAnimDef>();
	protected static List<string> mAnimDefFilenames = new List<string>();

	/// <summary>
	/// IDs 0, 1, 2 and so on follow the order Enum.GetNames returns, which is sorted by underlying
	/// value.
	/// </summary>
	static FAnimDefManager()
	{
		var animTypeEnumNames = System.Enum.GetNames(typeof(AnimTypes));
		foreach(string animTypeName in animTypeEnumNames)
		{
			GetOrCreateAnimTypeID(animTypeName);
		}
	}
	
	public static List<string> AnimDefFilenames
	{
		get{ return mAnimDefFilenames; }
	}
	
	/// <summary>
	/// Also empties both type-ID maps, so after a reload IDs start again from zero in the order
	/// names are next requested. The filename list is kept.
	/// </summary>
	protected static void Clear()
	{
		mAnimTypeIDs.Clear();
		mAnimReverseTypeIDs.Clear();
		mAnimDefs.Clear();
	}
	
	public static void AddAnimDefs( string name )
	{
		mAnimDefFilenames.Add( name );
	}

	/// <summary>
	/// Clears all loaded state first, then loads each registered file in order.
	/// </summary>
	public static bool LoadAnimDefs()
	{
		Clear();
		
		foreach( string filename in mAnimDefFilenames )
		{
			XmlElement root = FUtil.LoadXmlAsset( filename );
			
			// This is ok, the game can run without the prototype assets.
			if( root == null )
				continue;
				
		 	bool success = LoadXml( root );
			if( !success )
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Each element child becomes one FAnimDef. Invalid ones are skipped, and Dictionary.Add throws
	/// on a duplicate name, even across files.
	/// </summary>
	public static bool LoadXml( XmlElement root )
	{
		// Root is FAnimDefs
		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
				continue;
			
			// Load all anim defs.
			FAnimDef animDef = new FAnimDef();
			bool success = animDef.LoadXml( childNode as XmlElement );
			if( success == false )
				continue;
			
			mAnimDefs.Add( animDef.Name, animDef );
		}

		return true;
	}
	
	public static FAnimDef GetAnimDef( string name )
	{
		if( name == null )
			return null;

		FAnimDef animDef;
		if( !mAnimDefs.TryGetValue( name, out animDef ) )
			return null;

		return animDef;
	}

	/// <summary>
	/// Lookup only: an unknown, null or empty name gives -1 without being registered.
	/// </summary>
	public static int GetAnimTypeID( string name )
	{
		if( name == null )
			return -1;

		if( name.Length == 0 )
			return -1;
		
		int typeID = -1;
		if( mAnimTypeIDs.TryGetValue( name, out typeID ) )
			return typeID;
		
		return -1;
	}

	/// <summary>
	/// A new name gets the current map size as its ID, and the reverse map used for printing is
	/// filled at the same time.
	/// </summary>
	public static int GetOrCreateAnimTypeID( string name )
	{
		if( name == null )
			return -1;
		
		if( name.Length == 0 )
			return -1;

		int typeID = -1;
		if( mAnimTypeIDs.TryGetValue( name, out typeID ) )
			return typeID;

		int count = mAnimTypeIDs.Count;
		mAnimTypeIDs.Add( name, count );
		mAnimReverseTypeIDs.Add(count, name);

		return count;
	}
	public static string GetAnimTypeByID( int typeID )
	{
		string name = string.Empty;
		if( mAnimReverseTypeIDs.TryGetValue( typeID, out name ) )
			return name;
		
		return string.Empty;
	}

	/// <summary>
	/// Formats an ID for logs; for example, ID 3 with no registered name prints
	/// "&lt;unknown&gt;(3)".
	/// </summary>
	public static string AnimTypeToStringByID(int typeID)
	{
		string foundAnimName = GetAnimTypeByID(typeID);
		if(string.IsNullOrEmpty(foundAnimName)) foundAnimName = "<unknown>";
		return foundAnimName + "(" + typeID + ")";
	}
}
