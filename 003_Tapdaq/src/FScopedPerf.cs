/*
 * Holds a name and does nothing when disposed.
 */
using System;

public class FScopedPerf : IDisposable
{
    protected string mName;

    public FScopedPerf(string name)
    {
        mName = name;
    }

    public void Dispose()
    {
    }
}
