/*
 * Loads named impact effects from XML and plays them. Each effect holds a list of spawn tags, an
 * optional sound set, an optional camera-shake block and an item name. FImpactEffectManager keeps
 * every loaded effect in one static dictionary keyed by name, and the static Process helpers,
 * LoadRef and FImpactPoint look effects up there. The Spawn methods walk the spawn tags in order,
 * make the first non-null object the top of a hierarchy and parent the rest under it, then play
 * the sound and, in most overloads, apply the shake. Effects are shared instances, so per-call
 * state such as SpawnAtOverride lives on the shared object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FImpactEffect
{
    public FImpactEffect()
    {
    }

    public string Name              { get { return mName; } }
    public string SoundSet          { get { return mSoundSet; } }
    public string ItemType          { get { return mItemType; } }
    public List< FAnimTagSpawn > SpawnTags { get { return mSpawnTags; } }

    /// <summary>
    /// Bone or location name that SpawnOnTarget uses in place of each tag's SpawnAt.
    /// ProcessImpactEffectTag sets it before every spawn because every caller shares the same
    /// effect object.
    /// </summary>
    public string SpawnAtOverride;

    // A 'spawnTag' that has been overridden from the tokens you'd expect
    public static FVisObject ProcessSpawnTag( FAnimTagSpawn spawn, FVisObject source, FVisObject target, string spawnAtOverride = "" )
    {
        // Places the effect by source and target only, so the position and rotation passed on are
        // zero and identity.
        return ProcessSpawnTagOnTarget( spawn, source, target, Vector3.zero, Quaternion.identity, spawnAtOverride );
    }

    public static FVisObject ProcessSpawnTag( FAnimTagSpawn spawn, Vector3 pos, Quaternion rotation )
    {
        // Spawns with no source or target, so none of the facing branches apply and no offset flip
        // happens.
        return ProcessSpawnTagOnTarget( spawn, null, null, pos, rotation );
    }

    public static FVisObject ProcessSpawnTagOnSource( FAnimTagSpawn spawnTag, FVisObject source, FVisObject target, Vector3 pos, Quaternion rotation )
    {
        // Passes target in the source slot and source in the target slot, so facing, flipping and
        // unit rotation are all taken from the given source object.
        return ProcessSpawnTagOnTarget( spawnTag, target, source, pos, rotation );
    }

    // SpawnAtOverride should be something like 
    // ( "Missle Opp Bleed Point 3 Anim" + source.UniqueName )
    // For sticking some blood effect on the source and not the target
    public static FVisObject ProcessSpawnTagOnTarget( FAnimTagSpawn spawnTag, 
        FVisObject source, FVisObject target, Vector3 pos, Quaternion rotation, string spawnAtOverride = "" )
    {
        if( spawnTag == null )
            return null;

        GameObject baseObj = null;
        
        // Read in tag values
        Vector3 offset = spawnTag.Offset;

        GameObject parentOfPrefabInstances = null;

        Quaternion prefabRotation = Quaternion.identity;

        string spawnAt = spawnTag.SpawnAt;
        // An override replaces the tag's SpawnAt only when it passes Valid().
        if( spawnAtOverride.Valid() )
            spawnAt = spawnAtOverride;
        
        // Get rotation from prefab
        if( spawnTag.Prefab != null )
            prefabRotation = spawnTag.Prefab.transform.rotation;

        // Orient the offset along the direction we are facing
        if( spawnTag.OrientFacing && (target != null && source != null) )
        {
            // Rotates the offset from the prefab's +X axis onto the target's forward, flattened
            // onto the XZ plane. For example, offset (1,0,0) with the target facing +Z becomes
            // (0,0,1). A zero flattened forward, such as a target facing straight up, leaves the
            // offset unchanged.
            Vector3 facing = target.Forward;
            facing.y = 0;
            if( facing.magnitude > 0.0f )      
            {
                Vector3 prefabFacing = new Vector3( 1.0f, 0.0f, 0.0f );
                Quaternion rotFix = Quaternion.FromToRotation( prefabFacing, facing );
                offset = rotFix * offset;
            }           
        }
        else if( spawnTag.OrientAroundY && (target != null && source != null) )
        {
            // Aims the offset along the horizontal direction from the target toward the source.
            // Both objects are needed, and coincident positions leave the offset alone.
            Vector3 facing = source.Position - target.Position;
            facing.y = 0;
            if( facing.magnitude > 0.0f )      
            {
                facing.Normalize();
                Vector3 prefabFacing = new Vector3( 1.0f, 0.0f, 0.0f );
                Quaternion rotFix = Quaternion.FromToRotation( prefabFacing, facing );
                offset = rotFix * offset;
            }           
        }
        else if( target != null && target.GO.IsFlippedHolderObject() )
            offset.x = -offset.x;

        if( baseObj == null )
            return null;

        // Create and setup visobject
        FVisObject visObj = new FVisObject( FApp.World, baseObj );
        // A negative tag Lifespan starts no fade lifespan.
        if( spawnTag.Lifespan >= 0 )
            visObj.BeginFadeLifespan( spawnTag.Lifespan, spawnTag.LifespanFadeTime, spawnTag.LifespanLingerTime );

        // Points the spawned object away from the source in the horizontal plane. This runs after
        // creation because it needs the object's own position.
        if( spawnTag.OrientAroundY && (target != null && source != null) ) 
        { 
            Vector3 facing = Vector3.forward;
            facing = visObj.Position - source.Position;
            facing.y = 0.0f;
            facing.Normalize();
            visObj.SetForward( facing );
        }

        // Here OrientFacing needs only the target, unlike the offset branch above, which also
        // requires a source.
        if( spawnTag.OrientFacing && target != null )
        {
            Vector3 facing = target.Forward;
            facing.y = 0.0f;
            visObj.SetForward( facing );
        }

        // Account for rotation from inside the prefab in the FX
        if( visObj != null && spawnTag.IgnorePrefabRotation == false )
            visObj.GO.transform.rotation = visObj.GO.transform.rotation * prefabRotation;

        if( spawnTag.ParentRotation && parentOfPrefabInstances != null )
            visObj.GO.transform.rotation = parentOfPrefabInstances.transform.rotation;

        // UnitRotation copies the target's rotation and is applied last, so it replaces every
        // earlier rotation step.
        if( spawnTag.UnitRotation && target != null )
            visObj.GO.transform.rotation = target.GO.transform.rotation;

        return visObj;    
    }

    //---------------------------------------

    public static void ProcessImpactEffectTag( FAnimTagImpactEffect tag, FVisObject source, FVisObject target )
    {
        // Writes the tag's SpawnAt into the shared effect's SpawnAtOverride before spawning. The
        // else branch resets it, so an override from an earlier tag doesn't carry into this spawn.
        if( tag == null
         || target == null )
        {
            return;
        }

        // Look up the specified spawn effect
        FImpactEffect effect = FImpactEffectManager.GetImpactEffect( tag.ImpactEffectName );
        // Unknown effect names resolve to null and spawn nothing.
        if( effect == null )
            return;

        // Allow for a spawn at location override
        if( tag.SpawnAt.Valid() )
            effect.SpawnAtOverride = tag.SpawnAt;
        else
            effect.SpawnAtOverride = string.Empty;

        // And spawn it on the target
        effect.SpawnOnTarget( source, target );
    }

    // Same as above, at a point instead of on a visobject
    public static void ProcessImpactEffectTagAtPosition( FAnimTagImpactEffect tag, Vector3 position )
    {
        // No SpawnAt override applies here, because SpawnAtPosition never reads SpawnAtOverride.
        if( tag == null )
        {
            return;
        }

        // Look up the specified spawn effect
        FImpactEffect effect = FImpactEffectManager.GetImpactEffect( tag.ImpactEffectName );
        if( effect == null )
            return;

        // And spawn it at the position
        effect.SpawnAtPosition( position );        
    }

    /// <summary>
    /// Spawns every tag at pos with identity rotation, parents later objects under the first
    /// non-null one and plays the sound at pos. Unlike the rotation overload, it applies no camera
    /// shake.
    /// </summary>
    public FVisObject SpawnAtPosition( Vector3 pos, bool fakeCameraShakePos=false )
    {
        FVisObject firstObj = null;
        if( mSpawnTags != null )
        {
            foreach( FAnimTagSpawn spawn in mSpawnTags )
            {
                // A null result leaves firstObj empty, so the next tag tries to become the parent
                // instead.
                if( firstObj == null )
                    firstObj = ProcessSpawnTag( spawn, pos, Quaternion.identity );
                else
                {
                    FVisObject obj = ProcessSpawnTag( spawn, pos, Quaternion.identity );
                    if( obj != null )
                        obj.GO.transform.SetParent( firstObj.GO.transform );
                }                
            }
        }

        // Play our sound
        if( mSoundSet.Valid() )
            FApp.SoundManager.PlaySoundSetAtPoint( mSoundSet, pos );

        return firstObj;
    }

    /// <summary>
    /// Same as the overload above, but it passes rotation to each tag and also applies the camera
    /// shake at pos.
    /// </summary>
    public FVisObject SpawnAtPosition( Vector3 pos, Quaternion rotation )
    {
        FVisObject firstObj = null;
        if( mSpawnTags != null )
        {
            foreach( FAnimTagSpawn spawn in mSpawnTags )
            {
                if( firstObj == null )
                    firstObj = ProcessSpawnTag( spawn, pos, rotation );
                else
                {
                    FVisObject obj = ProcessSpawnTag( spawn, pos, rotation );
                    if( obj != null )
                        obj.GO.transform.SetParent( firstObj.GO.transform );
                }
            }
        }

        // Play our sound
        if( mSoundSet.Valid() )
            FApp.SoundManager.PlaySoundSetAtPoint( mSoundSet, pos );

        if( mCameraShake != null )
            mCameraShake.Apply( pos );

        return firstObj;
    }

    /// <summary>
    /// Spawns each tag against the target and nests the results under the first non-null object. It
    /// then plays the sound and applies the shake at the target's position.
    /// </summary>
    public FVisObject SpawnOnTarget( FVisObject source, FVisObject target )
    {
        if( target == null )
            return null;

        FVisObject topObj = null;
        FAnimTagSpawn firstSpawnTag = null;

        if( mSpawnTags != null )
        {
            foreach( FAnimTagSpawn spawnTag in mSpawnTags )
            {
                if( topObj == null )
                {
                    // firstSpawnTag is reassigned on every attempt while topObj is null. It ends
                    // up as the tag that produced the top object, or the last tag if none did.
                    firstSpawnTag = spawnTag;                    
                    topObj = ProcessSpawnTag( spawnTag, source, target, SpawnAtOverride );
                }
                else
                {
                    FVisObject childObj = ProcessSpawnTag( spawnTag, source, target, SpawnAtOverride );
                    if( childObj != null )
                        childObj.GO.transform.SetParent( topObj.GO.transform );
                }
            }
        }

        // Play our sound
        if( mSoundSet.Valid() )
        {
            // The sound plays at target.Position when the target has no GameObject or the first
            // tag attaches AtTarget. Otherwise it plays at the GameObject's transform position.
            GameObject gameObj = target.GO;
            if( gameObj == null
                || ( firstSpawnTag != null && firstSpawnTag.AttachMode == FAttachMode.AtTarget ) )
                FApp.SoundManager.PlaySoundSetAtPoint( mSoundSet, target.Position );                    
            else
                FApp.SoundManager.PlaySoundSetAtPoint( mSoundSet, gameObj.transform.position );                    
                
        }

        if( mCameraShake != null )
            mCameraShake.Apply( target.Position );

        return topObj;
    }

    /// <summary>
    /// Builds UI-node versions of the spawn tags. Each tag makes a GameObjectNode from its GOTree,
    /// or failing that from its Prefab, and tags with neither are skipped. The first node becomes
    /// the top and the rest are parented to it.
    /// </summary>
    public FNode SpawnNode( FNode node, float lifespan = -1 )
    {
        if( mSpawnTags == null )
            return null;

        GameObjectNode topObj = null;

        bool spawnPosOverriden = false;
        Vector3 soundPos = Vector3.zero;

        foreach( FAnimTagSpawn spawn in mSpawnTags )
        {
            GameObjectNode obj = null;

            if( spawn.GOTree != null )
            {
                // A failed GOTree build skips this tag, so a later tag can still become the top
                // node.
                FGOTreeInstance instance = FGOTreeManager.Build( spawn.GOTree, null, FRandom.Generic, new Vector3(), 0, 0.0f );
                if( instance == null )
                    continue;
                obj = new GameObjectNode( instance.Base, false, instance.BasePrefab );
                obj.Anchor = instance.AnchorOffset;
                obj.CanonicalSize = instance.CanonicalSize;
            }
            else if( spawn.Prefab != null )
                obj = new GameObjectNode( spawn.Prefab, true, spawn.Prefab );

            if( obj != null )
            {
                if( topObj == null )
                    topObj = obj;
                else
                    obj.GameObj.transform.parent = topObj.GameObj.transform;

                if( node != null )
                {
                    // Sorting depth is the host node's sortZ plus the tag's UIZOffset; for
                    // example, host 10 and offset 2 give 12.
                    obj.sortZ = node.sortZ + spawn.UIZOffset;

                    bool positionSet = false;

                    if( spawn.SpawnAt != null )
                    {
                        // Looks for a bone named SpawnAt under the host's GameObjectNode. With a
                        // BasePrefab the search matches against that prefab; otherwise it searches
                        // by plain recursive name.
                        GameObjectNode goNode = node.FindNodeOfType< GameObjectNode >();

                        if( goNode != null && goNode.GameObj != null )
                        {
                            GameObject bone = null;

                            if( goNode.BasePrefab != null )
                                bone = goNode.GameObj.FindFirstRecursiveMatchingPrefab( spawn.SpawnAt, goNode.BasePrefab );
                            else
                                bone = goNode.GameObj.FindFirstRecursive( spawn.SpawnAt );

                            if( bone != null )
                            {
                                // Only x and y are kept for the node position, while the full 3D
                                // bone position is saved for the sound. A later tag's bone
                                // overwrites soundPos.
                                spawnPosOverriden = true;
                                soundPos = bone.transform.position; 
                                obj.Position = new Vector2( bone.transform.position.x, bone.transform.position.y ) ;
                                positionSet = true;
                            }

                        }
                    }

                    // Without a bone match, the node sits at the host node's position.
                    if( !positionSet )
                        obj.Position = node.Position;
                }

                // An explicit lifespan argument wins over the tag's own. For example, lifespan -1
                // with tag Lifespan 2 gives 2, and when both are negative no lifespan starts.
                if( lifespan >= 0 )
                    obj.BeginLifespan( lifespan );
                else if( spawn.Lifespan >= 0 )
                    obj.BeginLifespan( spawn.Lifespan );
            }
        }

        // Play our sound
        if( mSoundSet.Valid() )
        {
            // The sound is positional only when some tag found its bone; otherwise it plays
            // without a position.
            if( spawnPosOverriden )
                FApp.SoundManager.PlaySoundSetAtPoint( mSoundSet, soundPos );
            else
                FApp.SoundManager.PlaySoundSet( mSoundSet );
        }

        // soundPos stays Vector3.zero when no bone was found.
        if( mCameraShake != null )
            mCameraShake.Apply( soundPos );

        return topObj;
    }

    /// <summary>
    /// Reads the Name attribute, then the child elements by name. Spawn adds a tag and skips ones
    /// whose own LoadXml fails. Sound, CameraShake and Item each replace any earlier value, and
    /// other elements are ignored. Always returns true.
    /// </summary>
    public bool LoadXml( XmlElement root )
    {
        mName = root.GetAttrib( "Name" );

        foreach( XmlNode node in root.ChildNodes )
        {
            if( node.NodeType != XmlNodeType.Element )
                continue;

            XmlElement childRoot = node as XmlElement;

            if( node.Name == "Spawn" )
            { 
                // The list stays null until the first Spawn element, which is why every spawn
                // method checks it for null.
                if( mSpawnTags == null )
                    mSpawnTags = new List<FAnimTagSpawn>();

                FAnimTagSpawn newTag = new FAnimTagSpawn();
                bool ok = newTag.LoadXml( childRoot );
                
                if( !ok )
                    continue;

                mSpawnTags.Add( newTag );
            }
            else if( node.Name == "Sound" )
            {
                // Load name of sound...
                mSoundSet = childRoot.GetAttrib( "Name", string.Empty );
            } 
            else if( node.Name == "CameraShake" )
            {
                mCameraShake = new FCameraShakeParams();
                mCameraShake.LoadXml( childRoot );
            }     
            else if( node.Name == "Item" )
            {
                // Load name of this effect when used from an item...
                mItemType = childRoot.GetAttrib( "Name", string.Empty );
            }       
        }

        return true;
    }

    /// <summary>
    /// Both this and GetOffset look only at the first spawn tag and fall back to false or zero when
    /// there is none.
    /// </summary>
    public bool GetCenteredOnTarget()
    {
        if( mSpawnTags == null || mSpawnTags.Count == 0 )
            return false;

        return mSpawnTags[0].AttachMode == FAttachMode.Centered;
    }

    public Vector3 GetOffset()
    {
        if( mSpawnTags == null || mSpawnTags.Count == 0 )
            return Vector3.zero;

        return mSpawnTags[0].Offset;
    }

    // Save/load helper methods
    public static void SaveRef( FBinWriter writer, FImpactEffect impactEffect ) 
    { 
        // Stores the effect by name only, with null for no effect.
        writer.Write( impactEffect != null ? impactEffect.Name : null );
    }

    public static FImpactEffect LoadRef( FBinReader reader ) 
    {
        string impactName = reader.ReadString();
        if( string.IsNullOrEmpty(impactName) )
            return null;

        // Returns the same shared registry instance, so effects must be registered before loading;
        // an unknown name gives null.
        return FImpactEffectManager.GetImpactEffect( impactName );
    }

    protected string mName;
    protected string mSoundSet;
    protected string mItemType;
    protected List<FAnimTagSpawn> mSpawnTags;
    protected FCameraShakeParams mCameraShake;
}

/// <summary>
/// Holds the shake duration, frequency and magnitude read from XML.
/// </summary>
public class FCameraShakeParams
{
    public FCameraShakeParams()
    {
        
    }

    public bool LoadXml( XmlElement root )
    {
        // Each attribute defaults to the field's current value, so missing ones keep 0 for
        // duration and magnitude and 1 for frequency.
        mDuration  = root.GetAttrib( "Duration",  mDuration );
        mFrequency = root.GetAttrib( "Frequency", mFrequency );
        mMagnitude = root.GetAttrib( "Magnitude", mMagnitude );
        
        return true;
    }

    public void Apply( Vector3 position )
    {
    }

    protected float mDuration;
    protected float mMagnitude;
    protected float mFrequency = 1;
}

/// <summary>
/// All state is static, so every caller shares one registry whether or not an instance exists.
/// </summary>
public class FImpactEffectManager
{
    public FImpactEffectManager()
    {
    }

    public static bool AddImpactEffects( string filename )
    {
        // Returns false only when the asset can't be loaded; individual bad effects don't fail it.
        XmlElement root = FUtil.LoadXmlAsset( filename );
        if( root == null )
            return false;

        return LoadXml( root );
    }

    public static bool LoadXml( XmlElement root )
    {
        // Every element child is treated as an effect, whatever its element name.
        foreach( XmlNode node in root.ChildNodes )
        {
            if( node.NodeType != XmlNodeType.Element )
                continue;

            FImpactEffect newEffect = new FImpactEffect();
            bool success = newEffect.LoadXml( node as XmlElement );

            if( !success )
                continue;

            // Unnamed effects are dropped, and the first effect loaded under a name wins. Later
            // duplicates are skipped, even when they come from other files.
            if( string.IsNullOrEmpty( newEffect.Name ) || mImpactEffects.ContainsKey( newEffect.Name ) )
                continue;

            mImpactEffects.Add( newEffect.Name, newEffect );
        }

        return true;
    }

    public static FImpactEffect GetImpactEffect( string name )
    {
        // Null is checked first because Dictionary.TryGetValue throws on a null key.
        if( name == null )
            return null;

        FImpactEffect effect;
        if( !mImpactEffects.TryGetValue(name, out effect) )
            return null;

        return effect;
    }
        
    protected static Dictionary< string, FImpactEffect > mImpactEffects = new Dictionary< string, FImpactEffect >();   
}
