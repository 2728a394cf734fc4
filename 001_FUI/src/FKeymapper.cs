/*
 * Maps action names to key codes. Defaults come from an XML file, and the user's own bindings in
 * FUserOptions.UserKeymapping take priority on lookup. LoadXml rebuilds the defaults, GetKey
 * resolves one action and IsKeyMapped reports whether any action already uses a key.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class FKeymapper
{    
    public FKeymapper()
    {
    }

    public Dictionary< string, KeyCode > DefaultKeymapping { get { return mDefaultKeymapping; } }
    public int NumMappedKeys { get { return mDefaultKeymapping != null ? mDefaultKeymapping.Count : 0; } }

    public static FKeymapper CreateFromXmlFile( string filename )
    {
        FKeymapper mapper = new FKeymapper();
        // The load result is ignored, so a missing file gives a mapper with no default keys.
        mapper.LoadXml( filename );
        return mapper;
    }

    public bool LoadXml( string filename )
    {
        XmlElement root = FUtil.LoadXmlAsset( filename );
        if( root == null )
            return false;

        return LoadXml( root );
    }

    public bool LoadXml( XmlElement root )
    {
        // Clearing first makes a reload replace the defaults rather than add to them.
        mDefaultKeymapping.Clear();
        
        bool ok = true;

        foreach( XmlNode node in root.ChildNodes )
        {
            XmlElement childRoot = node as XmlElement;
            if( childRoot == null )
                continue;

            if( node.Name == "Action" )
            {
                // Get Name
                string name = childRoot.GetAttrib( "Name", string.Empty );
                string defaultKey = childRoot.GetAttrib( "DefaultKey", string.Empty );
                if( !name.Valid() )
                    continue;

                // This is an error. If you have a binding you'd wish to break, you should use Reflection to access the protected element and break it...
                if( mDefaultKeymapping.ContainsKey( name ) )
                    continue;

                // An Action is skipped when it has no name, repeats a name already loaded, lacks a
                // DefaultKey or names no KeyCode value. The method still returns true.
                if( !defaultKey.Valid() )
                    continue;

                KeyCode defaultKC = (KeyCode)(0);
                if( !FEnum.TryParse<KeyCode>( defaultKey, ref defaultKC ) )
                    continue;

                mDefaultKeymapping.Add( name, defaultKC );
            }
        }

        return ok;
    }

    public KeyCode GetKey( string action )
    {
        if( FUserOptions.UserKeymapping.ContainsKey( action ) )
            return FUserOptions.UserKeymapping[ action ];

        if( mDefaultKeymapping.ContainsKey( action ) )
            return mDefaultKeymapping[ action ];

        // KeyCode 0 is KeyCode.None, returned when neither mapping knows the action.
        return (KeyCode)0;
    }

    public bool IsKeyMapped( KeyCode code )
    {
        if( FUserOptions.UserKeymapping.ContainsValue( code ) )
            return true;

        // Is there another action using the default key?  If not, we're fine
        if( mDefaultKeymapping.ContainsValue( code ) )
        {
            // Yes, but maybe that action has been remap...  Lame...
            foreach( var kvp in mDefaultKeymapping )
            {
                // A default binding counts only if the user hasn't rebound that action. For
                // example, Jump defaulting to Space but rebound to W leaves Space free unless
                // another action uses it.
                if( kvp.Value == code && !FUserOptions.UserKeymapping.ContainsKey( kvp.Key ) )
                {
                    return true;
                }
            }
        }

        return false;
    }

    protected Dictionary< string, KeyCode > mDefaultKeymapping = new Dictionary< string, KeyCode >();
}
