/*
 * Console commands that pass through to FConfigSystem to run a config line, or to set, read or
 * toggle one named config.
 */
using System;

public static class FConsoleCommandsConfig
{
    [ConsoleCommand( "Process a config statement." )]
    public static void Config( string configStatement )
    {
        FConfigSystem.ProcessString( configStatement );
    }

    [ConsoleCommand( "Toggle a boolean config." )]
    public static void ConfigToggle( string configName )
    {
        // Names known only from config text report as string, so they can't be toggled.
        Type configType = FConfigSystem.GetType( configName );
        if ( configType == null )
        {
            FConsoleCore.Error( "Config " + configName + " not found." );
            return;
        }
        if ( configType != typeof( bool ) )
        {
            FConsoleCore.Error( "Config " + configName + " is not boolean, so cannot be toggled." );
            return;
        }
        bool curVal = (bool)FConfigSystem.Get( configName );
        bool newVal = !curVal;
        FConfigSystem.Set<bool>( configName, newVal );
        FConsoleCore.Output( configName + " is now: " + newVal );
    }

    [ConsoleCommand( "Set the value of a config." )]
    public static void ConfigSet( string configName, string newValue )
    {
        // With the default allowCustom, an unknown name is stored as a plain string instead of
        // failing.
        FConfigSystem.SetFromString( configName, newValue );
    }

    [ConsoleCommand( "Print value of config." )]
    public static void ConfigGet( string configName )
    {
        // A registered config whose current value is null is also reported as not found.
        object val = FConfigSystem.Get( configName );
        if ( val == null )
        {
            FConsoleCore.Error( "Config " + configName + " not found." );
            return;
        }
        FConsoleCore.Output( configName + " = " + val );
    }
}
