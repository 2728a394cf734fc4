/*
 * Exception thrown when a savegame cannot be read, such as a bad header.
 */
using System;

public class FSavegameLoadException : Exception
{
    public FSavegameLoadException()
    {
    }

    public FSavegameLoadException(string message) : base(message)
    {
    }
}
