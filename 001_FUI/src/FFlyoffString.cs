/*
 * Describes one pooled floating text popup: its text, font, color, start and end positions, timing
 * and target. Instances are taken with Get and handed back with Free, and the static constructor
 * pre-fills the pool with 10 of them.
 */
using UnityEngine;

public class FFlyoffString {
	
	protected static readonly FMemoryPoolSimple<FFlyoffString> sPool;
    
    static FFlyoffString() {
	        sPool=new FMemoryPoolSimple<FFlyoffString>();
		    sPool.Fill(10);
	    }
    
    public string Font{ get; set; }
    public int FontSize{ get; set; }
    public string Text{ get; set; }
    
    public Color Color{ get; set; }
    
    public Vector3 StartPosition{ get; set; }
    public Vector3 EndPosition{ get; set; }
    public Vector2 Offset{ get; set; }
    public Vector2 Position{
        get{
	            // Adds the offset to the start position; the sum's z is dropped when it converts
	            // to the Vector2 result.
	            return StartPosition+(Vector3)Offset;
	        }
	    protected set{
	        }
	    }
    public float EndScale{ get; set; }
    
    public float Delay{ get; set; }
    public FlyoffTypes Type{ get; set; }
	public int Value{ get; set; }
    public FEntityActionSequence Sequence{ get; set; }
    
    public FLabel Label{ get; set; }
    public enum AnchorTypes {
	        World,
	        Screen
	    }
    public AnchorTypes AnchorType{ get; set; }
    public int TargetID{ get; set; }
    public float SortZ{ get; set; }
    
    public static bool IsTypeUnique(FlyoffTypes type) {
	        return true;
	    }
    
    public bool CanMerge() {
		    bool canMerge=Type==FlyoffTypes.Gold
			           ||Type==FlyoffTypes.Health;
	        return canMerge;
	    }
    
    public static FFlyoffString Get() {
	        return sPool.Get();
	    }
    
    /// <summary>
    /// Resets only references, positions, TargetID (to -1) and SortZ (to -10) before pooling; text,
    /// font, color, type, value and timing keep their old values, so a caller of Get must set them.
    /// </summary>
    public void Free() {
	        Label=null;
	        Sequence=null;
	        StartPosition=Vector3.zero;
	        EndPosition=Vector3.zero;
	        Offset=Vector2.zero;
	        TargetID=-1;
	        SortZ=-10.0f;
		    sPool.Free(this);
	    }
    
    public override string ToString() {
	        return GetType()+": Type="+Type+", Text="+Text;
	    }
	}
