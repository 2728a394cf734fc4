/*
 * Abstract base for a named statistic that subclasses reset at level and session start, save to
 * and load from XML, and log; ChangeEvent lets listeners react when a subclass calls
 * FireChangeEvent.
 */
using System;
using System.Xml;

public abstract class FStatItem
{

    public string Name { get; set; }

    public abstract void LevelStart();

    public abstract void SessionStart();

    public abstract void SaveXml( XmlElement root );

    public abstract void LoadXml( XmlElement root );

    public abstract void Log();

    public event Action ChangeEvent;

    protected void FireChangeEvent()
    {
        // With no subscribers the event field is null, so firing it is skipped.
        if( ChangeEvent != null )
        {
            ChangeEvent();
        }
    }
};
